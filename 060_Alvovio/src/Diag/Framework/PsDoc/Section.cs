using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Alvovio.Diag.Framework.PsDoc
{
    /// <summary>
    /// A titled part of the document: its elements, then its subsections.
    /// </summary>
    [Serializable]
    public sealed class Section : Element
    {
        private List<Element> _Elements = new List<Element>();
        private List<Section> _Subsections = new List<Section>();

        public SpanBase Title { get; set; }
        public List<Element> Elements { get { return _Elements; } }
        public List<Section> Subsections { get { return _Subsections; } }

        protected override IEnumerable<Element> GetChildren()
        {
            yield return Title;
            foreach (var e in _Elements)
                yield return e;
            foreach (var s in _Subsections)
                yield return s;
        }
    }

    /// <summary>
    /// Rows and columns read from a data source, with an optional title above and a header row
    /// spanning the columns.
    /// </summary>
    [Serializable]
    public sealed class Table : TextElement
    {
        public SpanBase Title { get; set; }
        public SpanBase Header { get; set; }
        /// <summary>
        /// Shade alternate rows and the first column.
        /// </summary>
        public bool AlternateStyle { get; set; }
        public DataSource DataSource { get; set; }

        protected override IEnumerable<Element> GetChildren()
        {
            yield return Title;
            yield return Header;
            if (DataSource != null)
                foreach (var e in DataSource.GetChildElements())
                    yield return e;
        }
    }

    /// <summary>
    /// A chart of a data source: the first column names the categories, the others hold values.
    /// </summary>
    [Serializable, XmlInclude(typeof(BarGraph)), XmlInclude(typeof(PieChart))]
    public abstract class Graph : TextElement
    {
        public SpanBase Title { get; set; }
        public DataSource DataSource { get; set; }

        protected override IEnumerable<Element> GetChildren()
        {
            yield return Title;
        }
    }

    [Serializable]
    public sealed class BarGraph : Graph
    {
        public enum Orientation { vertical, horizontal }

        public Orientation GraphOrientation { get; set; }
    }

    [Serializable]
    public sealed class PieChart : Graph
    {
    }
}
