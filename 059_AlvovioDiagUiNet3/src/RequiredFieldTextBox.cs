using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>A text box of a field the create-case page requires.</summary>
    public class RequiredFieldTextBox : TextBox
    {
    }
}
