/*
 * Reports, for the product with the short name PELVEZO, whether premium antispam is enabled and
 * when its definitions were last updated. The caller sets AntiSpamXMLFile and
 * AntiSpamRegistryValue before Run. IsAntiSpamEnabled reads the enabled flag from the XML text of
 * that file. AntiSpamUpdateTime reads a registry time through the script item named by the
 * registry value. Each check adds one report test and writes a product setting to the database. An
 * exception escaping either check is reported by Run and skips the remaining steps, and Run
 * returns Success in every case.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using System.Collections.Generic;
using Alvovio.Diag.Os;
using System.Security.AccessControl;
using SdProd = Alvovio.Diag.Tables.SdProd;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using App = Alvovio.Diag.Framework.App;
using ObjectName = Alvovio.Diag.Framework.ObjectName;
using RptKb = Alvovio.Diag.Framework.RptKb;
using ScriptItem = Alvovio.Diag.Framework.ScriptItem;
using SdVersion = Alvovio.Diag.Framework.SdVersion;
using SdRptTbl = Alvovio.Diag.Tables.SdRptTbl;
using SdCmdTbl = Alvovio.Diag.Tables.SdCmdTbl;
using ScRegValue = Alvovio.Diag.Os.ScRegValue;
using StRegValue = Alvovio.Diag.Os.StRegValue;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Used to check if the premium antispam is enabled or not. And also to check the updatetime of antispam engine defs
    /// </summary>
    public partial class ChkPremiumAntiSpam : Reporter
    {
        #region Public Fields
        /// <summary>
        /// Name of the script item holding the antispam update time; AntiSpamUpdateTime looks it up
        /// in ScriptItemList.
        /// </summary>
        public string AntiSpamRegistryValue { get; set; }
        /// <summary>
        /// File whose text IsAntiSpamEnabled gets through GetXmlText and parses.
        /// </summary>
        public string AntiSpamXMLFile { get; set; }
        #endregion

        #region Public Properties

        public override string ShortName
        {
            get { return "PELVEZO"; }
        }//ShortName

        public override ProdScan.CategoryType Category
        {
            get
            {
                return ProdScan.CategoryType.ManSchedScanner;
            }
        }//Category

        public override string Overview
        {
            get { return string.Empty; }
        }//Overview
        public override string Problem
        {
            get { return string.Empty; }
        }//Problem
        public override string Title
        {
            get { return _Title; }
        }//Title

        public override string TitleForReporting
        {
            get { return "Check if the user is authorized and has sufficient rights to access the server"; }
        }//TitleForReporting

        /// <summary>
        /// Generates Knowledgebase links within the report
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName owner = new ObjectName(this, ShortName);
                var rptKbs = new List<RptKb>() {
					new RptKb("PELVEZORptPremAntiSpam_LT", owner, 0, "PELVEZOAntiSpamKbPurpose_LT", "TECH89148") };
                return rptKbs;
            }
        }

        #endregion

        #region Contstants

        private const string RptGuid = "PELVEZO_AntiSpamState";
        
        #endregion

        #region Local Public Methods
        /// <summary>
        /// Invokes the foundation tests
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            try
            {
                IsAntiSpamEnabled();
                AntiSpamUpdateTime();
                base.RunAdditionalReports();
            }
            catch (Exception e)
            {
                e.ReportToAlvovio();
            }
            return SdCmdTbl.Status.Success;
        }

        private string _Title = "PELVEZOAntiSpamState_LT";

        private void AntiSpamUpdateTime()
        {
            const string cid = "AntiSpamUpdateTime";
            const string key = "PELVEZO.SPAM.UpdateDateTime";

            // DateTime.MinValue marks a time that could not be read. It stays so when the script
            // item is missing, the value is absent, or reading throws.
            DateTime updateTime = DateTime.MinValue;
            try
            {
                ScriptItem scItem;
                if (ScriptItemList.TryGetValue(AntiSpamRegistryValue, out scItem))
                {


                    var regVal = StRegValue.Lookup(Db, ((ScRegValue)scItem).Uid);

                    if (regVal.IsPresent())
                    {
                        DateTime dt = regVal.FiletimeValue;
                        // The value is converted to UTC, relabelled as local with the same fields,
                        // and converted to UTC again. At UTC+2, a local or unspecified 12:00
                        // becomes 10:00, then local 10:00, then 08:00.
                        DateTime dtUniv = dt.ToUniversalTime();
                        updateTime =
                            new DateTime(dtUniv.Year, dtUniv.Month, dtUniv.Day, dtUniv.Hour, dtUniv.Minute, dtUniv.Second, DateTimeKind.Local);
                        updateTime = updateTime.ToUniversalTime();
                    }
                }
            }
            catch (Exception e)
            {
                e.ReportToAlvovio();
            }

            SdRptTbl.StatusType testResult = SdRptTbl.StatusType.Informational;

            // Only the MinValue marker gives Warning; any time that was read gives Informational.
            if (updateTime.Equals(DateTime.MinValue))
            {
                testResult = SdRptTbl.StatusType.Warning;
            }
            AddTest(new RptTestSingleCol(cid, testResult, LtString.Format("SMSMSESPAM_Last_Update_LT", updateTime.ToString("G"))));

            // The setting is written even when no time was read; it then stores the ticks of
            // MinValue, which is 0.
            new Tables.SdProdSetting(key, updateTime.Ticks.ToString(), ShortName, SdProdSettingTbl.Type.DateTime).Write(Db);
        }

        /// <summary>
        /// Returns true only when the last SPAEnabled node holds exactly 1. Empty text or no
        /// matching node leaves a Warning test with an empty message, and the setting is written as
        /// Unknown.
        /// </summary>
        private bool IsAntiSpamEnabled()
        {
            bool isEnabled = false;
            const string cid = "AntiSpamEnabled";
            const string key = "PELVEZO.SPAMEnabled";
            Tables.SdProdSettingTbl.State enabledVal = Tables.SdProdSettingTbl.State.Unknown;
            string result = string.Empty;
            SdRptTbl.StatusType status = SdRptTbl.StatusType.Warning;

            try
            {
                string xmlContent = GetXmlText(AntiSpamXMLFile);
                if (!string.IsNullOrEmpty(xmlContent))
                {
                    // The first character of the text is dropped before parsing. DTDs are ignored
                    // and no resolver is set, so no external resources are loaded.
                    StringReader sRead = new StringReader(xmlContent.Substring(1));
                    XmlReaderSettings xSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    XPathDocument xDoc = new XPathDocument(XmlReader.Create(sRead, xSettings));

                    XPathNavigator xNav = xDoc.CreateNavigator();
                    XmlNamespaceManager xNamespace = new XmlNamespaceManager(xNav.NameTable);
                    XPathNodeIterator xNodeIter = xNav.Select("/AntiSpamActions2007/AntiSpamActions2007Data/Properties/SPAEnabled");
                    // Every matching node overwrites the outcome, so when there are several nodes
                    // the last one decides.
                    while (xNodeIter.MoveNext())
                    {
                        if (xNodeIter.Current.Value.Equals("1"))
                        {
                            status = SdRptTbl.StatusType.Informational;
                            result = "PELVEZOPremAntiSpamEnabled_LT";
                            enabledVal = Tables.SdProdSettingTbl.State.Enabled;
                            isEnabled = true;
                        }
                        else
                        {
                            status = SdRptTbl.StatusType.Warning;
                            enabledVal = Tables.SdProdSettingTbl.State.Disabled;
                            result = "PELVEZOPremAntiSpamDisabled_LT";
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // On an exception the test becomes Neutral with the unknown message, but
                // enabledVal keeps whatever the loop set before the failure.
                e.ReportToAlvovio();
                isEnabled = false;
                status = SdRptTbl.StatusType.Neutral;
                result = "PELVEZOPremAntiSpamUnknown_LT";
            }

            // The setting is written on every path, including after a failure.
            new Tables.SdProdSetting(key, enabledVal, ShortName).Write(Db);

            AddTest(new RptTestSingleCol(cid, status, result));
            return isEnabled;
        }

        #endregion

    }
}
