using System.IO;
using System.Reflection;
using System.Xml;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Reads resources embedded in an assembly. A missing resource gives null.
    /// </summary>
    public static class SdResource
    {
        public static Stream GetStream(Assembly assembly, string name)
        {
            return assembly.GetManifestResourceStream(name);
        }

        public static string GetString(Assembly assembly, string name)
        {
            using (Stream stream = GetStream(assembly, name))
            {
                if (stream == null)
                    return null;
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The resource "nameSpace.fileName" as an XmlDocument.
        /// </summary>
        public static XmlDocument GetXmlDocument(Assembly assembly, string nameSpace, string fileName)
        {
            string xml = GetString(assembly, nameSpace + "." + fileName);
            if (xml == null)
                return null;
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }
    }
}
