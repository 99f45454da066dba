/*
 * DbXmlPath groups an XML path, the attribute that keys repeated elements, and a list of
 * DbXmlAttribute mappings. Each mapping links an XML attribute to a PAS name and an optional
 * default.
 */
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    internal class DbXmlPath
    {
        internal string XmlPath { get; set; }
        internal string ArrayKeyAttribute { get; set; }
        internal List<DbXmlAttribute> Attributes { get; set; }
    }

    internal class DbXmlAttribute
    {
        internal string Attribute { get; set; }
        internal string PasName { get; set; }
        internal string Default { get; set; }

        /// <summary>
        /// Chained constructors: PasName falls back to the attribute name, and Default stays null
        /// unless the three-argument form is used.
        /// </summary>
        internal DbXmlAttribute(string attribute)
        {
            this.Attribute = attribute;
            this.PasName = attribute;
        }

        internal DbXmlAttribute(string attribute, string pasName)
            : this(attribute)
        {
            this.PasName = pasName;
        }

        internal DbXmlAttribute(string attribute, string pasName, string defaultValue)
            : this(attribute, pasName)
        {
            this.Default = defaultValue;
        }
    }
}
