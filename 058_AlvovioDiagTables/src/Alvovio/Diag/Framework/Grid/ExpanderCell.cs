#region

using System;

#endregion

namespace Alvovio.Diag.Framework.Grid
{
    [Serializable]
    public class ExpanderCell : Cell
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is displayed.
        /// </summary>
        /// <value><c>true</c> if this instance is displayed; otherwise, <c>false</c>.</value>
        public bool IsDisplayed { get; set; }

        /// <summary>
        /// Collapsed by default.
        /// </summary>
        public ExpanderCell()
        {
            IsDisplayed = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpanderCell"/> class.
        /// </summary>
        /// <param name="isDisplayed">if set to <c>true</c> [is displayed].</param>
        public ExpanderCell(bool isDisplayed)
        {
            IsDisplayed = isDisplayed;
        }

        /// <summary>
        /// Returns null, not an empty string, so callers that concatenate or measure the text must
        /// handle null.
        /// </summary>
        public override string GetCellText(DbLang local, DbLang sdb, ITranslate translate)
        {
            return null;
        }
    }
}
