using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using UiProductDisplayMode = Alvovio.Help.ProductBrand;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for BrileRoStatusBar.xaml
    /// </summary>
    public partial class BrileRoStatusBar : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the text defaults to null until a caller sets it.
        /// </summary>
        public static readonly DependencyProperty StatusTextProperty = DependencyProperty.Register("StatusText", typeof(string), typeof(BrileRoStatusBar));

        /// <summary>
        /// The default is the non-consumer footer logo, which matches what UpdateBrandLogo picks
        /// outside consumer mode.
        /// </summary>
        public static readonly DependencyProperty LogoSourceProperty = DependencyProperty.Register("LogoSource", typeof(string), typeof(BrileRoStatusBar), new PropertyMetadata(@"/SharedUi3;component/Images/alvovio_footer_144DPI.png"));

        public BrileRoStatusBar()
        {
            InitializeComponent();

            // check if UiProperities available
            if (Alvovio.Help.UiProperties.Current != null)
                Alvovio.Help.UiProperties.Current.PropertyChanged += this.UiBrandChanged;
            // get logo for partner
            UpdateBrandLogo();
        }

        /// <summary>
        /// The handler is removed only here, and the event source keeps a reference to this
        /// control, so this finalizer may not run while that source is alive.
        /// </summary>
        ~BrileRoStatusBar()
        {
            // check if UiProperities were available, if so remove notifier
            if (Alvovio.Help.UiProperties.Current != null)
                Alvovio.Help.UiProperties.Current.PropertyChanged -= this.UiBrandChanged;
        }

        public string StatusText
        {
            get { return (string)GetValue(StatusTextProperty); }
            set { SetValue(StatusTextProperty, value); }
        }

        public string LogoSource
        {
            get { return (string)GetValue(LogoSourceProperty); }
            set { SetValue(LogoSourceProperty, value); }
        }

        public bool IsConsumerMode
        {
            get
            {
                try
                {
                    // Only the bits under ConsumerMask are compared, so other flags in the display
                    // mode do not change the result.
                    return (Alvovio.Help.UiProperties.Current.UiProductDisplayMode & UiProductDisplayMode.ConsumerMask) == UiProductDisplayMode.Consumer;
                }
                catch
                {
                    // if UiProperties not available then return FALSE
                    return false;
                }
            }
        }

        /// <summary>
        /// UiProductDisplayMode changed, update brand logo
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UiBrandChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the UI properties are ignored, so only the display mode
            // swaps the logo.
            if (e.PropertyName == @"UiProductDisplayMode")
                UpdateBrandLogo();
        }

        /// <summary>
        /// Update the brand logo for the current brand
        /// </summary>
        private void UpdateBrandLogo()
        {
            // IsConsumerMode returns false when the UI properties are unavailable, so the footer
            // logo is used then.
            if (IsConsumerMode)
            {
                // Using the selsarex horizontal logo
                LogoSource = @"/SharedUi3;component/Images/Selsarex_Horiz.png";
            }
            else
            {
                //Using alvovio footer logo as the default one
                LogoSource = @"/SharedUi3;component/Images/alvovio_footer_144DPI.png";
            }
        }
    }
}
