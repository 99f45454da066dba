using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The Net2 (Windows Forms) view of DLPPasswordUiExt: the Enforce database user name and password.
    /// </summary>
    internal class DLPPasswordUi : UserControl
    {
        public TextBox txtUsername = new TextBox();
        public TextBox txtPassword = new TextBox { UseSystemPasswordChar = true };

        public DLPPasswordUi()
        {
            var layout = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill };
            layout.Controls.Add(new Label { Text = new LtString("DLPDbUserLabel_LT").Text, AutoSize = true });
            layout.Controls.Add(txtUsername);
            layout.Controls.Add(new Label { Text = new LtString("Password_LT").Text, AutoSize = true });
            layout.Controls.Add(txtPassword);
            Controls.Add(layout);
        }
    }

    /// <summary>
    /// The view model DLPPasswordUiExt keeps as its UiViewModel; Control is its DLPPasswordUi.
    /// </summary>
    internal class DLPPasswordViewModel : ViewModel
    {
        readonly DLPPasswordUi _Control = new DLPPasswordUi();

        public override object Control
        {
            get { return _Control; }
        }
    }
}
