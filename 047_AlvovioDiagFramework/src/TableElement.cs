/*
 * A WordElement that adds a settable TableElementName string.
 */
using System.Xml.Serialization;

namespace Alvovio.Diag.Framework
{
    public class TableElement : WordElement
    {
        public TableElement()
            : base()
        { }

        public string TableElementName { get; set; }
    }
}
