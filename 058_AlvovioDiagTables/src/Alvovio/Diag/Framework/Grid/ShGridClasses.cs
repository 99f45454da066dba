#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using Alvovio.Diag.Tables;

#endregion

namespace Alvovio.Diag.Framework.Grid
{
    /// <summary>
    /// Styled text. New instances get a uniform margin of 2.
    /// </summary>
    [Serializable]
    public class ShText
    {
        /// <summary>
        /// Gets or sets the shfont.
        /// </summary>
        /// <value>The shfont.</value>
        public ShFont ShFont { get; set; }

        public string Text { get; set; }

        public ShSize Width { get; set; }

        public Thickness Padding { get; set; }

        public Thickness Margin { get; set; }

        public ShText()
        {
            Margin = new Thickness(2);
        }

        public ShText(string text):this()
        {
            Text = text;
        }
    }


    /// <summary>
    /// Column header. Subclasses must be listed in XmlInclude for XmlSerializer.
    /// </summary>
    [XmlInclude(typeof (ExpanderHeader))]
    [XmlInclude(typeof (StatusHeader))]
    [Serializable]
    public class Header : ShText
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Header"/> class.
        /// </summary>
        public Header()
        {
            // Every header owns a font object, so the constructors below can set IsBold without a
            // null check.
            ShFont = new ShFont();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Header"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        public Header(string text)
            : this()
        {
            Text = text;
            // Headers made from text are bold by default.
            ShFont.IsBold = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Header"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="shFont">The sh font.</param>
        public Header(string text, ShFont shFont)
            : this(text)
        {
            // Replaces the bold default font with the caller's font, which may be null.
            ShFont = shFont;
        }
    }

    [Serializable]
    public class ExpanderHeader : Header
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExpanderHeader"/> class.
        /// </summary>
        public ExpanderHeader()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpanderHeader"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        public ExpanderHeader(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpanderHeader"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="shFont">The sh font.</param>
        public ExpanderHeader(string text, ShFont shFont)
            : base(text, shFont)
        {
        }
    }

