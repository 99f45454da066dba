/*
 * Code-behind for the detection servers list that lets Ctrl+C copy the selected servers as text. A
 * routed command bound on the Servers list calls CopySelected. CopySelected puts the collect-from
 * text, a blank line, a header line and one comma-delimited line per selected server on the
 * clipboard.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Products
{
    // Interaction logic for DetectionServers.xaml
    public partial class DetectionServers : UserControl
    {
        public DetectionServers()
        {
            InitializeComponent();
            CopyHandler();
        }

        private void CopyHandler()
        {
            ExecutedRoutedEventHandler copy_handler = (sender, arg) => CopySelected();
            var custom_copy = new RoutedCommand("Copy", typeof (GridView));
            custom_copy.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control, "Copy"));
            Servers.CommandBindings.Add(new CommandBinding(custom_copy, copy_handler));
        }

        private void CopySelected()
        {
            var content = new System.Text.StringBuilder();
            content.AppendLine(CollectFromTxt.Text);
            content.AppendLine();

            content.AppendLine(Headers);

            // Items that are not DetectionServer are skipped, so the copy can hold only the
            // headers when nothing usable is selected.
            foreach (object item in Servers.SelectedItems)
            {
                var detectionServer = item as DetectionServer;
                if (detectionServer != null)
                {
                    content.AppendLine(detectionServer.ToString());
                }
            }

            SdClipboard.SetData(DataFormats.UnicodeText, content.ToString());
        }

        private string Headers
        {
            get
            {
                // Returns an empty header line when the list isn't shown as a GridView. Otherwise
                // it builds one comma-joined entry per column, and columns that aren't
                // GridViewColumnLT add an empty entry so positions still match the data fields.
                var gridView = Servers.View as GridView;
                if (gridView == null) return string.Empty;

                var builder = new System.Text.StringBuilder();
                
                foreach (GridViewColumn column in gridView.Columns)
                {
                    var columnLt = column as GridViewColumnLT;
                    string item = columnLt == null ? string.Empty : columnLt.HeaderLT.ToString();
                    builder.AppendDelimited(item, ",");
                }
                return builder.ToString();
            }
        }
    }
}
