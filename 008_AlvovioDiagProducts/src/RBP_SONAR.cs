/*
 * Checks a client's SONAR policy against a recommended high-security configuration and records one
 * report row per setting. Run goes ahead only when the product version starts with "12.1", the
 * "truscan" MSI feature is installed locally, and a policy XML string is stored in the database.
 * It then parses that XML with XPath and passes each attribute it reads to a small checker. The
 * checker maps raw values such as "1", "0", "QUARANTINE" or "BLOCK" to an OK, WARNING, ERROR or
 * NODATA row through AddTest. A second XML string, the external communication settings, supplies
 * the submission checks, and every run that does not throw ends in Show and returns SUCCESS.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Reporter subclass that supplies its title, short name, category and text keys through
    /// overrides, and builds all of its test rows inside Run.
    /// </summary>
    public class RBP_SONAR : Alvovio.Diag.Framework.Reporter
    {
        /// <summary>
        /// Returned as literal text, unlike Overview and the report titles, which return keys
        /// ending in "_LT".
        /// </summary>
        public override string TitleForReporting
        {
            get { return "Is SONAR configured according to the recommended High Security configuration?"; }
        }
        public override string ShortName
        {
            // Also used as the object name for both knowledge-base entries built in RptKbList.
            get { return "EPClient"; }
        }
        public override Database.ProdScan.CategoryType Category
        {
            get { return Database.ProdScan.CategoryType.HIGH; }
        }
        public override string Overview
        {
            // Returns a localized-text key, not the overview text itself.
            get { return "EPClient_RBP_SONAR_Overview_LT"; }
        }
        public override string Problem
        {
            // No separate problem text is given; the per-status titles and test rows carry the
            // findings.
            get { return String.Empty; }
        }
        public override List<RptKb> RptKbList
        {
            get
            {
                // The object name and the list are built fresh on every get, so a caller that
                // changes the returned list does not change what the next caller sees.
                ObjectName onSONAR = new ObjectName(this, this.ShortName);
                List<RptKb> listKb = new List<RptKb>();

                // Both entries share the purpose key and the object name; they differ only in
                // title key, third argument and link.
                listKb.Add(new RptKb("EPClient_RBP_SONAR_KBManagingTitle_LT", onSONAR,
                                     0, "EPClient_RBP_SONAR_KBPurpose_LT",
                                     "http://support.example/business/support/index?page=content&id=HOWTO80929"));
                // Second entry, with the recommendation title key.
                listKb.Add(new RptKb("EPClient_RBP_SONAR_KBRecommendationTitle_LT", onSONAR,
                                      1, "EPClient_RBP_SONAR_KBPurpose_LT",
                                     "http://support.example/business/support/index?page=content&id=TECH173752"));

                return listKb;
            }
        }
        /// <summary>
        /// Registers one title key per status so the report can pick a heading that matches the
        /// final status.
        /// </summary>
        public RBP_SONAR()
            : base()
        {            
            // UNDEF gets the generic title key, while OK, WARNING, ERROR and NODATA each get a key
            // of their own.
            base.RptTitleList.AddRange(new RptTitle[] {
                                                        new RptTitle(SdRptTbl.StatusType.OK, "EPClient_RBP_SONAR_TitleOk_LT"),
                                                        new RptTitle(SdRptTbl.StatusType.WARNING, "EPClient_RBP_SONAR_TitleWarning_LT"),
                                                        new RptTitle(SdRptTbl.StatusType.ERROR, "EPClient_RBP_SONAR_TitleError_LT"),
                                                        new RptTitle(SdRptTbl.StatusType.UNDEF, "EPClient_RBP_SONAR_Title_LT"),
                                                        new RptTitle(SdRptTbl.StatusType.NODATA, "EPClient_RBP_SONAR_TitleNoData_LT") });
        }

        
        /// <summary>
        /// Runs the gates in order (version, installation, policy presence) and then checks each
        /// policy area; a failed gate leaves only the rows recorded so far before Show is called.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            // Starts as an empty string so the StartsWith check below still runs, and fails, when
            // the version lookup throws.
            string par_ver = "";
            // Any exception from the version lookup is swallowed; par_ver stays "" and the check
            // is reported as not applicable.
            try
            {
                par_ver = SdProd.GetVersion(base.Db, SdProd.ProductShortName.EPClient.ToString());
             }
            catch
            {
            }

            // Prefix match: a version such as "12.1.671" passes, while "14.0" or an empty string
            // takes the NOT_APPLICABLE branch.
            if (par_ver.StartsWith("12.1"))
            {
                // IsSONARInstalled has already added its own row; when it returns false no policy
                // rows are added, but Show still runs.
                if (IsSONARInstalled())
                {
                    string sCurrentHPPPolicy;                 
                    // The stored value can be empty or the marker "NoData_LT";
                    // IsSONARPolicyPresent handles both before any XML parsing is tried.
                    sCurrentHPPPolicy = DbVar.Get<string>(base.Db, "EPClient.Policy.CurrentHPPPolicy");

                    bool bPolicyExist = false;
                    // Only a non-empty value other than the marker returns true here.
                    bPolicyExist = IsSONARPolicyPresent(sCurrentHPPPolicy);

                    if (bPolicyExist)
                    {                   
                        // These four locals are reused for the second XML document parsed further
                        // down.
                        System.IO.StringReader   sr = null;
                        XPathDocument            xPath = null;
                        XPathNavigator           xPathNav = null;
                        XPathNodeIterator        Iter = null;

                        sr = new System.IO.StringReader(sCurrentHPPPolicy);
                        // With DtdProcessing.Prohibit, a DOCTYPE in the policy makes the reader
                        // throw, and with a null resolver no external resources are fetched.
                        xPath = new XPathDocument(XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                        xPathNav = xPath.CreateNavigator();                        

                        // Get Enabled settings for SONAR                    
                        Iter = xPathNav.Select("/HPPPolicy/BASHPolicy");
                        // MoveNext puts Iter.Current on the first matching element; GetAttribute
                        // returns an empty string for a missing attribute, and every checker
                        // reports that as NODATA.
                        Iter.MoveNext();
                        // "1" gives OK and "0" gives ERROR, which is stricter than the WARNING
                        // that the lock checks give.
                        IsSONAREnabled(Iter.Current.GetAttribute("Enabled", ""));

                        // The lock flag follows the same scheme: "1" (locked) is OK, "0" is
                        // WARNING, and any other value is NODATA.
                        IsSettingEnabled(Iter.Current.GetAttribute("Locked", ""),
                                         "IsSONARLocked",
                                         "EPClient_RBP_SONAR_IsSONARLocked_Ok_LT",
                                         "EPClient_RBP_SONAR_IsSONARLocked_Warning_LT",
                                         "EPClient_RBP_SONAR_IsSONARLocked_NoData_LT");
                        
                        // Get Confidence settings for SONAR
                        Iter = xPathNav.Select("/HPPPolicy/BASHPolicy/BASHConfidenceSettings/BASHHighConfidence");
                        // Moves to the high-confidence element; the attributes below are read from
                        // this node until Iter is reassigned.
                        Iter.MoveNext();

                        // QUARANTINE is the only action reported as OK here.
                        IsHighRiskDetectionOptimal(Iter.Current.GetAttribute("HighConfidenceAction", ""));

                        IsSettingEnabled(Iter.Current.GetAttribute("LockHighConfidenceAction", ""),
                                         "IsHighRiskDetectionLocked",
                                         "EPClient_RBP_SONAR_IsHighRiskDetectionLocked_Ok_LT",
                                         "EPClient_RBP_SONAR_IsHighRiskDetectionLocked_Warning_LT",
                                         "EPClient_RBP_SONAR_IsHighRiskDetectionLocked_NoData_LT");

                        // The low-confidence element holds four attributes that are checked in
                        // turn: the action and its lock, then aggressive mode and its lock.
                        Iter = xPathNav.Select("/HPPPolicy/BASHPolicy/BASHConfidenceSettings/BASHLowConfidence");
                        Iter.MoveNext();

                        // Here LOG is the OK value, the reverse of the high-confidence check.
                        IsLowRiskDetectionOptimal(Iter.Current.GetAttribute("LowConfidenceAction", ""));

                        IsSettingEnabled(Iter.Current.GetAttribute("LockLowConfidenceAction", ""),
                                         "IsLowRiskDetectionLocked",
                                         "EPClient_RBP_SONAR_IsLowRiskDetectionLocked_Ok_LT",
                                         "EPClient_RBP_SONAR_IsLowRiskDetectionLocked_Warning_LT",
                                         "EPClient_RBP_SONAR_IsLowRiskDetectionLocked_NoData_LT");

                        // Inverted check: aggressive mode off ("0") is OK and on ("1") is WARNING.
                        IsSettingDisabled(Iter.Current.GetAttribute("EnableAggressiveMode", ""),
                                          "IsAggressiveModeEnabled",
                                          "EPClient_RBP_SONAR_IsAggressiveModeEnabled_Ok_LT",
                                          "EPClient_RBP_SONAR_IsAggressiveModeEnabled_Warning_LT",
                                          "EPClient_RBP_SONAR_IsAggressiveModeEnabled_NoData_LT");

                        // The lock on aggressive mode is checked with the normal scheme, so a lock
                        // is OK whatever the mode value is.
                        IsSettingEnabled(Iter.Current.GetAttribute("LockEnableAggressiveMode", ""),
                                         "IsAggressiveModeLocked",
                                         "EPClient_RBP_SONAR_IsAggressiveModeLocked_Ok_LT",
                                         "EPClient_RBP_SONAR_IsAggressiveModeLocked_Warning_LT",
                                         "EPClient_RBP_SONAR_IsAggressiveModeLocked_NoData_LT");

                        // Get System Changes settings for SONAR
                        Iter = xPathNav.Select("/HPPPolicy/BASHPolicy/BASHSystemChanges");
                        // DNS and hosts-file change actions are both read from this one element.
                        Iter.MoveNext();

                        // Only BLOCK is OK; IGNORE, LOG and PROMPT give a WARNING that names the
                        // action found.
                        IsDNSChangeDetectedOptimal(Iter.Current.GetAttribute("DNSChangeDetectAction", ""));

                        IsSettingEnabled(Iter.Current.GetAttribute("LockDNSChangeDetectAction", ""),
                                         "IsDNSChangeDetectedLocked",
                                         "EPClient_RBP_SONAR_IsDNSChangeDetectedLocked_Ok_LT",
                                         "EPClient_RBP_SONAR_IsDNSChangeDetectedLocked_Warning_LT",
                                         "EPClient_RBP_SONAR_IsDNSChangeDetectedLocked_NoData_LT");

                        // Same mapping as the DNS check, but with its own test name and text keys.
                        IsHostFileChangeDetectedOptimal(Iter.Current.GetAttribute("HostFileChangeDetectAction", ""));

                        IsSettingEnabled(Iter.Current.GetAttribute("LockHostFileChangeDetectAction", ""),
                                         "IsHostFileChangeDetectedLocked",
                                         "EPClient_RBP_SONAR_IsHostFileChangeDetectedLocked_Ok_LT",
                                         "EPClient_RBP_SONAR_IsHostFileChangeDetectedLocked_Warning_LT",
                                         "EPClient_RBP_SONAR_IsHostFileChangeDetectedLocked_NoData_LT");

                        // Get BPE Settings for SONAR
                        Iter = xPathNav.Select("/HPPPolicy/BASHPolicy/BASHBPESettings");
                        // This element reuses the attribute names HighConfidenceAction and
                        // LowConfidenceAction, but these checkers expect BLOCK and IGNORE instead
                        // of QUARANTINE and LOG.
                        Iter.MoveNext();

                        // BLOCK is OK for high-risk suspicious behavior.
                        IsHighRiskSuspiciousBehaviorDetectionOptimal(Iter.Current.GetAttribute("HighConfidenceAction", ""));

                        IsSettingEnabled(Iter.Current.GetAttribute("LockHighConfidenceAction", ""),
                                         "IsHighRiskSuspiciousBehaviorDetectionLocked",
                                         "EPClient_RBP_SONAR_IsHighRiskSuspiciousBehaviorDetectionLocked_Ok_LT",
                                         "EPClient_RBP_SONAR_IsHighRiskSuspiciousBehaviorDetectionLocked_Warning_LT",
                                         "EPClient_RBP_SONAR_IsHighRiskSuspiciousBehaviorDetectionLocked_NoData_LT");

                        // IGNORE is OK for low-risk suspicious behavior, and BLOCK counts as a
                        // warning here.
                        IsLowRiskSuspiciousBehaviorDetectionOptimal(Iter.Current.GetAttribute("LowConfidenceAction", ""));

                        IsSettingEnabled(Iter.Current.GetAttribute("LockLowConfidenceAction", ""),
                                         "IsLowRiskSuspiciousBehaviorDetectionLocked",
                                         "EPClient_RBP_SONAR_IsLowRiskSuspiciousBehaviorDetectionLocked_Ok_LT",
                                         "EPClient_RBP_SONAR_IsLowRiskSuspiciousBehaviorDetectionLocked_Warning_LT",
                                         "EPClient_RBP_SONAR_IsLowRiskSuspiciousBehaviorDetectionLocked_NoData_LT");


                        //For Submissision
                        string sCurrentExternalCommunicationSettigns = "";
                        // The submission flags live in a separate XML string, not in the policy
                        // document parsed above.
                        sCurrentExternalCommunicationSettigns = DbVar.Get<string>(base.Db, "EPClient.Policy.CurrentExternalCommunicationSettings");
                        // With no stored settings the XML is not parsed, and the else branch
                        // records the detection-submissions row as NODATA.
                        if (!string.IsNullOrEmpty(sCurrentExternalCommunicationSettigns))
                        {
                            // The earlier navigator is no longer needed, so the same locals are
                            // pointed at the new document.
                            sr = new System.IO.StringReader(sCurrentExternalCommunicationSettigns);
                            xPath = new XPathDocument(XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                            xPathNav = xPath.CreateNavigator();
                            Iter = xPathNav.Select("/ExternalCommunicationSetting/SubmissionSettings");
                            // After this call Iter.Current is the SubmissionSettings element, and
                            // the heuristic-submissions check below reads from it as well.
                            Iter.MoveNext();

                            // "1" (bad submissions enabled) is OK and "0" is WARNING.
                            IsSettingEnabled(Iter.Current.GetAttribute("EnableSONARBadSubmissions", ""),
                                  "AreSONARDetectionSubmissionsEnabled",
                                  "EPClient_RBP_SONAR_AreSONARDetectionSubmissionsEnabled_Ok_LT",
                                  "EPClient_RBP_SONAR_AreSONARDetectionSubmissionsEnabled_Warning_LT",
                                  "EPClient_RBP_SONAR_AreSONARDetectionSubmissionsEnabled_NoData_LT");
                        }
                        else
                        {
                            // "2" is neither "1" nor "0", so IsSettingEnabled falls through to its
                            // last branch and records the NODATA key.
                            IsSettingEnabled("2",
                                  "AreSONARDetectionSubmissionsEnabled",
                                  "EPClient_RBP_SONAR_AreSONARDetectionSubmissionsEnabled_Ok_LT",
                                  "EPClient_RBP_SONAR_AreSONARDetectionSubmissionsEnabled_Warning_LT",
                                  "EPClient_RBP_SONAR_AreSONARDetectionSubmissionsEnabled_NoData_LT");
                        }

                        // Reads from whatever element Iter currently points to, which is
                        // SubmissionSettings when the branch above parsed the settings.
                        IsSettingEnabled(Iter.Current.GetAttribute("EnableSONARGoodSubmissions", ""),
                                         "AreSONARHeuristicSubmissionsEnabled",
                                         "EPClient_RBP_SONAR_AreSONARHeuristicSubmissionsEnabled_Ok_LT",
                                         "EPClient_RBP_SONAR_AreSONARHeuristicSubmissionsEnabled_Warning_LT",
                                         "EPClient_RBP_SONAR_AreSONARHeuristicSubmissionsEnabled_NoData_LT");                        
                    }                    
                }
            }
            else
            {
                // Only the version gate sets an explicit status here; the other gates leave the
                // status to the rows they added.
                base.Status = SdRptTbl.StatusType.NOT_APPLICABLE;
            }
            // Reached on every path through the version check, so a not-applicable run is still
            // shown.
            base.Show(true, "RBP_SONAR");
               
            return SdCmdTbl.Status.SUCCESS;
        }


        /// <summary>
        /// Records one IsSONARInstalled row with OK, ERROR or NODATA, and returns true only when
        /// that row is OK.
        /// </summary>
        private bool IsSONARInstalled()
        {
            bool bInstalled = false;
            
            // Looks the installed product up by its display name; when it is not found the result
            // is NODATA, not ERROR.
            Os.MsiProductInfo msiInfo = Os.MsiProductInfo.LookupProduct(this.Db, "Alvovio Endpoint Protection", false, true);
            if (msiInfo != null)
            {
                Os.MsiProductFeature msiFeature = Os.MsiProductFeature.LookupFeature(this.Db, msiInfo.m_guid, "truscan");
                // Only the LOCAL install state counts; a missing feature or any other state
                // records ERROR.
                if ((msiFeature != null) && (msiFeature.m_install_state == Alvovio.Diag.Os.MsiFeatureInstallState.LOCAL))
                {
                    bInstalled = true;
                    AddTest(new RptTestSingleCol("IsSONARInstalled",
                                                  SdRptTbl.StatusType.OK,
                                                  "EPClient_RBP_SONAR_IsSONARInstalled_Ok_LT"));
                }
                else
                {
                    bInstalled = false;
                    AddTest(new RptTestSingleCol("IsSONARInstalled",
                                                  SdRptTbl.StatusType.ERROR,
                                                  "EPClient_RBP_SONAR_IsSONARInstalled_Error_LT"));
                }
            }
            else
            {
                bInstalled = false;
                AddTest(new RptTestSingleCol("IsSONARInstalled",
                                              SdRptTbl.StatusType.NODATA,
                                              "EPClient_RBP_SONAR_IsSONARInstalled_NoData_LT"));
            }

            return bInstalled;
        }

        /// <summary>
        /// Returns true only for a non-empty policy string that is not the marker, and records one
        /// row whichever case applies.
        /// </summary>
        private bool IsSONARPolicyPresent(string policyXML)
        {
            bool bPolicyPresent = false;
            if (!string.IsNullOrEmpty(policyXML))
            {
                // A stored value equal to "NoData_LT" is reported as a decryption failure under
                // its own test name, and the method returns false, so Run skips parsing.
                if (policyXML.CompareTo("NoData_LT") == 0)
                {
                    // This row replaces the IsSONARPolicyPresent row, so in this case no presence
                    // row is recorded.
                    AddTest(new RptTestSingleCol("DecryptionFailed", SdRptTbl.StatusType.NODATA, "DecryptionFailed_LT"));
                    return false;
                }
                bPolicyPresent = true;
                AddTest(new RptTestSingleCol("IsSONARPolicyPresent",
                                              SdRptTbl.StatusType.OK,
                                              "EPClient_RBP_SONAR_IsSONARPolicyPresent_Ok_LT"));
            }
            else
            {
                // A null or empty policy string is reported as NODATA, not as ERROR.
                AddTest(new RptTestSingleCol("IsSONARPolicyPresent",
                                              SdRptTbl.StatusType.NODATA,
                                              "EPClient_RBP_SONAR_IsSONARPolicyPresent_NoData_LT"));
            }

            return bPolicyPresent;
        }


        /// <summary>
        /// Three-way check like IsSettingEnabled, but "0" maps to ERROR because a disabled SONAR
        /// counts as a failure, not a warning.
        /// </summary>
        private void IsSONAREnabled(string enabled) 
        {
            if (enabled.Equals("1"))
            {
                AddTest(new RptTestSingleCol("IsSONAREnabled",
                                              SdRptTbl.StatusType.OK, 
                                              "EPClient_RBP_SONAR_IsSONAREnabled_Ok_LT"));
            }
            else if (enabled.Equals("0"))
            {
                AddTest(new RptTestSingleCol("IsSONAREnabled",
                                              SdRptTbl.StatusType.ERROR, 
                                              "EPClient_RBP_SONAR_IsSONAREnabled_Error_LT"));
            }
            else
            {
                AddTest(new RptTestSingleCol("IsSONAREnabled",
                                              SdRptTbl.StatusType.NODATA, 
                                              "EPClient_RBP_SONAR_IsSONAREnabled_NoData_LT"));
            }
        }

        /// <summary>
        /// Shared check for enable and lock flags: "1" gives OK with okLT, "0" gives WARNING with
        /// warningLT, and anything else, including "", gives NODATA with nodataLT.
        /// </summary>
        private void IsSettingEnabled(string aValue, 
                                      string testName,
                                      string okLT, string warningLT, string nodataLT)
        {
            // Comparison is exact and case-sensitive, so a value such as "true" or " 1" is
            // reported as NODATA.
            if (aValue.Equals("1"))
            {
                AddTest(new RptTestSingleCol(testName,SdRptTbl.StatusType.OK, okLT));
            }
            else if (aValue.Equals("0"))
            {
                AddTest(new RptTestSingleCol(testName,SdRptTbl.StatusType.WARNING, warningLT));
            }
            else
            {
                AddTest(new RptTestSingleCol(testName,SdRptTbl.StatusType.NODATA, nodataLT));
            }
        }

        /// <summary>
        /// QUARANTINE is OK; REMOVE and LOG are both WARNING but use different text keys; any other
        /// value is NODATA.
        /// </summary>
        private void IsHighRiskDetectionOptimal(string value)
        {
            if(value.Equals("QUARANTINE"))
            {
                AddTest(new RptTestSingleCol("IsHighRiskDetectionOptimal",SdRptTbl.StatusType.OK,
                                              "EPClient_RBP_SONAR_IsHighRiskDetectionOptimal_Ok_LT"));
            }
            else if(value.Equals("REMOVE"))
            {
                AddTest(new RptTestSingleCol("IsHighRiskDetectionOptimal",SdRptTbl.StatusType.WARNING,
                                              "EPClient_RBP_SONAR_IsHighRiskDetectionOptimal_FP_Warning_LT"));
            }
            else if(value.Equals("LOG"))
            {
                AddTest(new RptTestSingleCol("IsHighRiskDetectionOptimal",SdRptTbl.StatusType.WARNING,
                                              "EPClient_RBP_SONAR_IsHighRiskDetectionOptimal_HS_Warning_LT"));
            }
            else
            {
                AddTest(new RptTestSingleCol("IsHighRiskDetectionOptimal",SdRptTbl.StatusType.NODATA,
                                              "EPClient_RBP_SONAR_IsHighRiskDetectionOptimal_NoData_LT"));
            }
        }

        /// <summary>
        /// LOG is OK; REMOVE or QUARANTINE give a WARNING whose text names the action; anything
        /// else is NODATA.
        /// </summary>
        private void IsLowRiskDetectionOptimal(string value) 
        {
            if (value.Equals("LOG"))
            {
                AddTest(new RptTestSingleCol("IsLowRiskDetectionOptimal",
                                              SdRptTbl.StatusType.OK, 
                                              "EPClient_RBP_SONAR_IsLowRiskDetectionOptimal_Ok_LT"));
            }
            else if (value.Equals("REMOVE")||value.Equals("QUARANTINE"))
            {
                // The raw value is swapped for a text key that fills the warning message, for
                // example "REMOVE" becomes "Remove_LT"; the branch condition means every case here
                // has a match.
                switch (value)
                {
                    case "REMOVE":
                        value = "Remove_LT";
                        break;
                    case "QUARANTINE":
                        value = "Quarantine_LT";
                        break;
                }
                // LtString.Format is given the message key plus the mapped key as its argument,
                // instead of a plain key like the other rows.
                AddTest(new RptTestSingleCol("IsLowRiskDetectionOptimal",
                                             SdRptTbl.StatusType.WARNING,
                                             LtString.Format("EPClient_RBP_SONAR_IsLowRiskDetectionOptimal_Warning_LT", value)));
            }
            else
            {
                AddTest(new RptTestSingleCol("IsLowRiskDetectionOptimal",
                                              SdRptTbl.StatusType.NODATA, 
                                              "EPClient_RBP_SONAR_IsLowRiskDetectionOptimal_NoData_LT"));
            }
        }

        /// <summary>
        /// Mirror of IsSettingEnabled for settings that should be off: "0" is OK and "1" is
        /// WARNING.
        /// </summary>
        private void IsSettingDisabled(string aValue,
                                      string testName,
                                      string okLT, string warningLT, string nodataLT)
        {
            if (aValue.Equals("0"))
            {
                AddTest(new RptTestSingleCol(testName, SdRptTbl.StatusType.OK, okLT));
            }
            else if (aValue.Equals("1"))
            {
                AddTest(new RptTestSingleCol(testName, SdRptTbl.StatusType.WARNING, warningLT));
            }
            else
            {
                AddTest(new RptTestSingleCol(testName, SdRptTbl.StatusType.NODATA, nodataLT));
            }
        }

        /// <summary>
        /// BLOCK is OK; IGNORE, LOG and PROMPT are WARNING, with the action inserted into the
        /// message; anything else is NODATA.
        /// </summary>
        private void IsDNSChangeDetectedOptimal(string value) 
        {
            if (value.Equals("BLOCK"))
            {
                AddTest(new RptTestSingleCol("IsDNSChangeDetectedOptimal",
                                              SdRptTbl.StatusType.OK, 
                                              "EPClient_RBP_SONAR_IsDNSChangeDetectedOptimal_Ok_LT"));
            }
            else if (value.Equals("IGNORE")||value.Equals("LOG")||value.Equals("PROMPT"))
            {
                // Turns the raw action into its text key, for example "PROMPT" becomes
                // "Prompt_LT", before it is formatted into the warning.
                switch (value)
                {
                    case "IGNORE":
                        value = "Ignore_LT";
                        break;
                    case "LOG":
                        value = "Log_LT";
                        break;
                    case "PROMPT":
                        value = "Prompt_LT";
                        break;
                }
                AddTest(new RptTestSingleCol("IsDNSChangeDetectedOptimal",
                                              SdRptTbl.StatusType.WARNING, 
                                              LtString.Format("EPClient_RBP_SONAR_IsDNSChangeDetectedOptimal_Warning_LT", value)));
            }
            else
            {
                AddTest(new RptTestSingleCol("IsDNSChangeDetectedOptimal",
                                              SdRptTbl.StatusType.NODATA, 
                                              "EPClient_RBP_SONAR_IsDNSChangeDetectedOptimal_NoData_LT"));
            }
        }

        /// <summary>
        /// Same rules and mapping as the DNS check, applied to hosts-file changes.
        /// </summary>
        private void IsHostFileChangeDetectedOptimal(string value)
        {
            if (value.Equals("BLOCK"))
            {
                AddTest(new RptTestSingleCol("IsHostFileChangeDetectedOptimal",
                                              SdRptTbl.StatusType.OK, 
                                              "EPClient_RBP_SONAR_IsHostFileChangeDetectedOptimal_Ok_LT"));
            }
            else if (value.Equals("IGNORE") || value.Equals("LOG") || value.Equals("PROMPT"))
            {
                switch (value)
                {
                    case "IGNORE":
                        value = "Ignore_LT";
                        break;
                    case "LOG":
                        value = "Log_LT";
                        break;
                    case "PROMPT":
                        value = "Prompt_LT";
                        break;                    
                }
                AddTest(new RptTestSingleCol("IsHostFileChangeDetectedOptimal",
                                              SdRptTbl.StatusType.WARNING, 
                                              LtString.Format("EPClient_RBP_SONAR_IsHostFileChangeDetectedOptimal_Warning_LT", value)));
            }
            else
            {
                AddTest(new RptTestSingleCol("IsHostFileChangeDetectedOptimal",
                                              SdRptTbl.StatusType.NODATA, 
                                              "EPClient_RBP_SONAR_IsHostFileChangeDetectedOptimal_NoData_LT"));
            }
        }
      
        /// <summary>
        /// BLOCK is OK; IGNORE, LOG and PROMPT are WARNING with the action named; anything else is
        /// NODATA.
        /// </summary>
        private void IsHighRiskSuspiciousBehaviorDetectionOptimal(string value)
        {
            if(value.Equals("BLOCK"))
            {
                AddTest(new RptTestSingleCol("IsHighRiskSuspiciousBehaviorDetectionOptimal",SdRptTbl.StatusType.OK,
                                              "EPClient_RBP_SONAR_IsHighRiskSuspiciousBehaviorDetectionOptimal_Ok_LT"));
            }
            else if (value.Equals("IGNORE") || value.Equals("LOG") || value.Equals("PROMPT"))
            {
                switch (value)
                {
                    case "IGNORE":
                        value = "Ignore_LT";
                        break;
                    case "LOG":
                        value = "Log_LT";
                        break;
                    case "PROMPT":
                        value = "Prompt_LT";
                        break;
                }
                AddTest(new RptTestSingleCol("IsHighRiskSuspiciousBehaviorDetectionOptimal",SdRptTbl.StatusType.WARNING,
                                              LtString.Format("EPClient_RBP_SONAR_IsHighRiskSuspiciousBehaviorDetectionOptimal_Warning_LT", value)));
            }
            else
            {
                AddTest(new RptTestSingleCol("IsHighRiskSuspiciousBehaviorDetectionOptimal",SdRptTbl.StatusType.NODATA,
                                              "EPClient_RBP_SONAR_IsHighRiskSuspiciousBehaviorDetectionOptimal_NoData_LT"));
            }
        }
        
        /// <summary>
        /// The reverse of the high-risk check: IGNORE is OK, while BLOCK, LOG and PROMPT are
        /// WARNING with the action named.
        /// </summary>
        private void IsLowRiskSuspiciousBehaviorDetectionOptimal(string value)
        {
            if(value.Equals("IGNORE"))
            {
                AddTest(new RptTestSingleCol("IsLowRiskSuspiciousBehaviorDetectionOptimal",SdRptTbl.StatusType.OK,
                                              "EPClient_RBP_SONAR_IsLowRiskSuspiciousBehaviorDetectionOptimal_Ok_LT"));
            }
            else if(value.Equals("BLOCK") || value.Equals("LOG") || value.Equals("PROMPT"))
            {
                // BLOCK maps to "Block_LT" here, a case the other action checks do not need.
                switch (value)
                {
                    case "BLOCK":
                        value = "Block_LT";
                        break;
                    case "LOG":
                        value = "Log_LT";
                        break;
                    case "PROMPT":
                        value = "Prompt_LT";
                        break;
                }
                AddTest(new RptTestSingleCol("IsLowRiskSuspiciousBehaviorDetectionOptimal",SdRptTbl.StatusType.WARNING,
                                              LtString.Format("EPClient_RBP_SONAR_IsLowRiskSuspiciousBehaviorDetectionOptimal_Warning_LT", value)));
            }
            else
            {
                AddTest(new RptTestSingleCol("IsLowRiskSuspiciousBehaviorDetectionOptimal",SdRptTbl.StatusType.NODATA,
                                              "EPClient_RBP_SONAR_IsLowRiskSuspiciousBehaviorDetectionOptimal_NoData_LT"));
            }
        }
    }
}
