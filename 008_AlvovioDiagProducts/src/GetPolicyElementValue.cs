/*
 * Reads one element's value from the effective policy XML and stores it as "EPClient.Policy."
 * followed by VarName. Run takes the location and control mode from EPClientDataFormatter and
 * picks "serdef" or "cltdef" from the mode. It finds the first Node1 element whose Name contains
 * the location and reads the typed value of the first Node2 match under it. A NoData_LT mode or a
 * failed transform stores NoData_LT; otherwise an empty value is stored when nothing is found.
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
    /// topmost Get Policy Value for reading any policy value
    /// in the dat file.  Reads effective policy.
    /// 
    public class GetPolicyElementValue : DataFormatter
    {
        /// <summary>
        /// Maps script item names to collected items and is replaced by ScriptItemList at the start
        /// of Run.
        /// </summary>
        public Dictionary<string, ScriptItem> _dCItems;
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

        /// <summary>
        /// The parameterless constructor leaves every path and the name empty, so the properties
        /// must be set before Run.
        /// </summary>
        public GetPolicyElementValue()
        {
            VarName = string.Empty;
            Node1 = string.Empty;
            Node2 = string.Empty;
            this.Name = VarName;
        }

        public GetPolicyElementValue(string varName, string node1, string node2,
            Dictionary<string, ScriptItem> dCItems)
        {
            VarName = varName;
            Node1 = node1;
            Node2 = node2;
            _dCItems = dCItems;
            this.Name = varName;
        }

        public override SdCmdTbl.Status Run()
        {
            try
            {
                // If reading ScriptItemList throws, the constructor's dictionary remains in use.
                _dCItems = ScriptItemList;
            }
            catch
            {
            }
            SdCmdTbl.Status status = SdCmdTbl.Status.Unknown;
            DbVar dbVar = new DbVar(Db);
            string value = string.Empty;

            try
            {
                EPClientDataFormatter dataHelper = new EPClientDataFormatter(Db, _dCItems);
                dataHelper.ElementValueVarName = VarName;

                string locat = dataHelper.PolicyLocation;
                string controlMode = dataHelper.PolicyClientControlMode;
                ScriptItem file;
                string policy = string.Empty;

                // Server mode reads "serdef" at the current location, and client mode reads
                // "cltdef" at "NORMAL". Mixed mode, or any label not tested here, leaves policy
                // empty and an empty value is stored.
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
                else if (controlMode.Equals("GPCCM_Mixed_LT"))
                {
                }
                // If the data outputs nodata, we want to maintain this value
                else if (controlMode.Equals("NoData_LT"))
                {
                    // NoData_LT is passed through unchanged and Run returns early with Exception
                    // status, skipping the file read.
                    dbVar.Set(string.Concat("EPClient.Policy.", VarName), "NoData_LT", Source);
                    status = SdCmdTbl.Status.Exception;
                    return status;
                }

                if (policy != string.Empty)
                {
                    bool istrue = _dCItems.TryGetValue(policy, out file);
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
                            // This is a substring test on Name, and the first matching location
                            // wins.
                            if (nodes.Current.GetAttribute("Name", string.Empty).Contains(locat))
                            {
                                elem = true;
                                // Node2 is selected from the matched location (the part of its
                                // path below Node1), so the value under that location is read.
                                nodes = nodes.Current.Select(Node2.StartsWith(Node1) ? "." + Node2.Substring(Node1.Length) : Node2);
                                nodes.MoveNext();
                                // TypedValue of the selected node is converted to text, for an
                                // element this is its content.
                                value = nodes.Current.TypedValue.ToString();
                            }
                        }
                        // No location matched, so the stored value is explicitly empty.
                        if (!elem)
                        {
                            value = string.Empty;
                        }
                    }
                }
                // This is also reached with an empty value when no policy file was chosen or
                // found.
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
                // Other exceptions set no variable, only the Exception status.
                status = SdCmdTbl.Status.Exception;
            }
            return status;
        }
    }
}
