/*
 * Code-behind for the home page view, where six bool dependency properties decide which sections
 * the XAML shows and four of them follow the product display mode in UiProperties. The constructor
 * subscribes to PropertyChanged on UiProperties and applies the current mode once, so the view is
 * correct before any change arrives; each later mode change runs the same update. Refresh lets the
 * owning page reload the installed-products and system-gauges child controls after startup data
 * collection.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.UI;
using UiProductDisplayMode = Alvovio.Help.ProductBrand;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for HomePageUi.xaml
    /// </summary>
    public partial class HomePageUi : UserControl
    {
        #region Properties
        /// <summary>
        /// By default every section is visible and scan text stays on one line, until the
        /// constructor calls UpdateUIDisplayMode.
        /// </summary>
        public static readonly DependencyProperty ShowThreatAnalysisProperty = DependencyProperty.Register("ShowThreatAnalysis", typeof(bool), typeof(HomePageUi), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowCollectDataProperty = DependencyProperty.Register("ShowCollectData", typeof(bool), typeof(HomePageUi), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowResourcesProperty = DependencyProperty.Register("ShowResources", typeof(bool), typeof(HomePageUi), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowSystemGaugesProperty = DependencyProperty.Register("ShowSystemGauges", typeof(bool), typeof(HomePageUi), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowInstalledProductsProperty = DependencyProperty.Register("ShowInstalledProducts", typeof(bool), typeof(HomePageUi), new PropertyMetadata(true));
        public static readonly DependencyProperty BreakScanTextIntoMultipleLinesProperty = DependencyProperty.Register("BreakScanTextIntoMultipleLines", typeof(bool), typeof(HomePageUi), new PropertyMetadata(false));

        /// <summary>
        /// Each wrapper only forwards to GetValue or SetValue, the same store that bindings use, so
        /// any logic added here would be bypassed by bindings.
        /// </summary>
        public bool ShowThreatAnalysis
        {
            get
            {
                return (bool)GetValue(ShowThreatAnalysisProperty);
            }

            set
            {
                SetValue(ShowThreatAnalysisProperty, value);
            }
        }

        public bool ShowCollectData
        {
            get
            {
                return (bool)GetValue(ShowCollectDataProperty);
            }

            set
            {
                SetValue(ShowCollectDataProperty, value);
            }
        }

        public bool ShowResources
        {
            get
            {
                return (bool)GetValue(ShowResourcesProperty);
            }

            set
            {
                SetValue(ShowResourcesProperty, value);
            }
        }

        public bool ShowSystemGauges
        {
            get
            {
                return (bool)GetValue(ShowSystemGaugesProperty);
            }

            set
            {
                SetValue(ShowSystemGaugesProperty, value);
            }
        }

        public bool ShowInstalledProducts
        {
            get
            {
                return (bool)GetValue(ShowInstalledProductsProperty);
            }

            set
            {
                SetValue(ShowInstalledProductsProperty, value);
            }
        }

        public bool BreakScanTextIntoMultipleLines
        {
            get
            {
                return (bool)GetValue(BreakScanTextIntoMultipleLinesProperty);
            }

            set
            {
                SetValue(BreakScanTextIntoMultipleLinesProperty, value);
            }
        }

        public bool IsConsumerMode
        {
            get
            {
                // The flag is tested with a bitwise AND, so a mode that combines kConsumer with
                // other flags still counts as consumer mode.
                return (UiProperties.Current.UiProductDisplayMode & UiProductDisplayMode.kConsumer) == UiProductDisplayMode.kConsumer;
            }
        }
        #endregion Properties
        public HomePageUi()
        {
            InitializeComponent();
            // Subscribing before the first UpdateUIDisplayMode means a mode change after
            // construction is not missed.
            Alvovio.Help.UiProperties.Current.PropertyChanged += new PropertyChangedEventHandler(UiBrandChanged);
            UpdateUIDisplayMode();
        }

        ~HomePageUi()
        {
            // A new delegate with the same target and method compares equal, so this removes the
            // handler added in the constructor.
            Alvovio.Help.UiProperties.Current.PropertyChanged -= new PropertyChangedEventHandler(UiBrandChanged);
        }

        #region HelperMethods
        public void Refresh()
        {
            InstalledProducts.Refresh();
            SystemGauges.Refresh();
        }

        private void UiBrandChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every property change other than the display mode is ignored.
            if (e.PropertyName == "UiProductDisplayMode")
            {
                UpdateUIDisplayMode();
            }
        }   
        /// <summary>
        /// Consumer mode hides threat analysis, data collection and resources and keeps scan text
        /// on one line; otherwise they are shown and the text is split. ShowSystemGauges and
        /// ShowInstalledProducts are left at their current values.
        /// </summary>
        private void UpdateUIDisplayMode()
        {
            bool show_enterprise = !IsConsumerMode;

            ShowThreatAnalysis = show_enterprise;
            ShowCollectData = show_enterprise;
            ShowResources = show_enterprise;
          
            BreakScanTextIntoMultipleLines = show_enterprise;
        }
        #endregion HelperMethods
    }
}
