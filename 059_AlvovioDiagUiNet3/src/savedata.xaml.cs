using System.Windows.Controls;

/// <summary>
/// Interaction logic for SaveData.xaml
/// </summary>
namespace Alvovio.Diag.Ui.Net3
{
    public partial class SaveData : UserControl
    {
        /// <summary>
        /// Creates the view for the final save report page.
        /// </summary>
        public SaveData()
        {
            InitializeComponent();
        }
    }
}
