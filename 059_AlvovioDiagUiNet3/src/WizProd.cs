/*
 * Builds the diagnostic wizard. It makes its UI view model first, then adds Cancel, Next and
 * Previous buttons, then adds the Welcome, product selection, collect data and save data pages in
 * that order and shows the first page. On shutdown it clears the database's dirty flag before it
 * ends the WPF application.
 */
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    public class WizProd : Wiz
    {
        internal WizProd ()
        {
            WizViewModel = new WizUiViewModel ( this );
            CreateButtons ();
            CreatePages ();
        }

        private void CreateButtons ()
        {
            WizButton cancelButton = new WizButton ( WizButton.ButtonType.Cancel, this.CancelButton );
            // Cancel gets a wider right margin than the default, which sets it apart from the
            // other buttons.
            cancelButton.Margin = new Thickness ( 4, 0, 10, 0 );
            WizButtonList.Add ( cancelButton );
            WizButtonList.Add ( new WizButton ( WizButton.ButtonType.Next, this.NextButton ) );
            WizButtonList.Add ( new WizButton ( WizButton.ButtonType.Previous, this.BackButton ) );
            WizUi.DisplayWizButtons ();
        }

        private void CreatePages ()
        {
            AddPage ( new WelcomeViewModel () );
            AddPage ( new SelectProductViewModel () );
            AddPage ( new CollectDataViewModel () );
            AddPage ( new SaveDataViewModel () );
            DisplayFirstPage ();
        }

        protected override void ShutAppDown ()
        {
            if ( App.Current.Sdb != null )
            {
                // The dirty flag is cleared only when a database exists, so shutting down does not
                // treat it as having unsaved changes.
                App.Current.Sdb.IsDirty = false;
            }
            Application.Current.Shutdown ();
        }
    }
}
