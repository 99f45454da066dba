/*
 * Reads the serial number from the "serdef" script file, parsed as XML, and stores it in
 * "EPClient.Policy.SN". The value is the text of the first node at
 * /TridentConfig/Profile/SerialNumber.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using static Alvovio.Diag.Tables.TextFileTransform;
using Alvovio.Diag.Os;
using Alvovio.Help.DC;
using System.IO;
using System.Xml.XPath;

namespace Alvovio.Diag.Products
{
    public class GetPolicySN : DataFormatter
    {
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status status = SdCmdTbl.Status.Failure;
            String resultXML = string.Empty;
            DbVar dbVar = new DbVar(Db);
            try
            {
                ScriptItem si;
                string key = "serdef";
                String serialNumber = string.Empty;

                // When no "serdef" item exists, nothing is written, but the status is still
                // Success.
                if (ScriptItemList.TryGetValue(key, out si)) //serdef
                {
                    String xml = TextFileCollector.GetFile(Db, (si as ScTextFile).FileUID, Transform.Xml, FormatType.Utf8WithoutBOM);

                    StringReader strReader = new StringReader(xml);
                    XPathDocument xPathDoc = new XPathDocument(strReader);
                    XPathNavigator nav = xPathDoc.CreateNavigator();

                    string Node1 = "/TridentConfig/Profile/SerialNumber";
                    XPathNodeIterator linkNodes = nav.Select(Node1);
                    // Only the first SerialNumber node is used; any later ones are ignored.
                    linkNodes.MoveNext();
                    serialNumber = linkNodes.Current.Value;
                    dbVar.Set<string>("EPClient.Policy.SN", serialNumber, Source);
                }
                status = SdCmdTbl.Status.Success;
            }
            catch (Diag.Os.TextFileTransformFailedException) //tables.tansform.transform failed exception
            {
                // A failed XML transform stores "NoData_LT" and returns NoData. Any other
                // exception returns NoData without writing a value.
                dbVar.Set<string>("EPClient.Policy.SN", "NoData_LT", Source);
                status = SdCmdTbl.Status.NoData;
            }
            catch (Exception)
            {
                status = SdCmdTbl.Status.NoData;
            }
            return status;
        }
    }
}
