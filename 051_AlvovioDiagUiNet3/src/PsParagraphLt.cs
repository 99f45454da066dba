using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// PsParagraphLt.
    /// </summary>
    public class PsParagraphLt : ParagraphLt
    {
        /// <summary>
        /// Gets or sets the name of the style.
        /// </summary>
        /// <value>The name of the style.</value>
        public string StyleName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PsParagraphLt"/> class.
        /// </summary>
        public PsParagraphLt()
        {
            // Text in these paragraphs is localized from LT strings by default.
            LocalizeFrom = FlowDoc3.LocalizeType.LTString;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PsParagraphLt"/> class.
        /// </summary>
        /// <param name="styleName">Name of the style.</param>
        public PsParagraphLt(string styleName) : this()
        {
            // The name is only stored here and is not applied as the paragraph's Style.
            StyleName = styleName;
        }

        /// <summary>
        /// Adds the lt.
        /// </summary>
        /// <param name="textLt">The text lt.</param>
        /// <returns></returns>
        public PsParagraphLt AddLt(string textLt)
        {
            Inlines.Add(new RunLt(textLt));
            // Returns the paragraph itself so that calls can be chained.
            return this;
        }
    }
}
