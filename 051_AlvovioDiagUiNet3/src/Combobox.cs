using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    public class ComboBox : System.Windows.Controls.ComboBox
    {
        /// <summary>
        /// Only NullReferenceException from the base focus handling is swallowed. All other
        /// exceptions still propagate.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // If you don't fully understand NullReferenceExceptions then you shouldn't touch this code
            try {
                base.OnIsKeyboardFocusWithinChanged(e);
            } catch(System.NullReferenceException)  { } // Intentional
        }
    }
}
