namespace Alvovio.Diag.Ui
{
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;

    /// <summary>
    /// Localizable SMR item information.
    /// It contains a pair of data, which is a 
    /// pair of item name and item value.
    /// </summary>
    [Localize]
    public class SmrItemInfo : NotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the field name of the information
        /// </summary>
        public LtString Field { get; set; }

        /// <summary>
        /// Gets or sets the corresponding value for the field
        /// </summary>
        public LtString Value { get; set; }

        /// <summary>
        /// Gets or sets a value specifying that the item should be 
        /// always appended even when the value is empty.
        /// </summary>
        public bool AppendOnEmpty { get; set; }

        /// <summary>
        /// Initialize SmrItemInfo
        /// </summary>
        public SmrItemInfo()
        {
            // Field and Value start empty rather than null, so consumers need not null-check them.
            this.AppendOnEmpty = false;
            this.Field = string.Empty;
            this.Value = string.Empty;
        }

        /// <summary>
        /// Initialize SmrItemInfo
        /// </summary>
        /// <param name="appendOnEmpty">The value for AppendOnEmpty</param>
        public SmrItemInfo(bool appendOnEmpty)
            : this()
        {
            // Field and Value keep the empty defaults set by the chained constructor.
            this.AppendOnEmpty = appendOnEmpty;
        }

        /// <summary>
        /// Initialize SmrItemInfo
        /// </summary>
        /// <param name="field">The value for Field</param>
        /// <param name="value">The value for Value</param>
        public SmrItemInfo(LtString field, LtString value)
            : this()
        {
            this.Field = field;
            this.Value = value;
        }

        /// <summary>
        /// Initialize SmrItemInfo
        /// </summary>
        /// <param name="field">The value for Field</param>
        /// <param name="value">The value for Value</param>
        /// <param name="appendOnEmpty">The value for AppendOnEmpty</param>
        public SmrItemInfo(string field, string value, bool appendOnEmpty)
            : this(field, value)
        {
            // The string arguments reach the LtString overload through conversion in the
            // this(field, value) call.
            this.AppendOnEmpty = appendOnEmpty;
        }
    }
}
