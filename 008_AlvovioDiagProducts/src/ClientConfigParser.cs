using System.IO;
using System.Xml.XPath;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Reads one attribute of the client's policy configuration (the /TridentConfig file): cltdef under client
    /// control, serdef otherwise, as the script collected it or else from the client's config folder.
    /// DecryptionFailed when the file does not decode.
    /// </summary>
    internal class ClientConfigParser
    {
        internal bool DecryptionFailed { get; private set; }
        internal string Attribute { get; private set; }

        internal ClientConfigParser(ScriptCmd owner, string xpath, string attributeName)
        {
            Attribute = string.Empty;
            string policy = new EPClientDataFormatter(owner.Db).PolicyClientControlMode.Equals("GPCCM_Client_LT") ? "cltdef" : "serdef";
            string text;
            try
            {
                text = Read(owner, policy);
            }
            catch (TextFileTransformFailedException)
            {
                DecryptionFailed = true;
                return;
            }
            if (string.IsNullOrEmpty(text))
                return;

            XPathNavigator node = new XPathDocument(new StringReader(text)).CreateNavigator().SelectSingleNode(xpath);
            if (node != null)
                Attribute = node.GetAttribute(attributeName, string.Empty);
        }

        private static string Read(ScriptCmd owner, string policy)
        {
            ScriptItem file;
            if (owner.ScriptItemList.TryGetValue(policy, out file) && file is ScTextFile)
                return TextFileCollector.GetFile(owner.Db, ((ScTextFile)file).FileUID, TextFileTransform.Transform.Decode, FormatType.Text);
            var path = Expand.Value(owner.Db, ExpandBy.System, @"%EPClient.Folder.ConfigDir%\" + policy + ".dat");
            var fileRow = Alvovio.Diag.Os.FileInfo.LookupByPath(owner.Db, path, SystemView.Both);
            return fileRow == null ? null : TextFileCollector.GetFile(owner.Db, fileRow.UID, FormatType.Text, TextFileTransform.Transform.Decode);
        }
    }
}
