/*
 * A scan wizard step with the title key DbCredentials_LT and a single credentials page built on
 * the given model; it also has a settable TopSection element.
 */
using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    public class DatabaseCredentialsStep : ScanStep
    {
        public DatabaseCredentialsStep(ScanOverlayVM dialog, DbCredentialsModel dbCredentialsModel) : base(dialog)
        {
            Title = "DbCredentials_LT";
            AddPage(new DatabaseCredentialsStepPageVM(this, dbCredentialsModel));
        }

        public FrameworkElement TopSection { get; set; }
    }
}
