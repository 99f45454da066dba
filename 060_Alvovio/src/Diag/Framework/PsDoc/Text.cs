using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Alvovio.Diag.Framework.PsDoc
{
    /// <summary>
    /// Whether a span's text is a language key to translate (Yes) or shown as it is (No).
    /// </summary>
    public enum Translate
    {
        Yes,
        No,
        /// <summary>Shown as it is, line by line, even where it holds $ values.</summary>
        Always,
        None,
        Default = Yes,
        Append = Yes,
        Never = No,
        Default0 = No,
        Generic = No,
        // the names the DLP proactive-service reports use: a message key, and text kept as formatted
        INTL_MESSAGE = Yes,
        NoChange = No
    }

    /// <summary>
    /// Font settings; a null setting takes the enclosing element's.
    /// </summary>
    [Serializable]
    public sealed class FontStyle
    {
        public bool? Bold { get; set; }
        public bool? Italic { get; set; }
        public bool? Underline { get; set; }
        public double? Size { get; set; }

        /// <summary>
        /// The parent's settings with the child's set ones laid over them; either may be null.
        /// </summary>
        public static FontStyle Merge(FontStyle parent, FontStyle child)
        {
            if (parent == null) return child ?? new FontStyle();
            if (child == null) return parent;
            return new FontStyle
            {
                Bold = child.Bold ?? parent.Bold,
                Italic = child.Italic ?? parent.Italic,
                Underline = child.Underline ?? parent.Underline,
                Size = child.Size ?? parent.Size
            };
        }
    }

    [Serializable]
    public sealed class Span : SpanBase
    {
        public Span() { }

        public Span(string text, Translate translate = Translate.Yes)
        {
            Text = text;
            Translate = translate;
        }
    }

    /// <summary>
    /// A link to a web address; the address is its text when no text is given.
    /// </summary>
    [Serializable]
    public sealed class Url : SpanBase
    {
        public Url()
        {
            Translate = Translate.No;
        }

        public string Uri { get; set; }

        public override string Text
        {
            get { return base.Text ?? Uri; }
            set { base.Text = value; }
        }
    }

    /// <summary>
    /// A link to a section of the same document, named by its text.
    /// </summary>
    [Serializable]
    public sealed class SectionLink : SpanBase
    {
        public enum FormatType { Title, Numeric }

        public SectionLink() { }

        public SectionLink(string text)
        {
            Text = text;
        }

        public FormatType Format { get; set; }

        [XmlIgnore]
        public string SectionBookmark { get { return "Section_" + (Text ?? "").Replace(' ', '_'); } }

        [XmlIgnore]
        public string SectionNumberAndTitle { get { return TranslatedText; } }
    }

    [Serializable]
    public class Paragraph : TextElement
    {
        private List<SpanBase> _Spans = new List<SpanBase>();

        public Paragraph() { }

        public Paragraph(string text, Translate translate = Translate.Yes)
        {
            _Spans.Add(new Span(text, translate));
        }

        public List<SpanBase> Spans { get { return _Spans; } }
        public FontStyle Style { get; set; }
        /// <summary>
        /// Keep on the same page as the next element.
        /// </summary>
        public bool KeepWithNext { get; set; }

        protected override IEnumerable<Element> GetChildren()
        {
            foreach (var span in _Spans)
                yield return span;
        }
    }

    [Serializable]
    public sealed class ListItem : Paragraph
    {
        public ListItem() { }

        public ListItem(string text, Translate translate = Translate.Yes) : base(text, translate) { }
    }
}