    [Serializable]
    public class StatusHeader : Header
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StatusHeader"/> class.
        /// </summary>
        public StatusHeader()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusHeader"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        public StatusHeader(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusHeader"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="shFont">The sh font.</param>
        public StatusHeader(string text, ShFont shFont)
            : base(text, shFont)
        {
        }
    }

    /// <summary>
    /// One grid row. Cells start as an empty list.
    /// </summary>
    [Serializable]
    public class Row
    {    

        /// <summary>
        /// Gets or sets the cells.
        /// </summary>
        /// <value>The cells.</value>
        public List<Cell> Cells { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public ShSize Height { get; set; }

        public Row()
        {
            Cells = new List<Cell>();
        }
    }


    /// <summary>
    /// A row with a status of its own. It defaults to the StatusType value 0.
    /// </summary>
    [Serializable]
    public class StatusRow : Row
    {
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public SdRptTbl.StatusType Status { get; set; }

        public StatusRow()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusRow"/> class.
        /// </summary>
        /// <param name="status">The status.</param>
        public StatusRow(SdRptTbl.StatusType status)
        {
            Status = status;
        }
    }

    /// <summary>
    /// Serializable font description. The style is kept as three booleans so XmlSerializer can
    /// store it.
    /// </summary>
    [Serializable]
    public class ShFont
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ShFont"/> is bold.
        /// </summary>
        /// <value><c>true</c> if bold; otherwise, <c>false</c>.</value>
        public bool IsBold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is italic.
        /// </summary>
        /// <value><c>true</c> if italic; otherwise, <c>false</c>.</value>
        public bool IsItalic { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is underlined.
        /// </summary>
        /// <value><c>true</c> if underlined; otherwise, <c>false</c>.</value>
        public bool IsUnderlined { get; set; }

        /// <summary>
        /// Gets the font style.
        /// </summary>
        /// <value>The font style.</value>
        public FontStyle FontStyle
        {
            get
            {
                // The flags are combined. For example, IsBold and IsUnderlined give Bold |
                // Underline.
                FontStyle fontStyle = FontStyle.Regular;
                if (IsBold)
                {
                    fontStyle |= FontStyle.Bold;
                }
                if (IsItalic)
                {
                    fontStyle |= FontStyle.Italic;
                }
                if (IsUnderlined)
                {
                    fontStyle |= FontStyle.Underline;
                }
                return fontStyle;
            }
        }

        /// <summary>
        /// Gets or sets the name of the font.
        /// </summary>
        /// <value>The name of the font.</value>
        [XmlIgnore]
        public FontFamily FontFamily { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public int Size { get; set; }
        public ShFont()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShFont"/> class.
        /// </summary>
        /// <param name="fontStyle">The font style.</param>
        public ShFont(FontStyle fontStyle)
        {
            // Each flag is tested on its own, so combined styles split back into the booleans.
            IsBold = (fontStyle & FontStyle.Bold) == FontStyle.Bold;
            IsItalic = (fontStyle & FontStyle.Italic) == FontStyle.Italic;
            IsUnderlined = (fontStyle & FontStyle.Underline) == FontStyle.Underline;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShFont"/> class.
        /// </summary>
        /// <param name="size">The size.</param>
        public ShFont(int size)
        {
            Size = size;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShFont"/> class.
        /// </summary>
        /// <param name="fontStyle">The font style.</param>
        /// <param name="size">The size.</param>
        public ShFont(FontStyle fontStyle, int size)
            : this(fontStyle)
        {
            Size = size;
        }
    }

    [Serializable]
    public class ShGrid
    {
        /// <summary>
        /// Gets or sets the show lines.
        /// </summary>
        /// <value>The show lines.</value>
        public bool ShowGridLines { get; set; }

        /// <summary>
        /// Gets or sets the show headers.
        /// </summary>
        /// <value>The show headers.</value>
        public bool ShowHeaders { get; set; }

        /// <summary>
        /// Gets or sets the headers.
        /// </summary>
        /// <value>The headers.</value>
        public List<Header> Headers { get; set; }

        /// <summary>
        /// Gets or sets the height of the header.
        /// </summary>
        /// <value>The height of the header.</value>
        public ShSize HeaderHeight { get; set; }

        /// <summary>
        /// Gets or sets the rows.
        /// </summary>
        /// <value>The rows.</value>
        public List<Row> Rows { get; set; }

        /// <summary>
        /// Gets or sets the margin.
        /// </summary>
        /// <value>The margin.</value>
        public Thickness Margin { get; set; }

        /// <summary>
        /// Defaults: grid lines shown, headers hidden, empty headers and rows, margin 2.
        /// </summary>
        public ShGrid()
        {
            ShowGridLines = true;
            Headers = new List<Header>();
            Rows = new List<Row>();
            Margin = new Thickness(2);
        }

        /// <summary>
        /// Returns true or false indicating if the sgrid has actual content.
        /// </summary>
        /// <remarks>
        /// Used to identify if the sgrid needs to be displayed. If not, there
        /// is no need to add the field to the database.
        /// </remarks>
        public virtual bool HasContent
        {
            // The base grid always reports content. Subclasses can override this to skip empty
            // grids.
            get { return true; }
        }


        /// <summary>
        /// Finds a column containing with a status cell.
        /// </summary>
        /// <returns>Index of column containing a status cell, -1 otherwise.</returns>
        public int FindStatusColumn()
        {
            // Only the first row is checked. An empty grid returns -1.
            if (Rows.Count > 0)
            {
                int counter = 0;
                foreach (Cell cell in Rows[0].Cells)
                {
                    // Stops at the first match, so the returned index is the leftmost one.
                    if (typeof(StatusCell).IsAssignableFrom(cell.GetType()))
                    {
                        return counter;
                    }
                    counter++;
                }
            }
            return -1;
        }
    }

    [Serializable]
    public class ShSize
    {
        /// <summary>
        /// Auto is 0 and is the default.
        /// </summary>
        public enum SizeIs
        {
            Auto,
            Fixed,
            Star
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public int Size { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public SizeIs SizeType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShSize"/> class.
        /// </summary>
        public ShSize()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShSize"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public ShSize(SizeIs type)
        {
            SizeType = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShSize"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="size">The size.</param>
        public ShSize(SizeIs type, int size)
            : this(type)
        {
            Size = size;
        }
    }

    /// <summary>
    /// Four-sided spacing. Defaults are all zero.
    /// </summary>
    [Serializable]
    public class Thickness
    {
        /// <summary>
        /// Gets or sets the left.
        /// </summary>
        /// <value>The left.</value>
        public double Left { get; set; }

        /// <summary>
        /// Gets or sets the right.
        /// </summary>
        /// <value>The right.</value>
        public double Right { get; set; }

        /// <summary>
        /// Gets or sets the top.
        /// </summary>
        /// <value>The top.</value>
        public double Top { get; set; }

        /// <summary>
        /// Gets or sets the bottom.
        /// </summary>
        /// <value>The bottom.</value>
        public double Bottom { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Thickness"/> class.
        /// </summary>
        public Thickness()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Thickness"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public Thickness(double value)
        {
            Left = value;
            Right = value;
            Top = value;
            Bottom = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Thickness"/> class.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="right">The right.</param>
        /// <param name="bottom">The bottom.</param>
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }
    }

    /// <summary>
    /// Has no parameterless constructor, so XmlSerializer cannot create it.
    /// </summary>
    [Serializable]
    public class Margin : Thickness
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Margin"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public Margin(double value)
            : base(value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Margin"/> class.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="right">The right.</param>
        /// <param name="bottom">The bottom.</param>
        public Margin(double left, double top, double right, double bottom)
            : base(left, top, right, bottom)
        {
        }
    }

    [Serializable]
    public class Url
    {
        public LtString Title { get; set; }
        public string DestUrl { get; set; }
        public bool IsCedUrl { get; set; }
        public string ProductShortName { get; set; }

        public Url()
        {
        }

        public Url(string title, string destUrl, string productShortName, bool isCedUrl)
        {
            // Explicit conversion from string to LtString.
            Title = (LtString) title;
            DestUrl = destUrl;
            ProductShortName = productShortName;
            IsCedUrl = isCedUrl;
        }
    }
}
