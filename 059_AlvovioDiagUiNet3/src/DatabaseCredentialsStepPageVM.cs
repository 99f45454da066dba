/*
 * Page view model for the database-credentials scan step. It builds a DatabaseCredentialsUiModel
 * from the step and the credentials model, passes its own load event to that model, and serves as
 * the model's callback target. The model reports whether the input is acceptable through
 * CanProceed, which drives IsNextEnabled, and it calls Proceed to advance the scan dialog. Leaving
 * the page saves the credential and never blocks navigation.
 */
using System.Windows;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    public class DatabaseCredentialsStepPageVM : ScanStepPageVM<DatabaseCredentials>, IUserOfDatabaseCredentialsModel, IUserOfDatabaseCredentials
    {
        public DatabaseCredentialsUiModel UiModel { get; private set; }

        /// <summary>
        /// Typed copy of the step, kept so TopSection can reach DatabaseCredentialsStep members
        /// that the base Step property does not expose.
        /// </summary>
        private DatabaseCredentialsStep DbcStep;

        public DatabaseCredentialsStepPageVM(DatabaseCredentialsStep step, DbCredentialsModel dbCredModel)
        {
            Step = DbcStep = step;

            // Passes this page so the UI model can call back through CanProceed, Proceed and
            // FocusField.
            UiModel = new DatabaseCredentialsUiModel(this, dbCredModel);
        }

        protected override void OnLoaded()
        {
            UiModel.OnLoaded();
        }

        public override bool ConfirmNavigateFrom()
        {
            // The credential is saved on every navigation away, and returning true lets that
            // navigation always go ahead.
            UiModel.CredModel.Credential.Save();
            return true;
        }

        private bool _IsNextEnabled;

        #region IUserOfDatabaseCredentialsModel Members

        public bool CanProceed
        {
            set
            {
                _IsNextEnabled = value;
                // Raises IsNextEnabled because the override further down returns this backing
                // field.
                OnPropertyChanged("IsNextEnabled");
            }
        }

        #endregion

        #region IUserOfDatabaseCredentialsModel Members


        public void Proceed()
        {
            ScanDialog.MoveNext();
        }

        #endregion

        #region IUserOfDatabaseCredentialsModel Members


        public void EnableProactiveServicesScan(bool enable, string product)
        {
        }

        #endregion

        public override bool IsVisible { get { return true; } }

        public override bool IsBackAllowed { get { return false; } }

        public override bool IsNextEnabled { get { return _IsNextEnabled; } }

        public FrameworkElement TopSection
        {
            get
            {
                // Gives null when no step was supplied, so the view shows no top section.
                return (DbcStep != null) ? DbcStep.TopSection : null;
            }
        }

        public void FocusField(string id)
        {
            // Focusing does nothing until the view and its field container exist.
            if (View == null || View.Fields == null) return;
            var ctrl = DatabaseCredentialsControlVM.FindControlWithTag(View.Fields, id);
            if (ctrl != null) DatabaseCredentialsControlVM.FocusControl(View.Fields, ctrl);
        }
        /// <summary>
        /// Explicit implementation that hands the UI model the page's base View.
        /// </summary>
        DatabaseCredentials IUserOfDatabaseCredentialsModel.View
        { 
            get     
            { 
                return View;
            } 
        }
    }
}
