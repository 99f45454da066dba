/*
 * Looks up the script item that policy source points to, then finds one XML element whose "Name"
 * attribute contains a group link and saves that element's markup. Run first reads the group link
 * from the database variable "EPClient.Policy." + PolicyLink, and the policy source from an
 * EPClientDataFormatter on the same Db. It then loads the chosen text file as XML, walks the nodes
 * that the Node1 XPath selects and stores the first matching node's OuterXml under
 * "EPClient.Policy." + VarName. VarName, Node1 and PolicyLink must be set before Run, either
 * through the properties or through the second constructor.
 */
using System;
using System.Collections.Generic;
using System.IO; //String Reader
using System.Xml.XPath; //XML navigator

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using static Alvovio.Diag.Tables.TextFileTransform;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    public class GetPolicyNodePerGroupLink : DataFormatter
    {
        /// <summary>
        /// Script items keyed by name; Run reads the "serdef" or "cltdef" entry from here.
        /// </summary>
        public Dictionary<String, ScriptItem> DCItems;

        public String VarName { get;  set; }
        public String Node1 { get; set; }
        public String PolicyLink { get; set; }

        //--------------------------------------------------
        protected override bool AddNameToSource { get { return true; } }

        //--------------------------------------------------
        public GetPolicyNodePerGroupLink()
            : base()
        {
            VarName = string.Empty;
            Node1 = string.Empty; //have to setting default.
            PolicyLink = string.Empty;
            base.Name = VarName;
        }
        //--------------------------------------------------
        public GetPolicyNodePerGroupLink(String varName, String node1, Dictionary<string, ScriptItem> dCItems, String policyLink)
            : base()
        {
            this.VarName = varName;
            this.Node1 = node1;
            this.DCItems = dCItems;
            this.PolicyLink = policyLink;
            base.Name = VarName;
        }

        //--------------------------------------------------
        public override SdCmdTbl.Status Run()
        {
            try
            {
                // Run replaces DCItems with the framework's script item list; if reading that list
                // throws, the dictionary given to the constructor is kept.
                DCItems = this.ScriptItemList;
            }
            catch { }

            SdCmdTbl.Status status = SdCmdTbl.Status.Failure;
            DbVar dbVar = new DbVar(Db);
            String resultXML = string.Empty;
            try
            {
                EPClientDataFormatter eDF = new EPClientDataFormatter(Db); ;
                // The group link is the text looked for inside each node's Name attribute.
                String ClientGroupLink = DbVar.Get<String>(Db, "EPClient.Policy." + PolicyLink);

                String policysource = eDF.PolicyClientControlMode;
                ScriptItem si;
                string key = string.Empty;
                // Only an exact "GPCCM_Server_LT" or "GPCCM_Client_LT" sets a key; any other
                // value, the mixed case included, leaves key empty, so no file is read and an
                // empty result is stored with Success.
                if (policysource.Equals("GPCCM_Server_LT")) //GPCCM_Server_LT=Server
                {
                    key = "serdef";
                }
                else if (policysource.Equals("GPCCM_Client_LT")) //GPCCM_Client_LT=Client
                {
                    key = "cltdef";
                }
                else if (policysource.Contains("GPCCM_Mixed_LT")) //GPCCM_Mixed_LT=Mixed
                {
                }
                // This check runs before any file is read, so a source of "NoData_LT" is passed
                // through as the stored value and Run returns NoData.
                if (policysource.Equals("NoData_LT"))
                {
                    dbVar.Set<String>("EPClient.Policy." + VarName, "NoData_LT", Source);
                    status = SdCmdTbl.Status.NoData;
                    return status;
                }

                if (key != string.Empty)
                {
                    bool containsKey = DCItems.TryGetValue(key, out si);
                    if (containsKey) //serdef|cltdef
                    {
                        String xml = TextFileCollector.GetFile(Db, (si as ScTextFile).FileUID, Transform.Xml, FormatType.Utf8WithoutBOM);

                        StringReader strReader = new StringReader(xml);
                        XPathDocument xPathDoc = new XPathDocument(strReader);
                        XPathNavigator nav = xPathDoc.CreateNavigator();

                        // Node1 is an XPath expression evaluated from the document root.
                        XPathNodeIterator linkNodes = nav.Select(Node1);
                        bool conditionMatch = false;
                        while (!conditionMatch && linkNodes.MoveNext())
                        {
                            // The match is a substring test, not equality: a group link "Grp"
                            // matches a node named "MyGrp1", and the loop stops at the first such
                            // node in document order.
                            if (linkNodes.Current.GetAttribute("Name", String.Empty).Contains(ClientGroupLink))
                            {
                                conditionMatch = true;
                                // The matched node alone is selected, so the result is the node
                                // whose name matched.
                                linkNodes = linkNodes.Current.Select(".");
                                linkNodes.MoveNext();
                                resultXML = linkNodes.Current.OuterXml;
                            }
                        }
                    }
                }
                // Reached on a match and on a miss alike, so an empty string here means no node
                // matched or no key was chosen.
                dbVar.Set<string>("EPClient.Policy." + VarName, resultXML, Source);
                status = SdCmdTbl.Status.Success;
            }
            catch (Diag.Os.TextFileTransformFailedException) //tables.tansform.transform failed exception
            {
                // A failed XML transform is recorded as "NoData_LT" but still reported as Success;
                // any other exception writes nothing and gives NoData.
                dbVar.Set<string>("EPClient.Policy." + VarName, "NoData_LT", Source);
                status = SdCmdTbl.Status.Success;
            }
            catch (Exception)
            {
                status = SdCmdTbl.Status.NoData;
            }
            return status;
        }

    }
}
