using System.Drawing;
using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// A message box whose text, caption and button labels are language keys (_LT) or plain text,
    /// translated before they show. A null caption shows the program's name.
    /// </summary>
    public static class LtMessageBox
    {
        public static DialogResult Show(string text)
        {
            return Show(text, null, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string text, MessageBoxButtons buttons)
        {
            return Show(text, null, buttons);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(LtStringEx.Translate(text), Caption(caption), buttons);
        }

        /// <summary>
        /// One button per key; returns the key of the button pressed, null if the box was closed.
        /// </summary>
        public static string Show(string text, string caption, params string[] buttons)
        {
            return ShowButtons(LtStringEx.Translate(text), Caption(caption), buttons);
        }

        /// <summary>
        /// A box for a report status: the heading over the text, the status as caption.
        /// </summary>
        public static string Show(SdRptTbl.StatusType status, string heading, string text, params string[] buttons)
        {
            return ShowButtons(LtStringEx.Translate(heading) + "\n\n" + LtStringEx.Translate(text),
                Caption(null) + " - " + LtString.Format(status).Translate(), buttons);
        }

        static string Caption(string caption)
        {
            return LtStringEx.Translate(caption ?? UiNames.ThisApp);
        }

        static string ShowButtons(string text, string caption, string[] buttons)
        {
            string pressed = null;
            using (var form = new Form { Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen,
                                         MaximizeBox = false, MinimizeBox = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
            {
                var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
                panel.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(500, 0) });
                var row = new FlowLayoutPanel { AutoSize = true };
                foreach (string key in buttons)
                {
                    string id = key;
                    var button = new Button { Text = LtStringEx.Translate(id), AutoSize = true };
                    button.Click += (s, e) => { pressed = id; form.Close(); };
                    row.Controls.Add(button);
                }
                panel.Controls.Add(row);
                form.Controls.Add(panel);
                form.ShowDialog();
            }
            return pressed;
        }
    }
}
