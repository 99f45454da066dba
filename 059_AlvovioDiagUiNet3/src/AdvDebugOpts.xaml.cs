using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for AdvDebugOpts.xaml
    /// </summary>

    public partial class AdvDebugOpts : Window
    {
        /// <summary>
        /// Builds its own view model from the product pages; the second constructor takes an
        /// existing one instead.
        /// </summary>
        public AdvDebugOpts(List<KeyValuePair<ScanUiExt, DebugModel>> pages)
        {
            InitializeComponent();

            DataContext = new AdvDebugOptsViewModel(pages, this);
        }

        /// <summary>
        /// The wizard's form (ScanPages.AdvDebugOptsVM makes it): the view model lists the
        /// products' own debug option panels.
        /// </summary>
        public AdvDebugOpts()
        {
            InitializeComponent();
        }

        public AdvDebugOpts(AdvDebugOptsViewModel vm)
        {
            InitializeComponent();

            DataContext = vm;
        }

        /// <summary>
        /// OK only confirms; reading the chosen settings is left to the caller through ViewModel.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Null when DataContext has been replaced by something other than AdvDebugOptsViewModel.
        /// </summary>
        public AdvDebugOptsViewModel ViewModel
        {
            get { return DataContext as AdvDebugOptsViewModel; }
       }

    }
}
