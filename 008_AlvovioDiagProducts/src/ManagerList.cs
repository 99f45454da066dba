using System;
using System.IO;
using System.Xml.XPath;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Whether the Sylink configuration file (the command's "Sylink" script item) lists any
    /// server, read as GetManagerList reads it.
    /// </summary>
    public class ManagerList
    {
        public bool IsManagerList { get; private set; }

        public ManagerList(ScriptCmd scBase)
        {
            try
            {
                ScriptItem scriptitem;
                scBase.ScriptItemList.TryGetValue("Sylink", out scriptitem);

                string file = TextFileCollector.GetFile(scBase.Db, (scriptitem as ScTextFile).FileUID, FormatType.Xml,
                    Tables.TextFileTransform.Transform.XmlFull);
                XPathDocument doc = new XPathDocument(new StringReader(file));
                XPathNodeIterator it = doc.CreateNavigator().Select("/ServerSettings/CommConf/ServerList/ServerPriorityBlock/Server");
                IsManagerList = it.Count > 0;
            }
            catch (Exception)
            {
                // no Sylink file, or one that does not parse: no manager list
                IsManagerList = false;
            }
        }
    }
}
