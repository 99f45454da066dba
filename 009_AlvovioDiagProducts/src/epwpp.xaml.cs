/*
 * User control for WPP auto-logging settings whose Source dependency property supplies an
 * EpDebugModel2. Each Source change sets a new EpWppViewModel as DataContext. The view model takes
 * the model's EpWPPModel and exposes its Controls as AutologOptions for the view to bind.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for EpWpp.xaml
    /// </summary>
    public partial class EpWpp : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(EpDebugModel2), typeof(EpWpp), new UIPropertyMetadata(SourceChangedCallback));

        public EpDebugModel2 Source
        {
            get { return (EpDebugModel2)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void SourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var userControl = d as EpWpp;
            // The view model reads Source in its constructor, so the value is stored before the
            // DataContext is replaced.
            userControl.Source = (EpDebugModel2)e.NewValue;

            userControl.DataContext = new EpWppViewModel(userControl);
        }

        public EpWpp()
        {
            InitializeComponent();
        }

        private void ComboBoxItem_Selected(object sender, RoutedEventArgs e)
        {

        }

        private void ComboBoxItem_Unselected(object sender, RoutedEventArgs e)
        {
        }
    }

    [OverridesUsingReflection]
    [Localize]
    internal class EpWppViewModel : UserControlViewModel<EpWpp>
    {
        EpAutoLoggingModel _EpWPPModel;

        [Localize]
        public ObservableCollection<DebugOption> AutologOptions { get; set; }

        internal EpWppViewModel(EpWpp epWpp)
            : base(epWpp)
        {
            _EpWPPModel = epWpp.Source.EpWPPModel;
            // The collection holds the model's own control objects, so edits made through the
            // bound items reach the model. Controls added to EpWPPModel afterwards do not appear
            // in it.
            AutologOptions = new ObservableCollection<DebugOption>(_EpWPPModel.Controls);
            OnPropertyChanged("AutologOptions");
            UpdateIsoText();
        }
    }
}
