using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The combo box of the create-case page; the page opens and closes its drop-down once so the
    /// box takes the width of its widest item.
    /// </summary>
    public class AutoWidthComboBox : ComboBox
    {
    }
}
