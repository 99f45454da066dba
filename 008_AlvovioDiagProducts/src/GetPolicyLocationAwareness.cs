/*
 * Reads the auto location switching flag from the server policy file, maps it to an enabled,
 * disabled or unknown label and stores it as EPClient.Policy.LocationAwareness. Only the first
 * matching element is read. When no "serdef" item exists, nothing is stored and Success is
 * returned.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System.Xml.XPath;
using System.IO;

namespace Alvovio.Diag.Products
{
    /// 
    /// Determines the value of Location Awareness and creates
    /// the variable in the database.
    /// 
    public class GetPolicyLocationAwareness : DataFormatter
    {
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status status = SdCmdTbl.Status.Unknown;
            string returnValue = string.Empty;
            DbVar dbVar = new DbVar(Db);
            try
            {
                ScriptItem file;

                if (ScriptItemList.TryGetValue("serdef", out file))
                {
                    string fileText = TextFileCollector.GetFile(Db,
                        (file as ScTextFile).FileUID,
                        Tables.TextFileTransform.Transform.XmlFull,
                        FormatType.Xml);
                    //replace the null characters if any
                    fileText = fileText.Replace('\0', ' ');
                    // XML does not allow the NUL character, so without the replacement the parser
                    // would throw and no variable would be set.
                    StringReader reader = new StringReader(fileText);
                    XPathDocument doc = new XPathDocument(reader);
                    XPathNavigator nav = doc.CreateNavigator();
                    XPathNodeIterator nodes;
                    string xpath = "/TridentConfig/Profile/EnableAutoLocationSwitching";
                    nodes = nav.Select(xpath);
                    nodes.MoveNext();
                    string loc = nodes.Current.Value;
                    // "1" maps to Enabled and "0" to Disabled. Any other text, for example "true",
                    // maps to Unknown.
                    if (loc.Equals("1"))
                    {
                        returnValue = "GPA_Enabled_LT";
                    }
                    else if (loc.Equals("0"))
                    {
                        returnValue = "GPA_Disabled_LT";
                    }
                    else
                    {
                        returnValue = "GPA_Unknown_LT";
                    }
                    dbVar.Set<string>("EPClient.Policy.LocationAwareness", returnValue, this.Source);
                }
                status = SdCmdTbl.Status.Success;
            }
            catch (TextFileTransformFailedException)
            {
                // A failed transform stores NoData_LT so readers of this variable can tell that
                // the data was missing rather than unknown.
                returnValue = "NoData_LT";
                dbVar.Set<string>("EPClient.Policy.LocationAwareness", returnValue, this.Source);
                status = SdCmdTbl.Status.Exception;
            }
            catch (Exception)
            {
                status = SdCmdTbl.Status.Exception;
            }
            return status;
        }
    }
}
