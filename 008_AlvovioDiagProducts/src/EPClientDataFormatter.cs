/*
 * Collects endpoint-client diagnostics. Several DataFormatter commands read registry values,
 * collected script items and a policy XML file, turn them into display labels, dates or table
 * rows, and store the results in the diagnostic database. EPClientDataFormatter is the read side:
 * each getter runs the matching command synchronously with DirectCmd and then reads the variable
 * or table that command wrote. A command and its getter must therefore agree on the exact key.
 * Getters turn any exception into an empty string or null rather than passing it on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

using x86X64 = Alvovio.Diag.Tables.SdProdSettingTbl.State;

namespace Alvovio.Diag.Products {
    /// <summary>
    /// Front end that pulls values on demand, and nothing is cached. Each getter reruns its command
    /// before reading, so two reads of the same property can give different results if the registry
    /// or files change between them.
    /// </summary>
    public class EPClientDataFormatter {
        /// <summary>
        /// Database the getters read from; the parameterless constructor leaves it unset.
        /// </summary>
        Db _Db;

        /// <summary>
        /// Collected script items handed to the attribute and element policy commands; only the
        /// three-argument constructor sets it.
        /// </summary>
        Dictionary<string, ScriptItem> _dCItems;


        /// <summary>
        /// Sets PolicyLink to empty so AttributeValue never passes null as the link; the other
        /// constructors chain here to get the same default.
        /// </summary>
        public EPClientDataFormatter() {
            PolicyLink = string.Empty;
        }

        public EPClientDataFormatter(Db db) : this() {
            _Db = db;
        }

        public EPClientDataFormatter(Db db, Dictionary<string, ScriptItem> dCItems) : this() {
            _Db = db;
            _dCItems = dCItems;
        }

        string _PolicyClientGroup;
        public string PolicyClientGroup {
            get {
                // The command writes EPClient.Policy.CurrentGroup, which the next line reads back;
                // a failure in either step yields an empty string.
                try {
                    new GetPolicyClientGroup().DirectCmd(new ObjectName(), null);
                    return DbVar.Get<string>(_Db, "EPClient.Policy.CurrentGroup");
                } catch(Exception) {
                    return string.Empty;
                }
            }
            set {
                _PolicyClientGroup = value;
            }
        }

        string _PolicyLocation;
        public string PolicyLocation {
            get {
                try {
                    new GetPolicyLocation().DirectCmd(new ObjectName(), null);
                    return DbVar.Get<string>(_Db, "EPClient.Policy.Location");
                } catch(Exception) {
                    return string.Empty;
                }
            }
            set {
                _PolicyLocation = value;
            }
        }

        string _PolicyLocationAwareness;
        public string PolicyLocationAwareness {
            get {
                try {
                    new GetPolicyLocationAwareness().DirectCmd(new ObjectName(), null);
                    return DbVar.Get<string>(_Db, "EPClient.Policy.LocationAwareness");
                } catch(Exception) {
                    return string.Empty;
                }
            }
            set {
                _PolicyLocationAwareness = value;
            }
        }

        string _PolicyClientControlMode;
        public string PolicyClientControlMode {
            get {
                try {
                    new GetPolicyClientControlMode().DirectCmd(new ObjectName(), null);
                    return DbVar.Get<string>(_Db, "EPClient.Policy.ClientControlMode");
                } catch(Exception) {
                    return string.Empty;
                }
            }
            set {
                _PolicyClientControlMode = value;
            }
        }

        string _PolicySN;
        public string PolicySN {
            get {
                try {
                    new GetPolicySN().DirectCmd(new ObjectName(), null);
                    return DbVar.Get<string>(_Db, "EPClient.Policy.SN");
                } catch(Exception) {
                    return string.Empty;
                }
            }
            set {
                _PolicySN = value;
            }
        }
        
        string _CommLastHeartbeatDT;
        public string CommLastHeartbeatDT {
            get {
                try {
                    new GetCommLastHeartbeatDT().DirectCmd(new ObjectName(), null);
                    return DbVar.Get<string>(_Db, "EPClient.Comm.LastHeartbeatDT");
                } catch(Exception) {
                    return string.Empty;
                }
            }
            set {
                _CommLastHeartbeatDT = value;
            }
        }

        string _CommHeartbeatResult;
        public string CommHeartbeatResult {
            get {
                try {
                    new GetCommHeartbeatResult().DirectCmd(new ObjectName(), null);
                    return DbVar.Get<string>(_Db, "EPClient.Comm.HeartbeatResult");
                } catch(Exception) {
                    return string.Empty;
                }
            }
            set {
                _CommHeartbeatResult = value;
            }
        }

        string _CommCommunicationStatus;
        public string CommCommunicationStatus {
            get {
                try {
                    new GetCommCommunicationStatus().DirectCmd(new ObjectName(), null);
                    return DbVar.Get<string>(_Db, "EPClient.Comm.CommunicationStatus");
                } catch(Exception) {
                    return string.Empty;
                }
            }
            set {
                _CommCommunicationStatus = value;
            }
        }

        /// <summary>
        /// Unlike the string getters, a failure here yields null rather than an empty collection,
        /// so callers must check for null.
        /// </summary>
        ICollection<EPClientException> _Exceptions;
        public ICollection<EPClientException> Exceptions {
            get {
                try {
                    new GetExceptions().DirectCmd(new ObjectName(), null);
                    // GetExceptions writes one row per exception element, and this reads all rows
                    // back from the database.
                    return EPClientException.LookupList(_Db);
                } catch(Exception) {
                    return null;
                }
            }
            set {
                _Exceptions = value;
            }
        }

        /// <summary>
        /// Name of the variable AttributeValue reads, under the EPClient.Policy. prefix; set it and
        /// the node and attribute names before reading AttributeValue.
        /// </summary>
        public string AttributeValueVarName {
            get;
            set;
        }

        public string AttributeValueNode1 {
            get;
            set;
        }

        public string AttributeValueNode2 {
            get;
            set;
        }

        public string AttributeName {
            get;
            set;
        }

        /// <summary>
        /// Policy link passed to the attribute command; it starts as empty and the getter turns
        /// null back into empty.
        /// </summary>
        public string PolicyLink {
            get;
            set;
        }

        string _AttributeValue;
        public string AttributeValue {
            get {
                try {
                    // Normalises null to empty before it reaches the command, since the setter
                    // accepts null.
                    if(string.IsNullOrEmpty(PolicyLink)) {
                        PolicyLink = string.Empty;
                    }
                    new GetPolicyAttributeValue(AttributeValueVarName, AttributeValueNode1, AttributeValueNode2, AttributeName, _dCItems, PolicyLink).DirectCmd(new ObjectName(), null);
                    // The key is built from the caller's name, so with AttributeValueVarName "Foo"
                    // this reads EPClient.Policy.Foo; the command is expected to have written the
                    // same key.
                    return DbVar.Get<string>(_Db, "EPClient.Policy." + AttributeValueVarName);
                } catch(Exception) {
                    return null;
                }
            }
            set {
                _AttributeValue = value;
            }
        }

        /// <summary>
        /// Variable name for ElementValue, which has no attribute name and no policy link.
        /// </summary>
        public string ElementValueVarName {
            get;
            set;
        }

        public string ElementValueNode1 {
            get;
            set;
        }

        public string ElementValueNode2 {
            get;
            set;
        }

        string _ElementValue;
        public string ElementValue {
            get {
                try {
                    // Same pattern as AttributeValue: the command stores a value, then the getter
                    // reads EPClient.Policy. plus the variable name, or returns null on any
                    // exception.
                    new GetPolicyElementValue(ElementValueVarName, ElementValueNode1, ElementValueNode2, _dCItems).DirectCmd(new ObjectName(), null);
                    return DbVar.Get<string>(_Db, "EPClient.Policy." + ElementValueVarName);
                } catch(Exception) {
                    return null;
                }
            }
            set {
                _ElementValue = value;
            }
        }

        EPClientVersions _Versions;
        public EPClientVersions Versions {
            get {
                try {
                    new GetVersions().DirectCmd(new ObjectName(), null);
                    // Looked up with the application's execution directory as the key, after
                    // GetVersions has run.
                    return DbVarClass<EPClientVersions>.Lookup(_Db, App.Current.ExecutionDir);
                } catch(Exception) {
                    return null;
                }
            }
            set {
                _Versions = value;
            }
        }
    }

    /// <summary>
    /// Decides between oper32 and oper64 from a real-time-scan Error registry value and the
    /// existing EPClient.ServerOr64 setting, then stores the result as EPClient.Error74.
    /// </summary>
    public class Error74 : DataFormatter {
        public override SdCmdTbl.Status Run() {
            var ret = SdCmdTbl.Status.ExecutionError;
            var idName = "EPClient.Error74";
            // Stays NotPresent only if the lookup throws; the write below still runs, so a failure
            // records NotPresent rather than leaving the setting absent.
            var state = SdProdSettingTbl.State.NotPresent;

            var rc = new RegistryCollector(Db);
            
            try {
                var s64err = StRegValue.LookupByPath(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\AV\Storages\SymHeurProcessProtection\RealTimeScan", "Error", SystemView.Both);
                var s64setting = SdProdSetting.Get<x86X64>(Db, "EPClient.ServerOr64");

                // All three conditions must hold to give oper32: the value exists, equals the text
                // "74", and ServerOr64 is oper64. For example, a value of 74 with ServerOr64 at
                // oper32 still yields oper64.
                if(s64err.IsPresent() && s64err.Value.Equals("74") && s64setting == x86X64.oper64) {
                    state = x86X64.oper32;
                } else {
                    state = x86X64.oper64;
                }

                ret = SdCmdTbl.Status.Complete;
            } catch(Exception) {
                ret = SdCmdTbl.Status.Failed;
            }

            // Runs outside the try, so the state is written whether the lookup succeeded or
            // failed.
            new SdProdSetting(idName, state, "EPClient").Write(Db);

            return ret;
        }
    }

    /// <summary>
    /// Splits the colon-separated CommunicationStatus registry value into last-successful,
    /// last-attempted and connection-status variables. If the value is missing, all three are set
    /// to the unknown label.
    /// </summary>
    public class GetCommCommunicationStatus : DataFormatter {
        public override SdCmdTbl.Status Run() {
            SdCmdTbl.Status ret = SdCmdTbl.Status.ExecutionError;
            DbVar dbVar = new DbVar(Db);
            try {
                // The registry key path is itself read from the runtime variable
                // EPClient.Sylink.PrimaryRegPath, which must have been set earlier.
                var comm = StRegValue.LookupByPath(Db, SdVar.Get<string>(Db, "EPClient.Sylink.PrimaryRegPath", SdVarTbl.VarType.Runtime), "CommunicationStatus", SystemView.Native);
                if(comm != null)
                {
                    char[] splitter = {':'};
                    // At least nine fields are needed. A shorter value throws
                    // IndexOutOfRangeException partway through, so any variables already written
                    // stay set and Run returns Failed.
                    string[] spsvalue = comm.Value.Split(splitter);
                    
                    DateTime LastSuccessfulConnDT = new DateTime(1970, 1, 1);
                    // Field 0 is a count of seconds added to 1970-01-01; for example, "86400"
                    // gives 1970-01-02. A non-numeric field throws and fails the run.
                    LastSuccessfulConnDT = LastSuccessfulConnDT.AddSeconds(Convert.ToDouble(spsvalue[0].ToString()));
                    // Fields 1 and 2 fill the remaining slots of the localised format after the
                    // date.
                    string LastSuccessfulConn = LtString.Format("GCS_TimeServerPort_LT", LastSuccessfulConnDT, spsvalue[1].ToString(), spsvalue[2].ToString());
                    dbVar.Set<string>("EPClient.Comm.LastSuccessfulConn", LastSuccessfulConn, Source);

                    DateTime LastAttemptedConnSeconds = new DateTime(1970, 1, 1);
                    LastAttemptedConnSeconds = LastAttemptedConnSeconds.AddSeconds(Convert.ToDouble(spsvalue[3].ToString()));
                    // Stores the raw seconds text of field 3 alongside the formatted value built
                    // from it.
                    dbVar.Set<string>("EPClient.Comm.LastAttemptedConnSeconds", spsvalue[3].ToString(), Source);
                    string LastAttemptedConn = LtString.Format("GCS_TimeServerPort_LT", LastAttemptedConnSeconds, spsvalue[4].ToString(), spsvalue[5].ToString());
                    dbVar.Set<string>("EPClient.Comm.LastAttemptedConn", LastAttemptedConn, Source);

                    string ConnectionStatus = string.Empty;
                    // Connected only when fields 6 and 7 are both exactly "0". Otherwise fields 6,
                    // 7 and 8 go into the error label, each on its own line.
                    if (spsvalue[6].Equals("0") && spsvalue[7].Equals("0"))
                    {
                        ConnectionStatus = "GCS_Connected_LT";
                    }
                    else
                    {
                        ConnectionStatus = LtString.Format("GCS_ConnectError_LT", Environment.NewLine, spsvalue[6].ToString(), Environment.NewLine, spsvalue[7].ToString(), Environment.NewLine, spsvalue[8].ToString());
                    }
                    dbVar.Set<string>("EPClient.Comm.ConnectionStatus", ConnectionStatus, Source);
                }
                else
                {
                    dbVar.Set<string>("EPClient.Comm.LastSuccessfulConn", "GCS_Unknown_LT", Source);
                    dbVar.Set<string>("EPClient.Comm.LastAttemptedConn", "GCS_Unknown_LT", Source);
                    dbVar.Set<string>("EPClient.Comm.ConnectionStatus", "GCS_Unknown_LT", Source);
                }
                ret = SdCmdTbl.Status.Complete;
            } catch(Exception) {
                ret = SdCmdTbl.Status.Failed;
            }
            return ret;
        }
    }

    /// <summary>
    /// Maps the numeric HeartbeatResult registry value to a localised label and stores it in
    /// EPClient.Comm.HeartbeatResult.
    /// </summary>
    public class GetCommHeartbeatResult : DataFormatter {
        public override SdCmdTbl.Status Run() {
            SdCmdTbl.Status ret = SdCmdTbl.Status.ExecutionError;
            DbVar dbVar = new DbVar(Db);
            string result = string.Empty;
            try {
                StRegValue hbr = StRegValue.LookupByPath(Db, SdVar.Get<string>(Db, "EPClient.Sylink.PrimaryRegPath", SdVarTbl.VarType.Runtime), "HeartbeatResult", SystemView.Native);
                if(hbr != null)
                {
                    switch(hbr.IntValue)
                    {
                        case 0:
                            result = "GCH_ConnectionFail_LT";
                            break;
                        case 1:
                            result = "GCH_ConnRejectedServerDown_LT";
                            break;
                        case 2:
                            result = "GCH_NoNewProfileUpdate_LT";
                            break;
                        case 3:
                            result = "GCH_ProfDownloadFailed_LT";
                            break;
                        case 4:
                            result = "GCH_ProfDownloadApplyFailed_LT";
                            break;
                        case 5:
                            result = "GCH_ProfUpdateComplete_LT";
                            break;
                        // Code 99 shares the update-complete label with code 5.
                        case 99:
                            result = "GCH_ProfUpdateComplete_LT";
                            break;
                        // Any other code, like a missing value, gives the unknown label, so the
                        // variable is always written when the lookup succeeds.
                        default:
                            result = "GCH_Unknown_LT";
                            break;
                    }       
                }
                else
                {
                    result = "GCH_Unknown_LT";
                }

                dbVar.Set<string>("EPClient.Comm.HeartbeatResult", result, Source);
                ret = SdCmdTbl.Status.Complete;
            }
            catch (Exception) {
                ret = SdCmdTbl.Status.Failed;
            }
            return ret;
        }
    }

    /// <summary>
    /// Turns the HeartbeatComplete registry value, read as seconds after 1970-01-01, into a date
    /// string stored in EPClient.Comm.LastHeartbeatDT.
    /// </summary>
    public class GetCommLastHeartbeatDT : DataFormatter {
        public override SdCmdTbl.Status Run() {
            SdCmdTbl.Status ret = SdCmdTbl.Status.ExecutionError;
            DbVar dbVar = new DbVar(Db);
            long lastHeartbeatComplete = 0;
            try {
                StRegValue hbc = StRegValue.LookupByPath(Db, SdVar.Get<string>(Db, "EPClient.Sylink.PrimaryRegPath", SdVarTbl.VarType.Runtime), "HeartbeatComplete", SystemView.Native);
                // When the value is missing, the count stays 0 and the stored date is 1970-01-01
                // rather than an empty or unknown marker.
                if(hbc!=null)
                {
                    lastHeartbeatComplete = hbc.LongValue;
                }

                DateTime lastHeartbeatDT = new DateTime(1970, 1, 1);
                lastHeartbeatDT = lastHeartbeatDT.AddSeconds(lastHeartbeatComplete);

                // ToString uses the current culture's date format, so the stored text varies with
                // the machine's locale.
                dbVar.Set<string>("EPClient.Comm.LastHeartbeatDT", lastHeartbeatDT.ToString(), Source);
                
                ret = SdCmdTbl.Status.Complete;
            } catch(Exception) {
                ret = SdCmdTbl.Status.Failed;
            }
            return ret;
        }
    }

    /// <summary>
    /// Reads definition revision values for a fixed list of components and writes them as one
    /// EPClientDefinitionDates record.
    /// </summary>
    public class GetDefinitionDates : DataFormatter {
        public override SdCmdTbl.Status Run() {
            SdCmdTbl.Status ret = SdCmdTbl.Status.ExecutionError;

            // Each row holds a display label, the script-item key used to find the registry value,
            // and a third name passed to DefinitionDate. Several rows share the label "Insight"
            // and differ only in key.
            string[,] defNames = new string[18, 3];

            defNames[0, 0] = "Virus Definitions 11.x"; defNames[0, 1] = "SRTSP11x"; defNames[0, 2] = "SRTSP";
            defNames[1, 0] = "PTP Definitions 32 bit"; defNames[1, 1] = "CurrentSequenceNum32"; defNames[1, 2] = "CurrentSequenceNum";
            defNames[2, 0] = "PTP Definitions 64 bit"; defNames[2, 1] = "CurrentSequenceNum64"; defNames[2, 2] = "CurrentSequenceNum";
            defNames[3, 0] = "NTP IPS Definitions"; defNames[3, 1] = "cndcIps"; defNames[3, 2] = "cndcIps";
            defNames[4, 0] = "Virus Definitions 12.1.x"; defNames[4, 1] = "SRTSP12x"; defNames[4, 2] = "SRTSP";
            defNames[5, 0] = "Proactive Threat Protection"; defNames[5, 1] = "BASH"; defNames[5, 2] = "BASH";
            defNames[6, 0] = "Intrusion Prevention"; defNames[6, 1] = "Internet Security"; defNames[6, 2] = "Internet Security";
            defNames[7, 0] = "Insight"; defNames[7, 1] = "ccSubSDK_SCD"; defNames[7, 2] = "ccSubSDK_SCD";
            defNames[8, 0] = "Insight"; defNames[8, 1] = "IronRevocation"; defNames[8, 2] = "IronRevocation";
            defNames[9, 0] = "Insight"; defNames[9, 1] = "IronSettings"; defNames[9, 2] = "IronSettings";
            defNames[10, 0] = "Insight"; defNames[10, 1] = "IronWhitelist"; defNames[10, 2] = "IronWhitelist";
            defNames[11, 0] = "Extended File Attributes"; defNames[11, 1] = "SymEFA"; defNames[11, 2] = "SymEFA";
            defNames[12, 0] = "SRT SP Settings"; defNames[12, 1] = "SRTSPSettings"; defNames[12, 2] = "SRTSPSettings";
            defNames[13, 0] = "SMR"; defNames[13, 1] = "SMR"; defNames[13, 2] = "SMRDefs";
            defNames[14, 0] = "Host Integrity"; defNames[14, 1] = "HI"; defNames[14, 2] = "HIDefs";
            defNames[15, 0] = "Endpoint Detection & Response"; defNames[15, 1] = "EDR"; defNames[15, 2] = "EDRDefs";
            defNames[16, 0] = "Static Data Scanner"; defNames[16, 1] = "SDS"; defNames[16, 2] = "SRTSP";
            defNames[17, 0] = "Common Network Transport Library and Configuration"; defNames[17, 1] = "STIC"; defNames[17, 2] = "STICDefs";

            var RevLabels = new EPClientDefinitionDates();

            for (int i = 0; i < defNames.Length; i++)
            {
                try
                {
                    ScriptItem si;
                    // Rows whose key was not collected are skipped without any entry.
                    if (ScriptItemList.TryGetValue(defNames[i, 1], out si))
                    {
                        long uid = ((ScRegValue)si).Uid;

                        StRegValue reg = StRegValue.Lookup(Db, uid);

                        // Only lookups without a Windows error are recorded; a row with an error
                        // value is silently left out.
                        if (reg.Error == Alvovio.Diag.Framework.Win.WinError.None)
                        {
                            // The revision is the text after the last backslash. With no
                            // backslash, LastIndexOf gives -1 and the whole value is used.
                            int iIndex = reg.Value.LastIndexOf('\\');
                            string strRev = reg.Value.Substring(iIndex + 1);

                            if (defNames[i, 0].StartsWith("PTP Definitions"))
                                strRev = "20" + strRev.Insert(strRev.Length - 3, ".");

                            RevLabels.DefinitionDatesList.Add(new DefinitionDate(defNames[i, 0], defNames[i, 2], strRev));
                        }
                    }
                }
                catch
                {
                }
            }

            // Complete if at least one row was recorded. The record is written even when empty,
            // which overwrites earlier data with an empty list.
            if (RevLabels.DefinitionDatesList.Count > 0)
                ret = SdCmdTbl.Status.Complete;
            else
                ret = SdCmdTbl.Status.Failed;

            RevLabels.Write(Db);

            return ret;
        }
    }

    /// <summary>
    /// Reads global exception entries from the serdef.dat policy file and writes one
    /// EPClientException row per matching element.
    /// </summary>
    public class GetExceptions : DataFormatter {
        /// <summary>
        /// Public but not read by Run, which looks items up through ScriptItemList instead.
        /// </summary>
        public Dictionary<string, ScriptItem> DCItems;

        public override SdCmdTbl.Status Run() {
            SdCmdTbl.Status ret = SdCmdTbl.Status.ExecutionError;

            ScriptItem file = new ScriptItem();

            bool fileExists = false;
            string fileContents = string.Empty;

            //if serdef.dat not in collection, check config folder.
            try {
                // If the key is absent, file becomes null, the cast and FileUID access throw, and
                // the empty catch leaves fileExists false so the fallback runs. If the key exists
                // but reading fails, fileExists stays true with empty contents, and parsing then
                // fails.
                fileExists = ScriptItemList.TryGetValue("serdef", out file);
                fileContents = TextFileCollector.GetFile(Db, ((ScTextFile)file).FileUID, TextFileTransform.Transform.Decode, FormatType.Text);
            } catch { }

            if(!fileExists) {
                try {
                    // Fallback path in the client's configuration folder, taken from the expanded
                    // EPClient.Folder.ConfigDir value.
                    var path = Expand.Value(Db, ExpandBy.System, @"%EPClient.Folder.ConfigDir%\serdef.dat");
                    var fileRow = Alvovio.Diag.Os.FileInfo.LookupByPath(Db, path, SystemView.Both);
                    fileContents = TextFileCollector.GetFile(Db, fileRow.UID, FormatType.Text, TextFileTransform.Transform.Decode);

                    fileExists = true;
                } catch { }
            }

            // If neither source produced the file, Run returns the initial ExecutionError rather
            // than Failed.
            if(fileExists) {
                try {
                    StringReader sr = new StringReader(fileContents);
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // DTDs are ignored and external resources are not resolved, so parsing depends
                    // only on the file's own text.
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    settings.XmlResolver = null;
                    XPathDocument xdoc = new XPathDocument(XmlReader.Create(sr, settings));
                    XPathNavigator nav = xdoc.CreateNavigator();
                    // Only direct children of the GEHGeneral element are visited, and of those
                    // only the three names below become rows.
                    foreach(XPathNavigator aNode in nav.Select("/TridentConfig/Profile/GlobalGroups/GEHGeneralZone/GEHGeneral/*")) {
                        switch(aNode.Name) {
                            case "GlobalExceptionFileName":
                            case "GlobalExceptionDirectory":
                            case "GlobalExceptionFileExtension":
                                WriteException(aNode);
                                break;
                        }
                    }
                    ret = SdCmdTbl.Status.Complete;
                } catch(Exception) {
                    ret = SdCmdTbl.Status.Failed;
                }
            }

            return ret;
        }

        /// <summary>
        /// Copies the node's attributes into a new exception row. GetAttribute returns an empty
        /// string for an absent attribute, so the fields are never null.
        /// </summary>
        void WriteException(XPathNavigator node) {
            var re = new EPClientException();
            re.ExceptionType = node.LocalName;
            re.ExcludeSubdirectories = node.GetAttribute("ExcludeSubdirectories", string.Empty);
            re.ExtensionList = node.GetAttribute("ExtensionList", string.Empty);
            re.FirstAction = node.GetAttribute("FirstAction", string.Empty);
            re.Name = node.GetAttribute("Name", string.Empty);
            re.Owner = node.GetAttribute("Owner", string.Empty);
            re.ProtectionTechnology = node.GetAttribute("ProtectionTechnology", string.Empty);
            re.ScanCategories = node.GetAttribute("ScanCategories", string.Empty);
            re.SecondAction = node.GetAttribute("SecondAction", string.Empty);
            re.Value = node.GetAttribute("Value", string.Empty);

            // An empty ScanCategories marks a plain global exception; any value at all marks an
            // exception-details row.
            if(re.ScanCategories.Equals(string.Empty)) {
                re.Source = EPClientExceptionTbl.Source.GlobalExceptions;
            } else {
                re.Source = EPClientExceptionTbl.Source.ExceptionDetails;
            }

            // Only values starting with "%[" get an expanded form; for all others ExpandedValue is
            // left unset.
            if(re.Value.StartsWith("%[")) {
                var expandedValue = re.Value;
                if(expandedValue.StartsWith(@"%[COMMON_APPDATA]%")) {
                    // The first replacement is for a token already followed by a backslash, so the
                    // second only adds one when it is missing. Both "%[COMMON_APPDATA]%\x" and
                    // "%[COMMON_APPDATA]%x" become "%COMMONAPPLICATIONDATA%\x".
                    expandedValue = expandedValue.Replace(@"%[COMMON_APPDATA]%\", @"%COMMONAPPLICATIONDATA%\");
                    expandedValue = expandedValue.Replace(@"%[COMMON_APPDATA]%", @"%COMMONAPPLICATIONDATA%\");
                } else {
                    expandedValue = expandedValue.Replace("%[", "%");
                    // "]%\" is replaced before "]%" so an existing backslash is not doubled. For
                    // example, "%[PROGRAM_FILES]%\x" becomes "%PROGRAM_FILES%\x" here and then
                    // "%PROGRAMFILES%\x" after the prefix replacements. Those replacements apply
                    // anywhere in the string, not only inside the token.
                    expandedValue = expandedValue.Replace("]%\\", "%\\");
                    expandedValue = expandedValue.Replace("]%", "%\\");
                    expandedValue = expandedValue.Replace("COMMON_", "COMMON");
                    expandedValue = expandedValue.Replace("PROGRAM_", "PROGRAM");
                }

                // The rewritten token is resolved against the database's signature values, which
                // gives the stored ExpandedValue.
                expandedValue = Expand.Value(Db, ExpandBy.Signature, expandedValue);
                re.ExpandedValue = expandedValue;
            }

            re.Write(Db);
        }
    }
}
