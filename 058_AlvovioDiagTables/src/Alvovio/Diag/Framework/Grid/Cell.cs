/*
 * Serializable base for grid cells. It holds the alignment settings that every cell shares and a
 * virtual GetCellText that subclasses override; the base version returns the runtime type name.
 * The XmlInclude attributes let XmlSerializer read and write the listed subclasses wherever a Cell
 * is declared.
 */
#region

using System;
using System.Xml.Serialization;

#endregion

namespace Alvovio.Diag.Framework.Grid
{
    [Serializable]
    [XmlInclude(typeof (TextCell))]
    [XmlInclude(typeof (ShGridCell))]
    [XmlInclude(typeof (ExpanderCell))]
    [XmlInclude(typeof (StatusCell))]
    public class Cell
    {
        /// <summary>
        /// Stretch is 0, so a new cell is stretched on both axes until told otherwise.
        /// </summary>
        public enum HorizontalAlignmentType
        {
            Stretch = 0,

            Left,

            Center,

            Right
        }

        public enum VerticalAlignmentType
        {
            Stretch = 0,

            Bottom,

            Center,

            Top
        }

        public VerticalAlignmentType VerticalAlignment { get; set; }

        public HorizontalAlignmentType HorizontalAlignment { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Cell"/> class.
        /// </summary>
        public Cell()
        {
        }

        public virtual string GetCellText(DbLang local, DbLang sdb, ITranslate translate)
        {
            // With no text of its own, a plain Cell yields "Cell", and its arguments are ignored.
            return GetType().Name;
        }

    }
}
