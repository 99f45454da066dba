/*
 * Gathers report sections into a document with three ordered lists (preface, main sections and
 * appendices) and defines a bullet list text element. CreateFrom sends each report's sections to
 * one list according to the report's IsPreface and IsAppendix flags. BulletList exposes its
 * optional title and then every span of its items as child elements.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Tables;
using System.Xml.Serialization;

namespace Alvovio.Diag.Framework.PsDoc
{
    [Serializable]
    public class Document : DbVarClass<Document>
    {
        /// <summary>
        /// The lists start empty so that CreateFrom can call AddRange without null checks.
        /// </summary>
        public Document()
        {
            Preface = new List<Section>();
            Sections = new List<Section>();
            Appendices = new List<Section>();
        }

        /// <summary>
        /// Returns false for a null or empty collection and leaves the lists unchanged. Otherwise
        /// it appends sections in report order, so repeated calls add to what is already there. A
        /// report flagged as both preface and appendix goes to Preface, because that check comes
        /// first.
        /// </summary>
        public bool CreateFrom(ICollection<PsReport> reports, Display context)
        {
            if (reports == null || reports.Count <= 0) return false;

            foreach (var report in reports)
            {
                if (report.IsPreface)
                {
                    Preface.AddRange(report.Sections);
                }
                else if (report.IsAppendix)
                {
                    Appendices.AddRange(report.Sections);
                }
                else
                {
                    Sections.AddRange(report.Sections);
                }
            }

            return true;
        }

        private void Init()
        {
        }

        public SpanBase Title { get; set; }
        public SpanBase ShortTitle { get; set; }
        public SpanBase Company { get; set; }

        public List<Section> Preface { get; set; }
        public List<Section> Sections { get; set; }
        public List<Section> Appendices { get; set; }

        public SdVersion DocVersion { get; set; }
    }

    [Serializable]
    public sealed class BulletList : TextElement
    {
        private List<ListItem> _Items = new List<ListItem>();

        public BulletList() { }

        public BulletList(SpanBase title, params ListItem[] items)
        {
            this.Title = title;
            this.Items.AddRange(items);
        }

        public SpanBase Title { get; set; }

        public bool NoSpaceBefore { get; set; }

        public List<ListItem> Items { get { return _Items; } }

        /// <summary>
        /// Items has no setter, so this write-only property is the way to append a whole list, for
        /// example from an object initializer. A null value is ignored.
        /// </summary>
        public List<ListItem> AddItems { set { if (value != null) { _Items.AddRange(value); } } }

        /// <summary>
        /// Yields the title first if there is one, then each item's spans in order. The ListItem
        /// objects themselves are never yielded, only their spans.
        /// </summary>
        protected override IEnumerable<Element> GetChildren()
        {
            if (Title != null)
            {
                yield return Title;
            }
            foreach (var item in Items)
            {
                foreach (var span in item.Spans)
                {
                    yield return span;
                }
            }
        }
    }
}
