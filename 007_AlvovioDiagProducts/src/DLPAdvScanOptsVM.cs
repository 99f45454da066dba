/*
 * Supplies the scan options page with a database credentials view model whose credential always
 * comes from DlpOracleCredential.Credential, through CreateDlpCred, which the model receives as
 * its credential factory.
 */
using Alvovio.Diag;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Products
{
    internal class CreateDlpCred : ICreateDatabaseCredential
    {
        public DatabaseCredential CreateCredential()
        {
            return DlpOracleCredential.Credential;
        }
    }

    public class DLPAdvScanOptsDbCredVM : DatabaseCredentialsControlVM
    {
        public DLPAdvScanOptsDbCredVM()
            : base(CreateModel)
        {
        }

        /// <summary>
        /// Each read builds a fresh model under the key DLPAdvScanOpts: the database is optional
        /// but enabled by default, and the control waits for plugins.
        /// </summary>
        private static DbCredentialsControlModel CreateModel
        {
            get
            {
                return new DbCredentialsControlModel(
                        new CreateDlpCred(),
                        "DLPAdvScanOpts")
                    {
                        Header = "Enforce_LT",
                        IsDbRequired = false,
                        IsDbDefault = true,
                        IsWaitingForPlugins = true
                    };
            }
        }
    }
}
