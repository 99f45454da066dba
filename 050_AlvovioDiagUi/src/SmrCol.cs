namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// Localizable SMR data column.
    /// </summary>
    public class SmrCol
    {
        /// <summary>
        /// Gets or sets the column size
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Gets or sets the column text
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets a value that specifies if this item
        /// should be appended even when Text is empty.
        /// </summary>
        public bool AppendOnEmpty { get; set; }

        /// <summary>
        /// Gets or sets a value that specifies if the text should
        /// be appended into a new line.
        /// </summary>
        public bool AddNewLine { get; set; }

        /// <summary>
        /// Initializes SmrCol
        /// </summary>
        public SmrCol()
        {
            // Size is left at 0 and Text at null unless a constructor sets them.
            this.AppendOnEmpty = false;
            this.AddNewLine = false;
        }

        /// <summary>
        /// Initializes SmrCol
        /// </summary>
        /// <param name="text">The text</param>
        public SmrCol(string text)
            : this()
        {
            this.Text = text;
        }

        /// <summary>
        /// Initializes SmrCol
        /// </summary>
        /// <param name="size">The column size</param>
        /// <param name="text">The text</param>
        public SmrCol(int size, string text)
            : this(text)
        {
            this.Size = size;
        }

        /// <summary>
        /// Initializes SmrCol
        /// </summary>
        /// <param name="size">The column size</param>
        /// <param name="text">The text</param>
        /// <param name="addNewLine">Specifies if the text should be added in a new line</param>
        public SmrCol(int size, string text, bool addNewLine)
            : this(text, addNewLine)
        {
            // Chains through (text, addNewLine) so that AddNewLine is kept and Size is then set.
            this.Size = size;
        }

        /// <summary>
        /// Initializes SmrCol
        /// </summary>
        /// <param name="text">The text</param>
        /// <param name="addNewLine">Specifies if the text should be added in a new line</param>
        public SmrCol(string text, bool addNewLine)
            : this(text)
        {
            // Goes through this(text), which in turn runs the parameterless constructor defaults.
            this.AddNewLine = addNewLine;
        }
    }
}
