/*
 * Builds the log-gathering option list and the checkbox control that edits it. The view model
 * turns the given scan categories into BeOption entries at construction and writes them to the
 * database through Save. The control reaches the view model through its DataContext and keeps the
 * master CheckAll box in step with the individual options, asking for confirmation before
 * selecting everything.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Alvovio.Diag.Framework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Alvovio.Help.Database;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
    [Localize]
    public class GatherLogsDlgViewModel : UserControlViewModel<GatherLogsDlgUi3>
    {
        [Localize]
        public ObservableCollection<BeOption> OptionList { get; set; }

        public LtString ClearCheckAllStr { get; set; }

        private List<ProdScan.CategoryType> _scans;

        public GatherLogsDlgViewModel(GatherLogsDlgUi3 _GatherLogsDlgUi3, IEnumerable<ProdScan.CategoryType> scans)
            :base(_GatherLogsDlgUi3)
        {
            // Copies the categories into a list owned by this view model, so CreateOptions sees
            // them as they were at construction.
            _scans = new List<ProdScan.CategoryType>(scans);
            Loaded += GatherLogsDlgViewModel_Loaded;

            ClearCheckAllStr = "ClearOrCheckAll_LT";

            // Called from the constructor, so OptionList already exists before Loaded fires and
            // before Save or CheckAll are used.
            CreateOptions();
        }

        private void GatherLogsDlgViewModel_Loaded(object sender, object eventArgs)
        {
        }
        private void CreateOptions()
        {
            OptionList = new ObservableCollection<BeOption>(BeOption.CreateBeOptionList(_scans));
            UpdateIsoText();
            OnPropertyChanged("OptionList");
        }

        public void OptionIsChecked(BeOption beOption)
        {
        }

        public bool AreAnyChecked()
        {
            bool condition = false;

            // Only options that are both checked and enabled count; an empty list returns false.
            foreach (BeOption option in OptionList)
            {
                if (option.IsChecked && option.IsEnabled)
                {
                    condition = true;
                    break;
                }
            }
            return condition;
        }

        public void CheckAll(bool? isChecked)
        {
            foreach (BeOption option in OptionList)
            {
                if (option.IsEnabledAndWritable)
                {
                    // isChecked must hold a value, since .Value on a null bool? throws
                    // InvalidOperationException. Options that are not enabled and writable keep
                    // their state.
                    option.IsChecked = isChecked.Value;
                }
            }
        }

        public void  Save()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                BeOption.Save(db, OptionList);
            }
        }
    }

    /// <summary>
    /// Interaction logic for GatherLogsDlg.xaml
    /// </summary>
    public partial class GatherLogsDlgUi3 : UserControl
    {
        private GatherLogsDlgViewModel ViewModel
        {
            get
            {
                // Null until the DataContext is set to a GatherLogsDlgViewModel.
                return DataContext as GatherLogsDlgViewModel;
            }
        }

        public GatherLogsDlgUi3()
        {
            InitializeComponent();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // For a non-header option, while CheckAll is exactly false, the box's state is
            // replaced by what DoesUserAccept returns.
            if ((((sender as CheckBox).Tag as BeOption).Type != BeOption.OptionType.Header) &&
                CheckAll.IsChecked == false)
            {
                (sender as CheckBox).IsChecked = ((sender as CheckBox).Tag as BeOption).DoesUserAccept();
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Example: with one enabled option already checked, CheckAll is reset to false here
            // and the else branch unchecks every enabled, writable option. With none checked and
            // CheckAll ticked, the slow-collection prompt appears, and Yes applies the sender's
            // state to all.
            if (ViewModel.AreAnyChecked())
                {
                    CheckAll.IsChecked = false;
                }
            if (CheckAll.IsChecked.Value)
            {
                if (LtMessageBox.Show("SelectAllOptionsIsSlow_LT", "DataCollectionWarning_LT", System.Windows.Forms.MessageBoxButtons.YesNo)
                    == System.Windows.Forms.DialogResult.Yes)
                {
                    ViewModel.CheckAll((sender as CheckBox).IsChecked);
                }
            } 
            else
            {
                CheckAll.IsChecked = false;
                ViewModel.CheckAll(false);
            }
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {          
        }
    }
}
