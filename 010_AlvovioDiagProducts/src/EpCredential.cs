using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The console's credential for the manager's database, kept for the session under one name:
    /// SQL Server (EpCredentialMsSql) or the embedded database (EpCredentialSybase).
    /// </summary>
    public abstract class EpCredential : DatabaseCredential
    {
        const string CredName = "EpConsoleDatabase";

        protected EpCredential()
        {
            ForProduct = "EPConsole";
        }

        /// <summary>
        /// The credential saved for the session; before one is saved, a new one for the database
        /// the manager uses (the embedded one when its database service is installed).
        /// </summary>
        public static EpCredential Credential
        {
            get
            {
                EpCredential saved;
                if (TryFind(CredName, out saved))
                    return saved;
                if (SEPMDBUtil.IsEmbeddedDbInstalled())
                    return Find<EpCredentialSybase>(CredName);
                return Find<EpCredentialMsSql>(CredName);
            }
        }

        internal abstract DbConnection CreateConnection();

        protected string Text(string id)
        {
            var field = GetItemAs<CredFieldString>(id);
            return field == null ? string.Empty : field.Value;
        }

        protected string PasswordText
        {
            get
            {
                var password = GetItemAs<CredFieldSecureString>("Password");
                return password == null ? string.Empty : password.Text;
            }
        }

        /// <summary>
        /// The connection opens and runs a select; any failure is ErrorConnect with its message.
        /// </summary>
        protected override StatusType OnTest(out string errMesg)
        {
            errMesg = string.Empty;
            try
            {
                new EpSql(this).ExecuteRows("SELECT 1");
                return StatusType.Ok;
            }
            catch (Exception e)
            {
                errMesg = e.Message;
                return StatusType.ErrorConnect;
            }
        }
    }

    /// <summary>
    /// Microsoft SQL Server: server (with instance or ",port"), database, and a SQL login; with no
    /// user name Windows authentication is used.
    /// </summary>
    public class EpCredentialMsSql : EpCredential
    {
        public string Server { get { return Text("Server"); } }
        public string Database { get { return Text("DatabaseName"); } }
        public bool IsTrusted { get { return string.IsNullOrEmpty(Text("Username")); } }

        public override string ConnectionString
        {
            get
            {
                return IsTrusted ? new SqlServerFactory().ConnectionString(Server, Database)
                    : new SqlServerFactory().ConnectionString(Server, Database, Text("Username"), PasswordText);
            }
        }

        internal override DbConnection CreateConnection()
        {
            return new SqlServerFactory().CreateConnection();
        }

        public override void CreateItems()
        {
            Items = new Dictionary<string, ICredField>
                        {
                            { "Server", CredFieldName.Field("Server", true) },
                            { "DatabaseName", CredFieldName.Field("DatabaseName", true) },
                            { "Username", CredFieldName.Field("Username", false) },
                            { "Password", CredFieldName.Field("Password", false, new SdSecureString()) }
                        };
        }
    }

    /// <summary>
    /// The embedded database, reached through the manager's ODBC data source
    /// (AlvovioEndpointSecurityDSN, as the additional database queries use it).
    /// </summary>
    public class EpCredentialSybase : EpCredential
    {
        const string Dsn = "AlvovioEndpointSecurityDSN";

        public override string ConnectionString
        {
            get
            {
                var builder = new OdbcConnectionStringBuilder { Dsn = Dsn };
                builder["UID"] = Text("Username");
                builder["PWD"] = PasswordText;
                return builder.ConnectionString;
            }
        }

        internal override DbConnection CreateConnection()
        {
            return new OdbcConnection();
        }

        public override void CreateItems()
        {
            Items = new Dictionary<string, ICredField>
                        {
                            { "Username", CredFieldName.Field("Username", true) },
                            { "Password", CredFieldName.Field("Password", true, new SdSecureString()) }
                        };
        }
    }
}
