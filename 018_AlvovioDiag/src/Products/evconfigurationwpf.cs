/*
 * Code-behind that only loads the control's markup; EVConfigurationUiExt fills and saves the text
 * boxes in its grdServer grid.
 */
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
    public partial class EVConfiguration : System.Windows.Controls.UserControl
    {
        public EVConfiguration()
        {
            InitializeComponent();
        }

    }
}
