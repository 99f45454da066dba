/*
 * Reads one attribute from the effective policy XML and stores it as "EPClient.Policy." followed
 * by VarName. The constructor records the XPath pair, the attribute name and the optional policy
 * link. Run then picks the policy location and the policy file from the client control mode. It
 * finds the first Node1 element whose Name contains that location and reads AttributeName from the
 * first Node2 match under it. An empty string is stored when there is no usable mode, file or
 * match, and NoData_LT is stored when the file transform fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System.Xml.XPath;
using System.IO;

namespace Alvovio.Diag.Products
{
    /// 
    /// parsing of DataFormatter to determine the value of the policy
    /// which is gray-lined. Does return the effective policy from the server.
    /// 
    public class GetPolicyAttributeValue : DataFormatter
    {
        /// <summary>
        /// Maps script item names such as "serdef" and "cltdef" to collected items; Run replaces it
        /// with ScriptItemList.
        /// </summary>
        public Dictionary<string, ScriptItem> DCItems;
        protected override bool AddNameToSource
        {
            [DebuggerStepThrough]
            get
            {
                return true;
            }
        }
        public string VarName { get; set; }
        public string Node1 { get; set; }
        public string Node2 { get; set; }
        public string AttributeName { get; set; }
        public string PolicyLink { get; set; }

        public GetPolicyAttributeValue(string varName, string node1,
            string node2, string attributeName,
            Dictionary<string, ScriptItem> dCItems, string policyLink)
        {
            VarName = varName;
            Node1 = node1;
            Node2 = node2;
            AttributeName = attributeName;
            DCItems = dCItems;
            PolicyLink = policyLink;
            // Name takes the variable name, matching the per-variable naming used when
            // AddNameToSource is true.
            this.Name = varName;
        }

        public override SdCmdTbl.Status Run()
        {
            try
            {
                // If reading ScriptItemList throws, the dictionary passed to the constructor stays
                // in use.
                DCItems = ScriptItemList;
            }
            catch
            {
            }
            SdCmdTbl.Status status = SdCmdTbl.Status.Unknown;
            DbVar dbVar = new DbVar(Db);
            string value = string.Empty;

            try
            {
                EPClientDataFormatter dataHelper = new EPClientDataFormatter(Db);
                string locat = string.Empty;

                // An empty PolicyLink falls back to the formatter's current policy location.
                // Otherwise the caller's link names the location to match.
                if (PolicyLink.Equals(string.Empty))
                {
                    locat = dataHelper.PolicyLocation;
                }
                else
                {
                    locat = PolicyLink;
                }

                string controlMode = dataHelper.PolicyClientControlMode;
                ScriptItem file;
                string policy = string.Empty;

                // Server mode reads "serdef" at the current location. Client mode reads "cltdef"
                // and forces the location to "NORMAL". Mixed mode or any other label leaves policy
                // empty, so an empty value is stored.
                if (controlMode.Equals("GPCCM_Server_LT"))
                {
                    policy = "serdef";
                }
                else if (controlMode.Equals("GPCCM_Client_LT"))
                {
                    policy = "cltdef";
                    locat = "NORMAL";
                }
                // mixed and not available - don't do anything
                else if (controlMode.Contains("GPCCM_Mixed_LT"))
                {
                }

                if (policy != string.Empty)
                {
                    bool istrue = DCItems.TryGetValue(policy, out file);
                    if (istrue)
                    {
                        string fileText = TextFileCollector.GetFile(Db,
                            (file as ScTextFile).FileUID,
                            Tables.TextFileTransform.Transform.XmlFull,
                            FormatType.Xml);
                        StringReader reader = new StringReader(fileText);
                        XPathDocument doc = new XPathDocument(reader);
                        XPathNavigator nav = doc.CreateNavigator();
                        XPathNodeIterator nodes = nav.Select(Node1);
                        bool elem = false;
                        while (!elem && nodes.MoveNext())
                        {
                            // This is a substring test and the first hit wins, so a location
                            // "Home" would also match a Name "Home Office" if that came first.
                            if (nodes.Current.GetAttribute("Name", string.Empty).Contains(locat))
                            {
                                elem = true;
                                // Node2 is selected relative to the matched node (the part of
                                // its path below Node1), and its first match is read.
                                nodes = nodes.Current.Select(Node2.StartsWith(Node1) ? "." + Node2.Substring(Node1.Length) : Node2);
                                nodes.MoveNext();
                                value = nodes.Current.GetAttribute(AttributeName, string.Empty);
                            }
                        }
                    }
                }
                // This is reached with value still empty when no policy file applies or no
                // location matched.
                dbVar.Set(string.Concat("EPClient.Policy.", VarName), value, Source);
                status = SdCmdTbl.Status.Success;
            }
            catch (TextFileTransformFailedException)
            {
                dbVar.Set(string.Concat("EPClient.Policy.", VarName),
                    "NoData_LT", Source);
                status = SdCmdTbl.Status.Exception;
            }
            catch (Exception)
            {
                // Exceptions other than a transform failure set no variable, only the Exception
                // status.
                status = SdCmdTbl.Status.Exception;
            }
            return status;
        }
    }
}
