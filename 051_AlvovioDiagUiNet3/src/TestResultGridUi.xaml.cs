/*
 * Lets XAML bind a TestResultGrid through the Source dependency property. Each new non-null value
 * becomes the DataContext of the control's Content, so the markup inside binds to its Rows,
 * Headers and Columns.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3 {
    /// <summary>
    /// The purpose of this public class is to be the XAML-declarable wrapper of TestResultGrid
    /// </summary>
    public partial class TestResultGridUi {
        static public readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ReportGrid.TestResultGrid), typeof(TestResultGridUi), new PropertyMetadata(SourceChanged));

        public TestResultGridUi() {
            this.InitializeComponent();
        }

        public ReportGrid.TestResultGrid Source {
            get { return (ReportGrid.TestResultGrid)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            TestResultGridUi grid = d as TestResultGridUi;
            ReportGrid.TestResultGrid value = e.NewValue as ReportGrid.TestResultGrid;

            // Clearing Source to null leaves the earlier grid as the DataContext.
            if (value != null) {
                ((FrameworkElement)grid.Content).DataContext = value;
            }
        }
    }
}
