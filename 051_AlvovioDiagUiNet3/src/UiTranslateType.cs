using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    public enum UiTranslateType
    {
        OneTime,    // Translate once on this control
        /// <summary>
        /// Automatic keeps the control up to date when the language changes.
        /// </summary>
        Automatic,  // Register to be translated when UiPropoerites Iso changes
    }
}
