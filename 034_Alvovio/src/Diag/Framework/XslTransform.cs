/*
 * Runs an XSLT stylesheet over an XML string and keeps the output in an internal buffer. Set Xsl
 * and Xml, call Transform, then read the output with a GetAs method; Transform returns the
 * instance, so the calls chain. The compiled stylesheet is cached until Xsl is assigned again.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Xsl;

namespace Alvovio.Diag.Framework
{
    public class XslTransform
    {
        private string _xsl;
        public string Xsl
        {
            get { return _xsl; }
            // Clearing the cache forces the next Transform to compile the new stylesheet.
            set { _Transform = null; _xsl = value; }
        }
        
        public string Xml { get; set; }

        public Encoding Encoding { get; private set; }

        private StringBuilder _OutStream = new StringBuilder();
        private System.Xml.Xsl.XslCompiledTransform _Transform = null;

        public XslTransform(string xsl, string xml = null) { Xsl = xsl; Xml = xml; }
        
        public XslTransform Transform()
        {
            if (Xml == null) throw new InvalidOperationException("Must provide XML to transform");
            // A leading U+FEFF byte-order-mark character selects the UTF-16 load path and Unicode
            // output bytes; anything else uses UTF-8.
            var xmldoc = (Xml[0] == '\uFEFF') ? XmlDoc.CreateXmlDocument(Xml, true) : XmlDoc.CreateXmlDocument(Xml, false);

            Encoding = (Xml[0] == '\uFEFF') ? Encoding.Unicode : Encoding.UTF8;

            if (_Transform == null)
            {
                var xsldoc = new StringReader(Xsl);
                var reader = System.Xml.XmlReader.Create(xsldoc);
                _Transform = new System.Xml.Xsl.XslCompiledTransform();
                // XsltSettings(true, true) enables the document() function and embedded script,
                // and the URL resolver lets imports and includes load.
                _Transform.Load(reader, new XsltSettings(true, true), new System.Xml.XmlUrlResolver());
            }

            // Emptied so each call's output replaces the previous call's.
            _OutStream.Length = 0;
            using (var writer = System.Xml.XmlWriter.Create(_OutStream, _Transform.OutputSettings))
            {
                _Transform.Transform(xmldoc, writer);
            }

            return this;
        }

        public byte[] GetAsBytes()
        {
            if (Encoding == Encoding.Unicode)
            {
                return Encoding.Unicode.GetBytes(_OutStream.ToString());
            }
            else
            {
                return Encoding.UTF8.GetBytes(_OutStream.ToString());
            }
        }

        public MemoryStream GetAsMemoryStream()
        {
            return new MemoryStream(GetAsBytes());
        }

        public string GetAsString()
        {
            return _OutStream.ToString();
        }
    }
}
