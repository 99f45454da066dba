/*
 * Attribute lookup that returns default_value when the attribute is missing or the read throws,
 * e.g. on a node whose Attributes is null.
 */
using System.Xml;

namespace Alvovio.Diag.Framework
{
    public static class XmlExtensionMethods
    {
        public static string GetAttributeValue(this XmlNode node, string name, string default_value = null)
        {
            try
            {
                return node.Attributes[name]?.Value ?? default_value;
            }
            catch
            {
                return default_value;
            }
        }
    }
}
