#region

using System;

#endregion

namespace Alvovio.Diag.Framework.Grid
{
    /// <summary>
    /// A text cell that inherits ShGrid, so it can also carry a nested grid.
    /// </summary>
    [Serializable]
    public class TextCell : ShGridCell
    {
        public enum WrapType
        {
            /// <summary>
            /// No row wrapping or expanding
            /// </summary>
            NoWrap = 0, None = NoWrap, // None: the EPMP update report's name

            /// <summary>
            /// Inside a table cell, cell data wraps within the cell, overflowing the height of the cell if necessary.
            /// </summary>
            Wrap,

            /// <summary>
            /// Data wraps within the cell, and a cell can overflow the size of the column to show text on one line
            /// </summary>
            WrapWithOverflow,

            WrapNormal,
            Normal = WrapNormal,
            // the EV reports' names
            ForceNoWrap = NoWrap, Never = NoWrap, nowrap = NoWrap, wrap = Wrap, Add = Wrap, AfterPeriod = Wrap,
        }

        public WrapType TextWrapping { get; set; }

        public ShText ShText { get; set; }

        /// <summary>
        /// A double property that shares its name with the Thickness type.
        /// </summary>
        public double Thickness { get; set; }

        public TextCell()
        {
            // Only the parameterless constructor sets Wrap. TextCell(string) leaves NoWrap, the
            // enum default of 0.
            TextWrapping = WrapType.Wrap;
        }

        public TextCell(string text)
        {
            ShText = new ShText(text);
        }

        public override string ToString()
        {
            // A null ShText gives an empty string rather than throwing.
            if (ShText != null)
            {
                return ShText.Text;
            }
            return string.Empty;
        }

        public override string GetCellText(DbLang local, DbLang sdb, ITranslate translate)
        {
            if (ShText != null)
            {
                // The text is passed through translate, using sdb.
                return translate.TranslateString(ShText.Text, sdb);
            }
            return "";
        }
    }
}
