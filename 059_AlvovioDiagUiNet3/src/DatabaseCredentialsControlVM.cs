/*
 * Hosts the credentials form as a page of advanced scan options. It wraps a
 * DbCredentialsControlModel, exposes its key, title and visibility, and builds a
 * DatabaseCredentialsUiModel that calls back into this object through
 * IUserOfDatabaseCredentialsModel. Those callbacks become scan dialog actions (enabling Next,
 * moving next, toggling the proactive service category) or focus a field found by its Tag inside
 * the view's Fields element. Loading and Apply are passed straight to the UI model.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public class DatabaseCredentialsControlVM : UserControlViewModel<DatabaseCredentials>, IAdvancedScanOptionsUi, IUserOfDatabaseCredentialsModel
    {
        readonly DbCredentialsControlModel _DbCredModel;

        public DatabaseCredentialsUiModel UiModel { get; private set; }

        public IScanPageUi ScanDialog { get; set; }

        public string Key
        {
            get { return _DbCredModel.Key; }
        }

        public string TitleLTID
        {
            get { return _DbCredModel.TitleLTID; }
        }

        public bool IsVisible
        {
            get { return _DbCredModel.IsVisible; }
        }

        /// <summary>The shared view's introduction: an options page has none above its fields.</summary>
        public FrameworkElement TopSection
        {
            get { return null; }
        }

        public DatabaseCredentialsControlVM(DbCredentialsControlModel dbCredModel)
        {
            _DbCredModel = dbCredModel;
            UiModel = new DatabaseCredentialsUiModel(this, dbCredModel);
        }

        protected override void OnLoaded()
        {
            UiModel.OnLoaded();
        }

        public void Apply()
        {
            UiModel.Apply();
        }

        #region IAdvancedScanOptionsUi Members

        public void OnCategorySelectionChanged(IEnumerable<Database.ProdScan.CategoryType> categories)
        {
        }

        public void EnableProactiveServicesScan(bool enable, string product)
        {
            // Requires ScanDialog to be set; the UI model calls this whenever the use-database
            // checkbox changes for a credential that names a product.
            ScanDialog.SetScanEnableStatus(enable, product, Database.ProdScan.CategoryType.ProactiveService);
        }

        #endregion

        /// <summary>
        /// The control gets keyboard focus and also becomes the logical focused element within
        /// parent; any exception is swallowed.
        /// </summary>
        internal static void FocusControl(FrameworkElement parent, Control control)
        {
            try
            {
                control.Focus();
                System.Windows.Input.FocusManager.SetFocusedElement(parent, control);
            }
            catch { }
        }

        /// <summary>
        /// Depth-first search of the visual tree that compares each Control's Tag text with tag. It
        /// returns the first match in child order, or null when nothing matches, and only finds
        /// elements already in the visual tree.
        /// </summary>
        internal static Control FindControlWithTag(DependencyObject parent, string tag)
        {
            int numChildren = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numChildren; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                Control found = child as Control;
                if (found != null && found.Tag != null && found.Tag.ToString() == tag)
                {
                    return found;
                }

                found = FindControlWithTag(child, tag);
                if (found != null && found.Tag != null && found.Tag.ToString() == tag)
                {
                    return found;
                }
            }
            return null;
        }


        /// <summary>
        /// Write-only: the UI model sets it to turn the dialog's Next button on or off, and nothing
        /// happens without a ScanDialog.
        /// </summary>
        public bool CanProceed
        {
            set
            {
                if (ScanDialog != null)
                {
                    ScanDialog.EnableNextButton = value;
                }
            }
        }

        public void Proceed()
        {
            if (ScanDialog != null)
            {
                ScanDialog.MoveNext();
            }
        }

        /// <summary>
        /// Does nothing until the view and its Fields element exist, for example when focus is
        /// requested before the view is created.
        /// </summary>
        public void FocusField(string id)
        {
            if (base.View == null || base.View.Fields == null)
            {
                return;
            }

            var control = FindControlWithTag(base.View.Fields, id);
            if (control != null)
            {
                FocusControl(base.View.Fields, control);
            }
        }

        DatabaseCredentials IUserOfDatabaseCredentialsModel.View
        {
            get { return base.View; }
        }
    }
}
