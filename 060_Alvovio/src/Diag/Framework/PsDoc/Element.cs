/*
 * Root of the document element tree. Each element carries a Display setting, and
 * FindSelfAndDescendants walks the tree depth-first through GetChildren, yielding the elements of
 * the requested type. The XmlInclude list lets XmlSerializer handle the listed subclasses.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using Alvovio.Diag.Reporting;
using Alvovio.Help;
using System.Xml.Serialization;

namespace Alvovio.Diag.Framework.PsDoc
{
    [Serializable]
    [XmlInclude(typeof(BulletList))]
    [XmlInclude(typeof(PieChart))]
    [XmlInclude(typeof(Paragraph))]
    [XmlInclude(typeof(Span))]
    [XmlInclude(typeof(Url))]
    [XmlInclude(typeof(DataSourceColumn))]
    [XmlInclude(typeof(SectionLink))]
    [XmlInclude(typeof(Table))]
    [XmlInclude(typeof(TextElement))]
    [XmlInclude(typeof(BarGraph))]
	public abstract class Element
    {
        private Display _Display = Display.All;

        internal Element()
        {
        }

        public Display Display { get { return _Display; } set { _Display = value; } }

        /// <summary>
        /// Lazy and pre-order: a node whose Display fails the predicate is skipped together with
        /// its whole subtree, even when its descendants would pass, and null children are ignored.
        /// </summary>
        public IEnumerable<T> FindSelfAndDescendants<T>(Predicate<Display> is_displayed) where T : Element
        {
            if (is_displayed(Display))
            {
                var t = this as T;

                if (t != null)
                    yield return t;

                foreach (var c in GetChildren())
                    if (c != null)
                        foreach (var i in c.FindSelfAndDescendants<T>(is_displayed))
                            yield return i;
            }
        }

        /// <summary>
        /// Leaf by default; container elements override this to expose their children.
        /// </summary>
        protected virtual IEnumerable<Element> GetChildren()
        {
            return new Element[0]; 
        }
   }

    public abstract class TextElement : Element
    {
        protected TextElement() : base() { }
    }
}
