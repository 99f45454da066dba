/*
 * Works out the client control mode from the server policy file and stores it as
 * EPClient.Policy.ClientControlMode. It finds the Location whose Name equals the current policy
 * location and reads the Mode attribute of its ControlMode child. It maps that code to a label. If
 * no "serdef" item exists, nothing is stored and Success is still returned.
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
    /// Parses the client control mode from the effective policy in the
    /// dat - used with the client control mode Data Formatter
    /// 
    public class GetPolicyClientControlMode : DataFormatter
    {
        /// 
        /// Runs the parsing and creates the variable within the database
        /// 
        /// status
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status status = SdCmdTbl.Status.Unknown;

            string returnValue = string.Empty;
            DbVar dbVar = new DbVar(Db);

            try
            {
                EPClientDataFormatter dataHelper = new EPClientDataFormatter(Db);
                // The location is matched with Equals here, an exact match, unlike the substring
                // match used by the policy value readers.
                string locat = dataHelper.PolicyLocation;

                ScriptItem file;
                string controlMode = string.Empty;

                if (ScriptItemList.TryGetValue("serdef", out file))
                {
                    string fileText = TextFileCollector.GetFile(Db,
                        (file as ScTextFile).FileUID,
                        Tables.TextFileTransform.Transform.XmlFull,
                        FormatType.Xml);
                    //replace the null characters if any
                    fileText = fileText.Replace('\0', ' ');
                    // XML does not allow the NUL character, so without the replacement above the
                    // parser would throw and the run would end with no variable set.
                    StringReader reader = new StringReader(fileText);
                    XPathDocument doc = new XPathDocument(reader);
                    XPathNavigator nav = doc.CreateNavigator();
                    XPathNodeIterator nodes;
                    string xpath = "/TridentConfig/Profile/Locations/Location";

                    nodes = nav.Select(xpath);

                    bool more = nodes.MoveNext();

                    bool loc = false;
                    // The loop stops at the first exact Name match. If none matches, controlMode
                    // stays empty and maps to the mixed label.
                    while (!loc && more)
                    {
                        if (nodes.Current.GetAttribute("Name", string.Empty).Equals(locat))
                        {
                            loc = true;
                            // SelectSingleNode returns null when there is no ControlMode child, so
                            // the following read throws and ends in the general catch.
                            nav = nodes.Current.SelectSingleNode("ControlMode");
                            controlMode = nav.GetAttribute("Mode", string.Empty);
                        }
                        more = nodes.MoveNext();
                    }

                    // "0" maps to Server, "1" to Client, and "2" or empty to Mixed. Any other
                    // code, for example "7", is formatted into the Unknown label.
                    if (controlMode.Equals("0"))
                    {
                        returnValue = "GPCCM_Server_LT";
                    }
                    else if (controlMode.Equals("1"))
                    {
                        returnValue = "GPCCM_Client_LT";
                    }
                    else if (controlMode.Equals("2") || controlMode.Equals(string.Empty))
                    {
                        returnValue = "GPCCM_Mixed_LT";
                    }
                    else
                    {
                        returnValue = LtString.Format("GPCCM_Unknown_LT", controlMode);
                    }
                    dbVar.Set<string>("EPClient.Policy.ClientControlMode", returnValue, this.Source);
                }
                // Success is also returned when "serdef" was absent and nothing was stored.
                status = SdCmdTbl.Status.Success;
            }
            catch (TextFileTransformFailedException)
            {
                returnValue = "NoData_LT";
                dbVar.Set<string>("EPClient.Policy.ClientControlMode", returnValue, this.Source);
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
