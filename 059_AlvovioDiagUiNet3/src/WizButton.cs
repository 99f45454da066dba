/*
 * Wraps the base wizard button with WPF spacing: padding of 4 on all sides and a margin of 2 on
 * the left and right, which callers may override.
 */
using System.Windows;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    public class WizButton : Alvovio.Diag.Ui.WizButton
    {
        public Thickness Margin { get; set; }
        public Thickness Padding { get; set; }

        public WizButton ( ButtonType type, Click buttonClick ) : base ( type, buttonClick )
        {
            Padding = new Thickness ( 4, 4, 4, 4 );
            Margin = new Thickness ( 2, 0, 2, 0 );

        }
    }
}
