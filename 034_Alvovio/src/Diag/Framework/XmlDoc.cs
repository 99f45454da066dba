/*
 * Builds XmlDocument and XPathDocument instances from XML held in a string. The one-argument
 * builders sniff the start of the text for an encoding name and parse a byte stream encoded to
 * match it; otherwise they parse the string directly.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Alvovio.Diag.Framework
{
    public class XmlDoc
    {
        public static XmlDocument CreateXmlDocument(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities the document refers to are not fetched.
            doc.XmlResolver = null;
            // UTF-8 is checked first, so text naming both takes the UTF-8 path; encoding="UTF-16"
            // lowercases to utf-16 and gets a UTF-16 stream.
            if (IsUtf8(xml))
                doc.Load(CreateUtf8MemoryStream(xml));
            else if (IsUtf16(xml))
                doc.Load(CreateUtf16MemoryStream(xml));
            else
                doc.LoadXml(xml);
            return doc;
        }

        public static XmlDocument CreateXmlDocument(string xml, bool IsUnicode)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            if (!IsUnicode)
                doc.Load(CreateUtf8MemoryStream(xml));
            else if (IsUnicode)
                doc.Load(CreateUtf16MemoryStream(xml));
            else
                doc.LoadXml(xml);
            return doc;
        }

        public static XPathDocument CreateXPathDocument(string xml)
        {
            // DTDs are parsed, but with a null resolver nothing external is fetched.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
            if (IsUtf8(xml))
                return new XPathDocument(XmlReader.Create(CreateUtf8MemoryStream(xml), settings));
            else if (IsUtf16(xml))
                return new XPathDocument(XmlReader.Create(CreateUtf16MemoryStream(xml), settings));
            else
                return new XPathDocument(XmlReader.Create(new StringReader(xml), settings));
        }

        private static bool IsUtf8(string xml)
        {
            if (String.IsNullOrEmpty(xml))
                return false;
            // The sniffed prefix is capped at 80 characters, so a 30-character string is checked
            // whole; a match anywhere in the prefix counts, not only in the declaration.
            int len = (xml.Length < 80) ? xml.Length : 80;
            return xml.Substring(0, len).ToLower().Contains("utf-8");
        }

        private static bool IsUtf16(string xml)
        {
            if (String.IsNullOrEmpty(xml))
                return false;
            int len = (xml.Length < 80) ? xml.Length : 80;
            return xml.Substring(0, len).ToLower().Contains("utf-16");
        }

        private static MemoryStream CreateUtf8MemoryStream(string xml)
        {
            var mem = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            mem.Flush();
            mem.Position = 0;
            return mem;
        }

        private static MemoryStream CreateUtf16MemoryStream(string xml)
        {
            var mem = new MemoryStream(Encoding.Unicode.GetBytes(xml));
            mem.Flush();
            mem.Position = 0;
            return mem;
        }
    }
}
