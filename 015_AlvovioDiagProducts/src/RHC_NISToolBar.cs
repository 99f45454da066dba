/*
 * Reports whether a toolbar or extension is present and enabled in three browsers. It adds one or
 * more report tests per browser, each with Ok, Warning, Info or Error status. Run calls the IE
 * check, then the Firefox check, and then the Chrome check, which runs only when the Chrome
 * preferences file exists. The IE check scans toolbar registry values for a matching display name
 * and keeps the matching value name in ieKeyValueId. ParseValue then uses that name to read
 * per-user Flags under a path chosen by IE major version. Firefox and Chrome are checked by
 * parsing JSON files; the Firefox file path comes from a product variable written by a separate
 * collector.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using RegValue = Alvovio.Diag.Framework.Win.RegValue;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database.ProdScan;
using Newtonsoft.Json.Linq;


namespace Alvovio.Diag.Products {
    /// <summary>
    /// This reporter check if NIS toolbar is installed
    /// </summary>
    public class RHC_NISToolBar : Reporter {
        /// <summary>
        /// Each value under this key is compared by its data with the toolbar name, and the name of
        /// the matching value is kept.
        /// </summary>
        const string ieKeyPath = @"HKLM\Software\Microsoft\Internet Explorer\Toolbar";
        /// <summary>
        /// Read under the per-user Ext\Settings key: 1 is reported as disabled, and any other
        /// number that parses is reported as enabled.
        /// </summary>
        const string ieFlagValueName = "Flags";

        /// <summary>
        /// Every test this reporter adds uses this ID, whatever the browser.
        /// </summary>
        const string id = "NISToolbar";
        const string IE = "Internet Explorer";
        const string FIREFOX = "Firefox";
        const string CHROME = "Chrome";

        /// <summary>
        /// Set by ParseValue to the name of the matching toolbar value, which becomes the last
        /// segment of the per-user Ext\Settings path. It is cleared when the IE check throws.
        /// </summary>
        string ieKeyValueId = "";
        /// <summary>
        /// Filled only on the IE 8-or-lower path, from the first SID row that matches the USERNAME
        /// and USERDOMAIN variables.
        /// </summary>
        private string currentUserSID;
        string chromeExtensionPath = "";
        string firefoxExtensionPath = "";
        private static readonly List<string> ProgramNames = new List<string> { @"\NIS.exe", @"\ccSvcHst.exe" };

        public override string ShortName { get { return "NIS"; } }  // Category that this reporter is applicable to.
        public override ProdScan.CategoryType Category => ProdScan.CategoryType.Tools;
        public override string Overview { get { return "RHC_NISToolBar_Overview_LT"; } } // State  the link to LT string file.
        public override string Problem { get { return ""; } } // match autodiagnostics knowledge base problem

        public override List<RptKb> RptKbList {  // Knowledge base for NIS.

            get {
                var KbList = new List<RptKb> {
                    NewKb("RHC_NISToolBar_KBTitle_LT",0,"Check status of Selsarex Toolbar",@"https://support.vendor.example/solutions/v58055475")
                };
                return KbList;

            }
        }

        /// <summary>
        /// Add title for the reporter.
        /// </summary>
        public RHC_NISToolBar() {
            // One title per status, plus a catch-all for All.
            RptTitleList.AddRange(new RptTitle[]{
                    new RptTitle(SdRptTbl.StatusType.Ok,"RHC_NISToolBar_Title_Ok_LT"),
                    new RptTitle(SdRptTbl.StatusType.Error,"RHC_NISToolBar_Title_Error_LT"),
                    new RptTitle(SdRptTbl.StatusType.Warning,"RHC_NISToolBar_Title_Warning_LT"),
                    new RptTitle(SdRptTbl.StatusType.All,"RHC_NISToolBar_Title_LT")
                            });
        }

        /// <summary>
        /// Runs the reporter.
        /// </summary>
        /// <returns></returns>
        public override SdCmdTbl.Status Run() {
            try {
                CheckToolBarInIE();
                CheckToolBarInFireFox();
                // Expanded from the local application data folder variable, so only the Default
                // profile's Preferences file is examined.
                chromeExtensionPath = Expand.Value(Db, ExpandBy.WindowsFolderVar, @"%LocalApplicationData%\Google\Chrome\User Data\Default\Preferences");

                // A missing file is reported as Info (not present) rather than as an error, and
                // CheckToolBarInChrome is not called.
                if (File.Exists(chromeExtensionPath)) {
                    CheckToolBarInChrome();
                } else {
                    AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Info, LtString.Format("RHC_NISToolBar_ValueNotPresent_LT", new object[] { CHROME })));
                }
            } catch (Exception e) {
                // Exceptions escaping the checks are logged, but Run still returns Completed, so a
                // failure shows up only in the logs and in any tests already added.
                var message = e.Message + "\n" + e.Source + "\n" + e.StackTrace;
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, message));
                DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, message);
            }
            return SdCmdTbl.Status.Completed;
        }

        /// <summary>
        /// Check Toolbar in IE browser
        /// </summary>
        private void CheckToolBarInIE() {
            try {
                var regValues = new List<StRegValue>();
                // The native registry view is tried first; the Wow64 view is tried only when the
                // native view returns null or an empty list.
                regValues = StRegValue.LookupAllByPath(Db, ieKeyPath, SystemView.Native) as List<StRegValue>;
                if (regValues == null || regValues.Count == 0) {
                    regValues = StRegValue.LookupAllByPath(Db, ieKeyPath, SystemView.Wow64) as List<StRegValue>;
                    if (regValues == null || regValues.Count == 0) {
                        // Info is added only when both views come back null or empty.
                        AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Info, LtString.Format("RHC_NISToolBar_ValueNotPresent_LT", new object[] { IE })));
                    }

                }
                // Runs after either view succeeded, so ParseValue gets whichever list was found.
                if (regValues != null && regValues.Count > 0) {
                    ParseValue(regValues);
                }

            } catch (Exception e) {
                // Clears any value name set before the exception, then logs it and adds an Error
                // test for IE.
                ieKeyValueId = string.Empty;
                var message = e.Message + "\n" + e.Source + "\n" + e.StackTrace;
                DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, message);
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, message));
                AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Error, LtString.Format("RHC_NISToolBar_ErrorCollectingInfo_LT", new object[] { IE })));

            }
        }

        /// <summary>
        /// Parse Toolbar value in IE
        /// </summary>
        /// <param name="regValues"></param>
        private void ParseValue(List<StRegValue> regValues) {
            RegKey key = null;

	          int flags = 0;
            int flagsOld = 0;
            bool presentInIE = false;
            bool keyPresent = false;
            // The loop does not stop at the first match, so when several values match, the name of
            // the last one is kept.
            foreach (var regVal in regValues) {
                if (regVal.Value.Equals("Selsarex ToolBar", StringComparison.OrdinalIgnoreCase)) {
                    presentInIE = true;
                    ieKeyValueId = regVal.Name;
                }
            }
            // With no matching value, IE is reported as not present and no version or per-user
            // lookup is made.
            if (!presentInIE) {
                AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Info, LtString.Format("RHC_NISToolBar_ValueNotPresent_LT", new object[] { IE })));
                return;
            }

            //Get IE version
            int? mainIEVer = null;
            try {
                // The major version is the text before the first dot of the Version value:
                // "11.0.9600" gives 11. A missing value or a non-numeric first part lands in the
                // catch, which reports the version as unknown.
                var regVal = StRegValue.LookupByPath(Db, @"HKLM\Software\Microsoft\Internet Explorer", "Version", SystemView.Native);
                var IEVer = regVal.Value.Split('.');
                mainIEVer = int.Parse(IEVer[0]);

            } catch {
                AddTest(new RptTestSingleCol("IEVer", SdRptTbl.StatusType.Info, LtString.Format("IEVerUnknown_LT")));
                return;
            }

            if (!mainIEVer.HasValue) {
                AddTest(new RptTestSingleCol("IEVer", SdRptTbl.StatusType.Info, LtString.Format("IEVerUnknown_LT")));
                return;
            }

            //get the current user SID 
            if (mainIEVer.Value <= 8) {
                // For major version 8 or lower, the user's hive is found by SID. USERNAME must be
                // a Dos_Process variable, while USERDOMAIN is matched by name only.
                var varUID = OsVar.Lookup(Db, new SqlWhere("Name_LTH='USERNAME'").And(OsVarTbl.TypeI, SqlWhere.Operator.Equal, (int)OsVarTbl.VarType.Dos_Process));
                var varDom = OsVar.Lookup(Db, new SqlWhere("Name_LTH='USERDOMAIN'"));

                // Looks up the SID for the name and domain pair; when no row comes back, IE is
                // reported as not present.
                var q = new Sql<UserSids>(Db);
                q.AddField(UserSids.SID_LTH);
                q.Where.And<string>(UserSids.Name_LTH, SqlWhere.Operator.EQ, varUID.Value);
                q.Where.And<string>(UserSids.Domain_LTH, SqlWhere.Operator.EQ, varDom.Value);

                var result = q.ExecuteRows();

                if (result == null || result.Rows.Count.Equals(0)) {
                    AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Info, LtString.Format("RHC_NISToolBar_ValueNotPresent_LT", new object[] { IE })));
                    return;
                }

                // Only the first row of the result is used.
                currentUserSID = result.Rows[0][0].ToString();

                //HKU\%sid%\Software\Microsoft\Windows\CurrentVersion\Ext\Settings\{5E070E69-4A36-497f-B1C6-43DC24201C8A}
                var IEKeyPath = $@"HKEY_USERS\{currentUserSID}\Software\Microsoft\Windows\CurrentVersion\Ext\Settings\{ieKeyValueId}";
                // When this per-user key can't be opened, the toolbar is still reported as
                // enabled.
                if (RegKey.TryOpen(new RegPath(IEKeyPath), SystemView.Native, out key)) {
                    keyPresent = true;
                    using (key) {
                        // A missing Flags value is reported as enabled.
                        if (key.TryGetValue(ieFlagValueName, out RegValue flagsValue)) {
                            if (flagsValue.TryParse(out flags)) {
                                // Flags 1 gives a Warning (installed, disabled), while 0 or 2
                                // gives Ok (installed, enabled).
                                if (flags.Equals(1)) {
                                    AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Warning, LtString.Format("RHC_NISToolBarInstalled_Disabled_LT", new object[] { IE })));
                                } else {
                                    AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Ok, LtString.Format("RHC_NISToolBarInstalled_Enabled_LT", new object[] { IE })));
                                }

                            }

                        } else {
                            AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Ok, LtString.Format("RHC_NISToolBarInstalled_Enabled_LT", new object[] { IE })));
                        }
                    }
                } else {
                    keyPresent = true;
                    AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Ok, LtString.Format("RHC_NISToolBarInstalled_Enabled_LT", new object[] { IE })));
                }

            } else {
                // Above version 8, the current user's hive is read directly through
                // HKEY_CURRENT_USER, without a SID lookup.
                var IEKeyPath = $@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Ext\Settings\{ieKeyValueId}";
                if (RegKey.TryOpen(new RegPath(IEKeyPath), SystemView.Native, out key)) {
                    using (key) {
                        // keyPresent becomes true only when Flags exists and parses. An opened key
                        // without a usable Flags value therefore falls through to the
                        // installed-only Info test.
                        if (key.TryGetValue(ieFlagValueName, out RegValue flagsValue) && flagsValue.TryParse(out flagsOld)) {
                            keyPresent = true;
                            if (flagsOld.Equals(1)) {
                                AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Warning, LtString.Format("RHC_NISToolBarInstalled_Disabled_LT", new object[] { IE })));
                            } else {
                                AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Ok, LtString.Format("RHC_NISToolBarInstalled_Enabled_LT", new object[] { IE })));
                            }
                        }
                    }
                } else {
                    // A key that can't be opened is reported as enabled, as on the older-version
                    // path.
                    keyPresent = true;
                    AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Ok, LtString.Format("RHC_NISToolBarInstalled_Enabled_LT", new object[] { IE })));
                }

            }
            // Reached only from the newer-version path, when the key opened but Flags was missing
            // or not numeric.
            if (!keyPresent) {
                AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Info, LtString.Format("RHC_NISToolBarInstalledOnly_LT", new object[] { IE })));
            }

        }

        /// <summary>
        /// Check Toolbar in firefox browser
        /// </summary>
        private void CheckToolBarInFireFox() {
            var foundInFF = false;

            try {
                // Holds the path of extensions.json stored under this variable name for the NIS
                // product; a null or empty value gives an Info not-present test.
                firefoxExtensionPath = SdProdVar.Get<string>(Db, "FIREFOXEXTENSIONFILEPATH", "NIS");
                if (string.IsNullOrEmpty(firefoxExtensionPath)) {
                    AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Info, LtString.Format("RHC_NISToolBar_ValueNotPresent_LT", new object[] { FIREFOX })));
                    return;
                }

                // The file is collected into the database and read back with comments removed
                // before it is parsed.
                var fi = Os.FileInfo.CollectByPath(Db, firefoxExtensionPath, SystemView.Native);
                var fileText = TextFileCollector.GetFile(Db, fi.UID, FormatType.FileOnly, new TextFileTransform.Transform[] { TextFileTransform.Transform.RemoveComments });

                string JSONtxt = fileText.ToString();

                //deserialize the request results into Json object                
                var json = JObject.Parse(JSONtxt);
                // A top-level "addons" array is expected. If it is absent, the cast gives null and
                // enumerating it throws, which ends in the Error test in the catch.
                JArray addons = (JArray)json["addons"];

                var sample = addons.Children();
                foreach (var child in sample) {
                    // Addons without a defaultLocale object are skipped. A defaultLocale with no
                    // name makes Contains throw, which also ends in the catch.
                    var resources = child.Value<JObject>("defaultLocale");
                    if (resources != null) {
                        var FFkey = resources.Value<string>("name");
                        // A case-insensitive substring match, so each addon whose name contains
                        // the text adds its own test and several matches give several tests.
                        if (FFkey.Contains("Selsarex Toolbar", StringComparison.OrdinalIgnoreCase)) {
                            foundInFF = true;
                            bool FFactive = false;

                            FFactive = child.Value<bool>("active");

                            if (FFactive) {
                                AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Ok, LtString.Format("RHC_NISToolBarInstalled_Enabled_LT", new object[] { FIREFOX })));
                            } else {
                                AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Warning, LtString.Format("RHC_NISToolBarInstalled_Disabled_LT", new object[] { FIREFOX })));
                            }
                        }
                    }
                }
                // A Warning rather than Info when the file was read but no addon matched.
                if (!foundInFF) {
                    AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Warning, LtString.Format("RHC_NISToolBar_NotInstalled_LT", new object[] { FIREFOX })));
                }
            } catch (Exception e) {
                AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Error, LtString.Format("RHC_NISToolBar_ErrorCollectingInfo_LT", new object[] { FIREFOX })));
                var message = e.Message + "\n" + e.Source + "\n" + e.StackTrace;
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, message));
            }
        }

        /// <summary>
        /// Check toolbar in chrome
        /// </summary>
        private void CheckToolBarInChrome() {
            var foundInChrome = false;
            try {

                // Same collect-and-read-back step as the Firefox check, applied to the Chrome
                // Preferences file.
                var fi = Os.FileInfo.CollectByPath(Db, chromeExtensionPath, SystemView.Native);
                var fileText = TextFileCollector.GetFile(Db, fi.UID, FormatType.FileOnly, new TextFileTransform.Transform[] { TextFileTransform.Transform.RemoveComments });
                //deserialize the request results into Json object                
                var jsonObject = JObject.Parse(fileText);

                // Each child of extensions.settings is a property whose single child is the
                // extension's object. A missing extensions or settings key throws and ends in the
                // Error test.
                var jsonObjectTrees = jsonObject["extensions"]["settings"].Children();
                foreach (var parent in jsonObjectTrees) {
                    var children = parent.Children();
                    foreach (var child in children) {
                        var resources = child["manifest"];
                        if (resources != null) {
                            var chromeKey = resources.Value<string>("name");
                            // Unlike the Firefox check, this needs an exact case-insensitive name
                            // match. Only the first match is reported, because every branch below
                            // breaks out of both loops.
                            if (chromeKey.Equals("Selsarex Identity Protection", StringComparison.OrdinalIgnoreCase)) {
                                foundInChrome = true;
                                var prodState = child.Value<string>("state");
                                // State "1" gives Ok and "0" gives a disabled Warning, while a
                                // missing state or any other value is reported as not installed.
                                if (string.IsNullOrEmpty(prodState) || (!prodState.Equals("1") && !prodState.Equals("0"))) {
                                    AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Warning, LtString.Format("RHC_NISToolBar_NotInstalled_LT", new object[] { CHROME })));
                                    break;
                                }
                                if (prodState.Equals("0")) {
                                    AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Warning, LtString.Format("RHC_NISToolBarInstalled_Disabled_LT", new object[] { CHROME })));
                                    break;
                                }
                                AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Ok, LtString.Format("RHC_NISToolBarInstalled_Enabled_LT", new object[] { CHROME })));
                                break;
                            }
                        }
                    }
                    // Stops the outer loop once the inner loop has found a match.
                    if (foundInChrome) {
                        break;
                    }
                }
                // A matching extension that isn't found in a readable file gives a Warning, not
                // Info.
                if (!foundInChrome) {
                    AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Warning, LtString.Format("RHC_NISToolBar_NotInstalled_LT", new object[] { CHROME })));
                }

            } catch (Exception e) {
                // Read or parse failures become an Error test for CHROME, and the details are
                // logged.
                AddTest(new RptTestSingleCol(id, SdRptTbl.StatusType.Error, LtString.Format("RHC_NISToolBar_ErrorCollectingInfo_LT", new object[] { CHROME })));
                var message = e.Message + "\n" + e.Source + "\n" + e.StackTrace;
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, message));
                DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, message);
            }
        }
    }
}
