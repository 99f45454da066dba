/*
 * User control for general settings that takes an EpDebugModel2 through its Source dependency
 * property. On every change it replaces its DataContext with a new EpGeneralViewModel built from
 * that model. The view model stores the model and calls UpdateIsoText. Text boxes in the view are
 * limited to digits by the PreviewTextInput handler.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for EPGeneral.xaml
    /// </summary>
    public partial class EpGeneral : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
           DependencyProperty.Register("Source", typeof(EpDebugModel2), typeof(EpGeneral), new UIPropertyMetadata(SourceChangedCallback));

        public EpDebugModel2 Source
        {
            get { return (EpDebugModel2)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void SourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var userControl = d as EpGeneral;
            // Each Source change discards the old view model. The new one reads Source in its
            // constructor.
            userControl.Source = (EpDebugModel2)e.NewValue;
            userControl.DataContext = new EpGeneralViewModel(userControl);
        }

        public EpGeneral()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cancels the whole input chunk when any character is not a digit, so "4x" typed at once
        /// is rejected.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            foreach (char c in e.Text)
            {
                if (!char.IsDigit(c))
                {
                    e.Handled = true;
                    break;
                }
            }
            base.OnPreviewTextInput(e);
        }

    }
    [OverridesUsingReflection]
    [Localize]
    public class EpGeneralViewModel : UserControlViewModel<EpGeneral>
    {
        EpDebugModel2 _EpDebugModel;
        
        public EpGeneralViewModel(EpGeneral epGeneral)
            : base(epGeneral)
        {
            _EpDebugModel = epGeneral.Source;
            UpdateIsoText();
        }


    }
}
