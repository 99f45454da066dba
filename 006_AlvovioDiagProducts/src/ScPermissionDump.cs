/*
 * Reads role, user and incident-access settings from an Oracle database reached through
 * Utils.TryGetDbOracle, turns their numeric ids and coded strings into readable names, and stores
 * the result in two local tables, DLPUserRoles and DLPIncAccessPrivs, which WriteViews then
 * exposes as grid views. Run drives everything inside one local transaction: MapRolesAndUsers
 * fills _Roles and _Users and writes the role table, then MapRolesAndIncidentPrivs loads the other
 * lookup maps through the Read methods and decodes each roleentity row. The fixed dictionaries
 * hold built-in code-to-label tables, while the others are rebuilt from the database on each run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.Database;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// All lookup maps are instance fields shared between the Read methods and the decoding loop,
    /// so the Read calls must finish before any row is decoded.
    /// </summary>
    public class ScPermissionDump : Collector
    {
        /// <summary>
        /// Maps the roleentity name column to the Type column shown in the output; a name not
        /// listed leaves Type null, which ends up written as an empty string.
        /// </summary>
        private Dictionary<string, string> _Types = new Dictionary<string, string> { { "data.access.privilege", "Attribute Access" },
                                                                                     { "partition", "Policy Group Access" },
                                                                                     { "incident.attribute.condition", "Incident Access" }
                                                                                   };
       /// <summary>
       /// Working record for one roleentity row; its fields are passed by out to TryGetValue, so
       /// each lookup overwrites the field in place and a miss sets it to null.
       /// </summary>
       private struct RoleEntity
        {
            public string Role;
            public string IncidentAttribute;
            public string Condition;
            public string Value;
            public string Type;
        }

        /// <summary>
        /// Role id to role name, filled by MapRolesAndUsers and read again in
        /// MapRolesAndIncidentPrivs to name the role of each access entry, so MapRolesAndUsers has
        /// to run first.
        /// </summary>
        private Dictionary<int, string> _Roles;
        private Dictionary<int, string> _Users;
        /// <summary>
        /// Custom attribute definition id to name; tried first when decoding
        /// incident.customattribute entries.
        /// </summary>
        private Dictionary<int, string> _CustomAttributes;
        /// <summary>
        /// Same definitions keyed by column index; the fallback for incident.customattribute
        /// entries and the only map used for incident.attribute entries and their values.
        /// </summary>
        private Dictionary<int, string> _CustomAttributesByColumn;
        /// <summary>
        /// Policy group id to name, with the extra key -10 added by ReadPolicyGroups.
        /// </summary>
        private Dictionary<int, string> _PolicyGroups;
        private Dictionary<int, string> _ProtocolMap;
        private Dictionary<int, string> _ScanTragetMap;        
        private Dictionary<int, string> _IncidentStatusGroupMap;
        private Dictionary<int, string> _IncidentStatusMap;
        private Dictionary<int, string> _DetectionServerMap;     
        /// <summary>
        /// Severity ids 1 to 4 as found in incident.severity.id values; through GetMultipleValues,
        /// "1,3" becomes "High, Low".
        /// </summary>
        private Dictionary<int, string> _SeverityMap = new Dictionary<int, string> { { 1, "High" },	
                                                                                     { 2, "Medium" },
                                                                                     { 3, "Low" },
                                                                                     { 4, "Info" }
                                                                                   };

        /// <summary>
        /// Maps the condition code (the second pipe-separated field of an entry) to its label;
        /// several codes share one label, and a code not listed here replaces the condition with
        /// null because TryGetValue writes the default on a miss.
        /// </summary>
        private Dictionary<string, string> _Conditions = new Dictionary<string, string> { { "contains-ignore-case", "Contains Ignore Case"},
                                                                                           { "contains", "contains"},
                                                                                           { "contains-any-of-ignore-case", "Contains Any Of"},
                                                                                           { "not-contains-ignore-case", "Does not contain ignore case"},
                                                                                           { "equals", "Matches Exactly"},
                                                                                           { "not-equals", "Does not match exactly"},
                                                                                           { "equals-ignore-case", "Matches Exactly Ignore Case"},
                                                                                           { "start-with-ignore-case", "Starts with Ignore Case"},
                                                                                           { "ends-with-ignore-case", "Ends with Ignore Case"},
                                                                                           { "in-ignore-case", "Is Any Of"},
                                                                                           { "equals-multiple-incident-status", "Is Any Of"},
                                                                                           { "in", "is any of" },
                                                                                           { "not-in-ignore-case", "Is none of"},
                                                                                           { "not-in", "Is none of" },
                                                                                           { "not-equals-multiple-incident-status", "Is none of"},
                                                                                           { "is-null", "is unassigned"},
                                                                                           { "greaterNoUnits", "Is Greater Than"},
                                                                                           { "lessNoUnits", "Is Less Than"},
                                                                                           { "betweenNoUnits", "Is Between"},
                                                                                           { "multiple-targets", "Multiple Targets" },
                                                                                           { "all-targets", "All Targtets" },
                                                                                           { "equals-incident-status", "Equals" }
                                                                                         };
        
        /// <summary>
        /// Labels for endpoint.prevention.action values, decoded one id at a time by
        /// GetMultipleValues.
        /// </summary>
        private Dictionary<int, string> _EPPAction = new Dictionary<int, string> { { 0, "none" },
                                                                                   { 9, "Action Blocked" },
                                                                                   { 10, "User Notified" },
                                                                                   { 11, "FlexResponse Executed" },
                                                                                   { 12, "FlexResponse Error" },
                                                                                   { 13, "FlexResponse Requested" },
                                                                                   { 14, "User Notified, User: Allowed" },
                                                                                   { 15, "User Notified, User: Cancelled" },
                                                                                   { 16, "User Notified, Timout: Allowed" },
                                                                                   { 17, "User Notified, Timout: Cancelled" },
                                                                                   { 18, "Endpoint Quarantine Failed" },
                                                                                   { 19, "Endpoint File Quarantined" },
                                                                                   { 20, "Unknown" }
                                                                                 };

        /// <summary>
        /// Labels for message.blocked.status values.
        /// </summary>
        private Dictionary<int, string> _NWPreventActionMap = new Dictionary<int, string> { { 1, "Blocked" },
                                                                                            { 8, "Content Removed" },
                                                                                            { 12, "FlexResponse Error" },
                                                                                            { 11, "FlexResponse Executed" },
                                                                                            { 13, "FlexResponse Requested" },
                                                                                            { 2, "Modified" },
                                                                                            { 0, "Passed" }
                                                                                          };
        /// <summary>
        /// Labels for file.remediated.status values.
        /// </summary>
        private Dictionary<int, string> _ProtectStatusMap = new Dictionary<int, string> { { 0, "No remediation" },
                                                                                          { 19, "Endpoint File Quarantined" },
                                                                                          { 18, "Endpoint Quarantine Failed" },
                                                                                          { 12, "FlexResponse Error" },
                                                                                          { 11, "FlexResponse Executed" },
                                                                                          { 13, "FlexResponse Requested" }
                                                                                        };

        /// <summary>
        /// Builds both custom attribute maps from two queries on the same table. Dictionary.Add
        /// throws on a repeated key, for example two definitions sharing a columnindex, and
        /// int.Parse throws on an empty or non-numeric id; either exception ends the whole
        /// privilege pass through its catch.
        /// </summary>
        private void ReadCustomAttributes(DbOracle oracle)
        {
            _CustomAttributes = new Dictionary<int, string>();
            DataTable dt = oracle.ExecuteRows("select customattributedefinitionid, name from customattributedefinition");
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    _CustomAttributes.Add(int.Parse(row.ItemArray[0].ToString()), row.ItemArray[1].ToString());                    
                }
            }

            _CustomAttributesByColumn = new Dictionary<int, string>();
            DataTable dtColumns = oracle.ExecuteRows("select name, columnindex from customattributedefinition");
            if (dtColumns != null)
            {
                foreach (DataRow row in dtColumns.Rows)
                {
                    _CustomAttributesByColumn.Add(int.Parse(row.ItemArray[1].ToString()), row.ItemArray[0].ToString());
                }
            }
        }

        /// <summary>
        /// Loads only groups not marked deleted, keyed by policygroupid.
        /// </summary>
        private void ReadPolicyGroups(DbOracle oracle)
        {
            _PolicyGroups = new Dictionary<int, string>();
            DataTable dt = oracle.ExecuteRows("select policygroupid, name from policygroup where isdeleted=0");
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    _PolicyGroups.Add(int.Parse(row.ItemArray[0].ToString()), row.ItemArray[1].ToString());
                }
            }

            // Added after the query so that a bare "-10" entity, matched by the number pattern in
            // MapRolesAndIncidentPrivs, reads "All Policy Groups"; a database row with id -10
            // would make this Add throw.
            _PolicyGroups.Add(-10, "All Policy Groups");
        }
       
        /// <summary>
        /// Keyed by the protocol type column, not by an id, with both columns trimmed; used to
        /// decode incident.messagetype.id values.
        /// </summary>
        private void ReadProtocol(DbOracle oracle)
        {
            _ProtocolMap = new Dictionary<int, string>();
            DataTable dt = oracle.ExecuteRows("select name, type from protocol where isdeleted=0");
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    _ProtocolMap.Add(int.Parse(row.ItemArray[1].ToString().Trim()), row.ItemArray[0].ToString().Trim());
                }
            }
        }

        /// <summary>
        /// Scan assignment id to name, non-deleted rows only, used for incident.scanassignment.id
        /// values.
        /// </summary>
        private void ReadScanTargets(DbOracle oracle)
        {
            _ScanTragetMap = new Dictionary<int, string>();
            DataTable dt = oracle.ExecuteRows("select SCANASSIGNMENTID, NAME from SCANASSIGNMENT where isdeleted=0");
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    _ScanTragetMap.Add(int.Parse(row.ItemArray[0].ToString().Trim()), row.ItemArray[1].ToString().Trim());
                }
            }
        }

        /// <summary>
        /// Monitor id to monitor name, non-deleted rows only, used for incident.monitor.id values.
        /// </summary>
        private void ReadDetectionServerMap(DbOracle oracle)
        {
            _DetectionServerMap = new Dictionary<int, string>();
            DataTable dt = oracle.ExecuteRows("select informationmonitorid, monitorname from informationmonitor where isdeleted=0");
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    _DetectionServerMap.Add(int.Parse(row.ItemArray[0].ToString().Trim()), row.ItemArray[1].ToString().Trim());
                }
            }
        }

        /// <summary>
        /// Fills two maps for incident.status.id values: the group map reads every row of
        /// incidentstatusgroup, while the status map reads only non-deleted statuses.
        /// </summary>
        private void ReadIncidentStatusIDs(DbOracle oracle)
        {
            _IncidentStatusGroupMap = new Dictionary<int, string>();
            DataTable dt = oracle.ExecuteRows("select incidentstatusgroupid, name from incidentstatusgroup");
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    _IncidentStatusGroupMap.Add(int.Parse(row.ItemArray[0].ToString().Trim()), row.ItemArray[1].ToString().Trim());
                }
            }

            _IncidentStatusMap = new Dictionary<int, string>();
            DataTable dtStatus = oracle.ExecuteRows("select incidentstatusid, name from incidentstatus where isdeleted=0");
            if (dtStatus != null)
            {
                foreach (DataRow row in dtStatus.Rows)
                {
                    _IncidentStatusMap.Add(int.Parse(row.ItemArray[0].ToString().Trim()), row.ItemArray[1].ToString().Trim());
                }
            }
        }
       
        /// <summary>
        /// Privilege id to label.
        /// </summary>
        private Dictionary<int, string> _PrivMap = new Dictionary<int, string> { { 3, "Author Policies" },
                                                                                 { 4, "Server Administration" },
                                                                                 { 5, "User Administration (Superuser)" },
                                                                                 { 6, "View Incidents" },
                                                                                 { 8, "Remediate Incidents" },
                                                                                 { 9, "Discover Scan Control" },
                                                                                 { 14, "Delete Incidents" },
                                                                                 { 15, "Author Responserules" },
                                                                                 { 16, "Lookup Attributes" },
                                                                                 { 17, "Export Web Archive" },
                                                                                 { 18, "View Network Incidents" },
                                                                                 { 19, "view Discover Incidents" },
                                                                                 { 20, "view endpoint incidents" },
                                                                                 { 21, "view classification events" },
                                                                                 { 22, "XML-Export" },
                                                                                 { 23, "Reporting API" },
                                                                                 { 24, "Credential Management" },
                                                                                 { 25, "CSV Attachment in Email Reports" },
                                                                                 { 26, "Folder Risk Reporting" },
                                                                                 { 27, "Alvovio Protection Center Registration" }
                                                                               };
      
        /// <summary>
        /// Final label for an attribute code, applied only to entries not marked custom and only on
        /// an exact key match after any branch has run; "incident.severity.id" becomes "Severity"
        /// and "incident.sender.ip" becomes "Source IP".
        /// </summary>
        private Dictionary<string, string> _IncidentAccessMap = new Dictionary<string, string> { { "endpoint.prevention.action", "Agent Response" },
                                                                                                 { "incident.domain.id", "Policy Group" },
                                                                                                 { "incident.message.file.contentroot", "Content Root" },
                                                                                                 { "incident.message.file.owner", "Display Discover Attribute: File Owner" },
                                                                                                 { "incident.message.file.path", "Display Discover Attribute: Location" },
                                                                                                 { "incident.id", "Incident ID" },
                                                                                                 { "incident.matchcount", "Incident Match Count" },
                                                                                                 { "incident.message.subject", "Subject" },
                                                                                                 { "incident.sender", "Sender" },
                                                                                                 { "incident.severity.id", "Severity" }, 
                                                                                                 { "incident.message.targetserver", "Scanned Machine" }, 
                                                                                                 { "incident.endpoint.originator.machinename", "Display Endpoint Attribute: Machine Name" }, 
                                                                                                 { "incident.endpoint.originator.username", "Display Endpoint Attribute: Username" }, 
                                                                                                 { "incident.scanassignment.id", "Target ID" }, 
                                                                                                 { "incident.status.id", "Status" }, 
                                                                                                 { "incident.sender.ip", "Source IP" }, 
                                                                                                 { "incident.discover.targettype.id", "Target Type" }, 
                                                                                                 { "incident.messagetype.id", "Protocol" }, 
                                                                                                 { "message.blocked.status", "Network Prevent Action" }, 
                                                                                                 { "file.remediated.status", "Protect Status" }, 
                                                                                                 { "incident.endpoint.devicetype.id", "Protocol or Endpoint Monitoring" }, 
                                                                                                 { "incident.monitor.id", "Server" }, 
                                                                                                 { "incident.message.content.original", "Display Shared Attribute: Original Message" }, 
                                                                                                 { "incident.message.content.markup", "Display Shared Attribute: Matches" }, 
                                                                                                 { "incident.message.content.body", "Display Shared Attribute: Body" }, 
                                                                                                 { "incident.message.content.subject", "Display Shared Attribute: Subject" }, 
                                                                                                 { "incident.message.recipients", "Display Shared Attribute: Recipients" }, 
                                                                                                 { "incident.message.content.attachments", "Display Shared Attribute: Attachments" }, 
                                                                                                 { "incident.message.sender", "Display Shared Attribute: Sender" }, 
                                                                                                 { "incident.history", "Display Shared Attribute: History" }, 
                                                                                                 { "incident.customattribute.*", "Custom Attribute: All" },
                                                                                               };

        /// <summary>
        /// Labels for discover target type ids used by incident.discover.targettype entries.
        /// </summary>
        private Dictionary<int, string> _TargetTypeMap = new Dictionary<int, string> { { 21, "Documentum Scanner" },
                                                                                       { 12, "Drop Folder" },
                                                                                       { 15, "Endpoint File System" },
                                                                                       { 38, "Exchange" },
                                                                                       { 17, "Exchange Scanner" },
                                                                                       { 9, "File System" },
                                                                                       { 19, "File System Scanner" },
                                                                                       { 22, "Generic Scanner" },
                                                                                       { 20, "Livelink Scanner" },
                                                                                       { 11, "Lotus Notes" },
                                                                                       { 36, "Sharepoint" },
                                                                                       { 16, "Sharepoint Scanner" },
                                                                                       { 25, "SQL Database" },
                                                                                       { 18, "Webserver Scanner" },
                                                                                       { 23, "Web Services" }
                                                                                     };

        /// <summary>
        /// Labels for endpoint device type ids used by incident.endpoint.devicetype entries.
        /// </summary>
        private Dictionary<int, string> _DeviceTypeMap = new Dictionary<int, string> { { 39, "Application File Access" },
                                                                                       { 24, "CD/DVD" },
                                                                                       { 35, "Clipboard" },
                                                                                       { 33, "Copy To Network Share" },
                                                                                       { 26, "Email/SMTP" },
                                                                                       { 29, "FTP" },
                                                                                       { 27, "HTTP" },
                                                                                       { 28, "HTTP/SSL" },
                                                                                       { 31, "IM:AIM" },
                                                                                       { 30, "IM:MSN" },
                                                                                       { 32, "IM:Yahoo" },
                                                                                       { 34, "Printer/Fax" },
                                                                                       { 13, "Removable Storage Device" },
                                                                                       { 14, "Local Drive" }
                                                                                     };

        /// <summary>
        /// Returns Complete after both tables and views are written, Fail when no Oracle handle can
        /// be obtained, and Error when an exception escapes.
        /// </summary>
        public override Tables.SdCmdTbl.Status Run()
        {
            Tables.SdCmdTbl.Status status = 0;
            // Begun before the try so that the finally ends it on every path, including the Fail
            // return and any exception.
            Sql.TransactionBegin(Db);

            try
            {
                DbOracle dbOracle;

                if (Utils.TryGetDbOracle(Db, out dbOracle).Status == Alvovio.Help.Database.Result.StatusType.Success)
                {
                    // Order matters: the roles map built here is read by the privilege pass, and
                    // the views need both tables to exist.
                    MapRolesAndUsers(dbOracle);
                    MapRolesAndIncidentPrivs(dbOracle);
                    WriteViews();
                    // Still Complete when MapRolesAndIncidentPrivs hit an error, since that method
                    // catches and only logs its own exceptions.
                    status = Tables.SdCmdTbl.Status.Complete; //ok
                    return status;
                }
                else
                {
                    status = Tables.SdCmdTbl.Status.Fail; //can't get oracle
                    return status;
                }
            }
            catch (Exception e)
            {
                // Reached for exceptions from MapRolesAndUsers or WriteViews; the privilege pass
                // never lets one through.
                e.ReportTo(ReportException.To.All, Db);
                status = Tables.SdCmdTbl.Status.Error; //we fail
                return status;
            }

            finally
            {
                Sql.TransactionEnd(Db);
            }
        }

        /// <summary>
        /// Builds the role and user maps from Oracle and writes one DLPUserRoles row per
        /// userrolemapping row, with both ids turned into names.
        /// </summary>
        private void MapRolesAndUsers(DbOracle oracle)
        {
            _Roles = new Dictionary<int, string>();
            DataTable oData = oracle.ExecuteRows("Select roleid,name from role");
            if (oData != null)
            {
                // Records the role count as a product variable, for example "Count = 5".
                new SdProdVar(ShortName, "temp", SdProdVarTbl.ValueType.Text, "Count = " + oData.Rows.Count).Write(Db);
                foreach (DataRow row in oData.Rows)
                {
                    _Roles.Add(int.Parse(row.ItemArray[0].ToString()), row.ItemArray[1].ToString());
                }
            }

            _Users = new Dictionary<int, string>();
            // Only users not marked deleted are loaded, so a mapping that points at a deleted user
            // finds no name.
            DataTable oUsers = oracle.ExecuteRows("Select userid,name from protectuser where isDeleted = '0'");
            if (oUsers != null)
            {
                foreach (DataRow row in oUsers.Rows)
                {
                    _Users.Add(int.Parse(row.ItemArray[0].ToString()), row.ItemArray[1].ToString());                        
                }
            }

            string sCreateUserRole = "CREATE TABLE DLPUserRoles (Rolename VARCHAR(50), Username VARCHAR(50))";
            Sql.ExecuteNonScalar(Db, sCreateUserRole);

            DataTable dTable = oracle.ExecuteRows("Select roleid, userid from userrolemapping");
            if (dTable != null)
            {
                foreach (DataRow row in dTable.Rows)
                {

                    string roleName;
                    string userName;

                    // An id missing from either map leaves the name null; string.Format renders a
                    // null argument as empty, so such a row is stored with '' in that column.
                    _Roles.TryGetValue(int.Parse(row.ItemArray[0].ToString()), out roleName);
                    _Users.TryGetValue(int.Parse(row.ItemArray[1].ToString()), out userName);

                    string sUserRole = string.Format("INSERT INTO DLPUserRoles (Rolename, Username) values ('{0}', '{1}')", EscapeSql(roleName), EscapeSql(userName));
                    Sql.ExecuteNonScalar(Db, sUserRole);
                }
            }
        }

        /// <summary>
        /// Creates DLPIncAccessPrivs and writes one decoded row per roleentity row; any exception
        /// stops the remaining rows, leaves the rows already inserted in place and is only logged.
        /// </summary>
        private void MapRolesAndIncidentPrivs(DbOracle oracle)
        {
            try
            {
                string sCreateUserPrivs = "CREATE TABLE DLPIncAccessPrivs (Role VARCHAR(50), Type VARCHAR(50), Object VARCHAR(50), Privilege VARCHAR(50), Value VARCHAR(250))";
                Sql.ExecuteNonScalar(Db, sCreateUserPrivs);

                // All lookup maps are loaded before the loop because each branch below reads one
                // of them.
                ReadCustomAttributes(oracle);
                ReadDetectionServerMap(oracle);
                ReadIncidentStatusIDs(oracle);
                ReadPolicyGroups(oracle);
                ReadProtocol(oracle);
                ReadScanTargets(oracle);

                char[] splitter = new char[] { '.' };

                // Each row gives the coded value, the role id and the entity name, in that column
                // order.
                DataTable dTable = oracle.ExecuteRows("select value, roleid, name from roleentity");
                if (dTable != null)
                {
                    RoleEntity re;

                    foreach (DataRow row in dTable.Rows)
                    {
                        re = new RoleEntity();
                        bool custom = false;

                        int priv = int.Parse(row.ItemArray[1].ToString());

                        // The role is found through the roleid column; an unknown id leaves Role
                        // null.
                        _Roles.TryGetValue(int.Parse(row.ItemArray[1].ToString()), out re.Role);
                        _Types.TryGetValue(row.ItemArray[2].ToString(), out re.Type);

                        string values = row.ItemArray[0].ToString();
                        // The value is split as attribute|condition|value:
                        // "incident.severity.id|in|1,3" gives attribute incident.severity.id,
                        // condition in, value "1,3"; the severity branch turns the value into
                        // "High, Low", leaves "in" untranslated, and the final map renames the
                        // attribute to "Severity".
                        string[] names = values.Split(new char[] { '|' });

                        // Split always yields at least one element, so the attribute is always set
                        // (empty for an empty value), while entries with fewer fields leave
                        // Condition or Value null.
                        if (names.Length >= 1) re.IncidentAttribute = names[0];
                        if (names.Length >= 2) re.Condition = names[1];
                        if (names.Length >= 3) re.Value = names[2];

                        // Branches are tested in order and the first matching prefix wins, so
                        // "incident.sender" also takes "incident.sender.ip" entries.
                        if (re.IncidentAttribute.StartsWith("incident.customattribute"))
                        {                              
                            // "incident.customattribute.4" splits into three parts; the third, 4,
                            // is looked up as a definition id first and then as a column index,
                            // and if both miss the attribute becomes null. Setting custom keeps
                            // the decoded name away from _IncidentAccessMap.
                            string[] results = re.IncidentAttribute.Split(splitter);

                            if (results.Length >= 3)
                            {
                                int val = int.Parse(results[2]);

                                if (_CustomAttributes.TryGetValue(val, out re.IncidentAttribute))
                                {
                                }
                                else
                                {
                                    _CustomAttributesByColumn.TryGetValue(val, out re.IncidentAttribute);
                                }

                                custom = true;
                            }      
                        }
                        else if (re.IncidentAttribute.StartsWith("incident.attribute"))
                        {
                            // For incident.attribute.N, N is read as a column index, and the
                            // comma-separated value list is translated through the same column
                            // map.
                            string[] results = re.IncidentAttribute.Split(splitter);

                            if (results.Length >= 3)
                            {
                                int val = int.Parse(results[2]);
                                
                                _CustomAttributesByColumn.TryGetValue(val, out re.IncidentAttribute);
                                re.Value = GetMultipleValues(re.Value, _CustomAttributesByColumn);
                                custom = true;
                            }
                        }
                        else if (re.IncidentAttribute.StartsWith("incident.domain.id"))
                        {
                            // Policy group ids in the value become group names, for example "-10"
                            // becomes "All Policy Groups".
                            re.Value = GetMultipleValues(re.Value, _PolicyGroups);                                
                        }
                        else if (re.IncidentAttribute.StartsWith("incident.severity.id"))
                        {
                            re.Value = GetMultipleValues(re.Value, _SeverityMap);                               
                        }
                        else if (re.IncidentAttribute.StartsWith("incident.messagetype.id"))
                        {
                            re.Value = GetMultipleValues(re.Value, _ProtocolMap);                               
                        }
                        else if (re.IncidentAttribute.StartsWith("incident.message.") ||
                                 re.IncidentAttribute.StartsWith("incident.message.") ||
                                 re.IncidentAttribute.StartsWith("incident.endpoint.originator.username") ||
                                 re.IncidentAttribute.StartsWith("incident.endpoint.originator.machinename") ||
                                 re.IncidentAttribute.StartsWith("incident.sender") ||
                                 re.IncidentAttribute.StartsWith("incident.sender.ip") ||
                                 re.IncidentAttribute.StartsWith("incident.matchcount"))
                        {
                            // For these text-like attributes only the condition is translated and
                            // the value stays as entered; the null check covers entries that have
                            // just one field.
                            if (re.Condition != null)
                                _Conditions.TryGetValue(re.Condition, out re.Condition);                            
                        }
                        else if (re.IncidentAttribute.StartsWith("endpoint.prevention.action"))
                        {
                            re.Value = GetMultipleValues(re.Value, _EPPAction);                               
                        }
                        else if (re.IncidentAttribute.StartsWith("message.blocked.status"))
                        {
                            // Here the condition is looked up without a null check, so these
                            // entries are expected to carry a condition field; a null key would
                            // throw and end the pass.
                            _Conditions.TryGetValue(re.Condition, out re.Condition);   
                            re.Value = GetMultipleValues(re.Value, _NWPreventActionMap);                               
                        }
                        else if (re.IncidentAttribute.StartsWith("file.remediated.status"))
                        {
                            _Conditions.TryGetValue(re.Condition, out re.Condition);
                            re.Value = GetMultipleValues(re.Value, _ProtectStatusMap);                               
                        }
                        else if (re.IncidentAttribute.StartsWith("incident.scanassignment.id"))
                        {
                            _Conditions.TryGetValue(re.Condition, out re.Condition);
                            re.Value = GetMultipleValues(re.Value, _ScanTragetMap);                              
                        }
                        else if (re.IncidentAttribute.StartsWith("incident.status.id"))
                        {
                            _Conditions.TryGetValue(re.Condition, out re.Condition);

                            // Tokens carry a "group" or "status" prefix. Remove(0, 6) drops
                            // "group" plus one separator character and Remove(0, 7) drops "status"
                            // plus one, so a token of "group", one separator and "2" yields group
                            // id 2.
                            string[] statuses = re.Value.Split(new char[] { ',' });
                            int count = 1;
                            re.Value = "";

                            foreach (string status in statuses)
                            {
                                string statusName = "";

                                if (status.StartsWith("group"))
                                {
                                    int vals = int.Parse(status.Remove(0, 6));
                                    _IncidentStatusGroupMap.TryGetValue(vals, out statusName);
                                }
                                else if (status.StartsWith("status"))
                                {
                                    int vals = int.Parse(status.Remove(0, 7));
                                    _IncidentStatusMap.TryGetValue(vals, out statusName);
                                }

                                // A token with neither prefix adds an empty name, and a missing id
                                // adds null, which appends nothing, yet each still gets its
                                // separator.
                                re.Value = re.Value + statusName;

                                // Separators go only between items: with count starting at 1,
                                // three tokens get two ", ".
                                if (count < statuses.Length)
                                {
                                    re.Value = re.Value + ", ";
                                }

                                count++;
                            }
                        }
                        else if (re.IncidentAttribute.StartsWith("incident.endpoint.devicetype"))
                        {
                            _Conditions.TryGetValue(re.Condition, out re.Condition);
                            re.Value = GetMultipleValues(re.Value, _DeviceTypeMap);
                        }
                        else if (re.IncidentAttribute.StartsWith("incident.discover.targettype"))
                        {
                            _Conditions.TryGetValue(re.Condition, out re.Condition);
                            re.Value = GetMultipleValues(re.Value, _TargetTypeMap);
                        }
                        else if (re.IncidentAttribute.StartsWith("incident.monitor.id"))
                        {
                            _Conditions.TryGetValue(re.Condition, out re.Condition);
                            re.Value = GetMultipleValues(re.Value, _DetectionServerMap);
                        }
                        else
                        {
                            // Fallback for a bare number of one to three digits with an optional
                            // minus, such as "25" or "-10", read as a policy group id with
                            // condition "is"; "1234" does not match, and unmatched entries keep
                            // their raw attribute for the exact-key lookup below.
                            Match m = Regex.Match(re.IncidentAttribute.Trim(), @"^(-?[0-9]{1,3})$");

                            if (m.Success)
                            {
                                re.Condition = "is";
                                re.Value = GetMultipleValues(re.IncidentAttribute, _PolicyGroups);
                                re.IncidentAttribute = "Policy Group";
                                custom = true;
                            }
                        }

                        string incidentAttribute;

                        // Only non-custom entries are renamed, and only on an exact key match, so
                        // the null or decoded names produced by the custom branches are never used
                        // as lookup keys here.
                        if (!custom && _IncidentAccessMap.TryGetValue(re.IncidentAttribute, out incidentAttribute))
                        {
                            re.IncidentAttribute = incidentAttribute;
                        }

                        // Trimming removes padding from lookup results and split pieces before
                        // storage; null fields are skipped.
                        if (re.Role != null) re.Role = re.Role.Trim();
                        if (re.Type != null) re.Type = re.Type.Trim();
                        if(re.IncidentAttribute != null) re.IncidentAttribute = re.IncidentAttribute.Trim();
                        if (re.Condition != null) re.Condition = re.Condition.Trim();
                        if (re.Value != null) re.Value = re.Value.Trim();

                        
                        // Every field is quote-escaped; nulls render as empty text, so each row
                        // always has five values.
                        string sUserPrivs = string.Format("INSERT INTO DLPIncAccessPrivs (Role, Type, Object, Privilege, Value) values ('{0}', '{1}', '{2}', '{3}', '{4}')",
                                                           EscapeSql(re.Role), EscapeSql(re.Type), EscapeSql(re.IncidentAttribute), EscapeSql(re.Condition), EscapeSql(re.Value));

                        Sql.ExecuteNonScalar(Db, sUserPrivs);
                    }
                }
            }
            catch (Exception e)
            {
                // Logged only; Run still reports Complete afterwards.
                DebugLog.Current.Write(DebugLog.EntryType.Error, e.Message);
            }
        }

        /// <summary>
        /// Publishes one grid view per local table, so it must run after both CREATE TABLE
        /// statements.
        /// </summary>
        private void WriteViews()
        {
            Sql sqlUR = new Sql(Db, "DLPUserRoles");
            sqlUR.AddFields("DLPUserRoles.Rolename", "DLPUserRoles.Username");
            new ScGridView(sqlUR, new ObjectName(this), @"DataByApplication_LT\Alvovio_LT\EnforceView_LT\UserRoles_LT").Write(Db);

            Sql sqlPriv = new Sql(Db, "DLPIncAccessPrivs");
            sqlPriv.AddFields("DLPIncAccessPrivs.Role", "DLPIncAccessPrivs.Type", "DLPIncAccessPrivs.Object", "DLPIncAccessPrivs.Privilege", "DLPIncAccessPrivs.Value");
            new ScGridView(sqlPriv, new ObjectName(this), @"DataByApplication_LT\Alvovio_LT\EnforceView_LT\IncAcessPrivs_LT").Write(Db);
        }

        /// <summary>
        /// Turns a comma-separated id list into a comma-separated label list using the given map;
        /// input must not be null because Split is called on it directly.
        /// </summary>
        private string GetMultipleValues(string input, Dictionary<int, string> SearchDict)
        {
            string[] values = input.Split(new char[] { ',' });
            string value = "";
            int count = 1;

            foreach (string vals in values)
            {
                string val;

                try
                {
                    // int.Parse accepts surrounding spaces, so "1, 3" still decodes. A token that
                    // is not a number is kept as written, and a missing id leaves val null, which
                    // adds nothing, so "1,x,7" with _SeverityMap gives "High, x, ".
                    SearchDict.TryGetValue(int.Parse(vals), out val);
                }
                catch (Exception te)
                {
                    val = vals;
                }

                value = value + val;

                if (count < values.Length)
                {
                    value = value + ", ";
                }

                count++;
            }

            return value;
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted SQL literal, for example
        /// it's becomes it''s; null passes through unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
