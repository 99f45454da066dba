/*
 * Copies a product's display fields into a grid row item and adds DebugStr, the debug column's
 * bound text. DebugStr starts as the translated disabled label.
 */
using System.Windows;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Database;

namespace Alvovio.Diag.Ui.Net3
{
    public class WizProduct : Product
    {
        public string DebugStr { get; set; }
        public WizProduct ( Product product )
        {
            DebugStr                = LtStringEx.Translate ( "WizProduct_Disabled_LT" );
            this.DisplayName        = product.DisplayName;
            this.IsChecked          = product.IsChecked;
            this.RowId              = product.RowId;
            this.ShortName          = product.ShortName;
            this.Status             = product.Status;
        }
    }
}
