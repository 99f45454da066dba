/*
 * Two XML helpers: one reads a node's text, the other reads one attribute of the first node an
 * XPath expression selects in an XML string.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace Alvovio.Diag.Framework
{
    public class XmlNodeLib
    {
        public static string XmlNodeValue(XmlNode node)
        {
            string sValue = node.Value;
            // Elements give InnerText, all descendant text joined, so <a>x<b>y</b></a> yields
            // "xy"; other nodes give Value.
            if (node.NodeType == XmlNodeType.Element)
            {
                sValue = node.InnerText;
            }
            return sValue;
        }


        public static string GetAttribute(string xml, string elementPath, string attributeName)
        {
            string value = string.Empty;
            StringReader xmlReader = new StringReader(xml);
            XPathDocument xpathDoc = new XPathDocument(XmlReader.Create(xmlReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }));
            XPathNavigator xpathNav = xpathDoc.CreateNavigator();
            XPathNodeIterator itrElements = xpathNav.Select(elementPath);
            itrElements.MoveNext();
            // XPathNavigator.GetAttribute returns an empty string, not null, when the attribute is
            // absent.
            value = itrElements.Current.GetAttribute(attributeName, String.Empty);            
            return value;


        }

    }
}
