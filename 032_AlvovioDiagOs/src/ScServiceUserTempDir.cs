using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Tables;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Collects the temp folder of the account a service runs as. Resolves service to account,
    /// account to SID, then SID to profile path and TEMP value.
    /// </summary>
    public class ScServiceUserTempDir : ScDir
    {
        public string ServiceName { get; set; }
        private Collector ScriptCmd;

        public override void CollectItem(IFileInfoCollector collector, Collector scriptCmd, Dictionary<long, PathMap> outRelativePathMap = null)
        {
            // Kept in a field because the helper methods below need the database and the log.
            ScriptCmd = scriptCmd;

            string userAccount = GetUserAccountFromService();
            if (!String.IsNullOrEmpty(userAccount))
            {
                string SID = GetSIDFromUserAccount(userAccount);

                if (!String.IsNullOrEmpty(SID))
                {
                    // Sets Path as a side effect. If a registry value is missing, Path keeps its
                    // earlier value.
                    GetPathFromSID(SID);

                    // Specific parameters required for this operation
                    CollectFiles = true;
                    // Set after the path lookup, and always forced, whatever the script specified.
                    Collect = CollectType.CollectFilesAndDirs;

                    // Inform ScDir to do its job
                    base.CollectItem(collector, scriptCmd, outRelativePathMap);
                }
            }
        }

        //--------------------------------------------------------------------------------
        /// <summary>Using the ScriptCmd object, convert the service name to a user account</summary>
        //--------------------------------------------------------------------------------
        private string GetUserAccountFromService()
        {
            Sql sql = new Sql(ScriptCmd.Db, "ServiceTbl");
            sql.AddField("LogonAs_LTH");
            SqlWhere where = new SqlWhere();
            where.And(ServiceTbl.ServiceName_LTH, SqlWhere.Operator.Equal, ServiceName);
            sql.Where = where;
            string userAccount = string.Empty;
            try
            {
                // If the query throws, the status is set to Error and the empty account stops the
                // collection.
                userAccount = sql.ExecuteScalar<string>();
            }
            catch
            {
                ScriptCmd.Log(new CmdLogEntry(new ObjectName(this),
                    SdCmdLogTbl.EntryType.Other,
                    "Unable to find the user account name from the service name: " + ServiceName));
                _CmdStatus = SdCmdTbl.Status.Error;
            }
            return userAccount;
        }

        //--------------------------------------------------------------------------------
        /// <summary>Convert a user account to a SID value</summary>
        /// <param name="userAccount"></param>
        //--------------------------------------------------------------------------------
        private string GetSIDFromUserAccount(string userAccount)
        {
            string userDomain = string.Empty;
            string userName = string.Empty;
            // A "DOMAIN\name" account is split, and the domain is then added to the filter. A bare
            // name matches any domain.
            if (userAccount != string.Empty)
            {
                if (userAccount.Contains("\\"))
                {
                    userDomain = userAccount.BisectAt('\\', out userName);
                }
                else
                {
                    userName = userAccount;
                }
            }
            Sql sql = new Sql(ScriptCmd.Db, "UserSids");
            sql.AddField("SID_LTH");

            SqlWhere where = new SqlWhere();
            if (userDomain != string.Empty)
            {
                where.And(UserSids.Domain_LTH, SqlWhere.Operator.Equal, userDomain);
            }
            where.And(UserSids.Name_LTH, SqlWhere.Operator.Equal, userName);
            sql.Where = where;
            string SID = string.Empty;
            try
            {
                SID = sql.ExecuteScalar<string>();
            }
            catch
            {
                ScriptCmd.Log(new CmdLogEntry(new ObjectName(this),
                    SdCmdLogTbl.EntryType.Other,
                    "Unable to find the user SID from the user (domain/)name: " + userAccount));
                _CmdStatus = SdCmdTbl.Status.Error;
            }
            return SID;
        }

        //--------------------------------------------------------------------------------
        /// <summary>Find the temp dir path from the SID</summary>
        /// <param name="theSID"></param>
        //--------------------------------------------------------------------------------
        private void GetPathFromSID(string theSID)
        {
            string valueName = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + theSID;
            RegistryCollector collector = new RegistryCollector(ScriptCmd.Db);
            long recordID = 0;
            try
            {
                // The profile path comes from the machine-wide ProfileList key, indexed by SID.
                recordID = collector.CollectValue(valueName, "ProfileImagePath", SystemView.Native);
            }
            catch
            {
                ScriptCmd.Log(new CmdLogEntry(new ObjectName(this),
                    SdCmdLogTbl.EntryType.Other,
                    "Unable to find the ProfileImagePath for the user SID: " + theSID));
                _CmdStatus = SdCmdTbl.Status.Error;
            }
            // A record ID of 0 means nothing was collected, so Path is left unchanged.
            if (recordID != 0)
            {
                Path = StRegValue.Lookup(ScriptCmd.Db, recordID).Value;

                // Now do the "TEMP" value
                valueName = @"HKEY_USERS\" + theSID + @"\Environment";
                collector = new RegistryCollector(ScriptCmd.Db);
                recordID = 0;
                try
                {
                    // Under HKEY_USERS, this only finds a TEMP value if that user's hive is
                    // loaded.
                    recordID = collector.CollectValue(valueName, "TEMP", SystemView.Native);
                }
                catch
                {
                    ScriptCmd.Log(new CmdLogEntry(new ObjectName(this),
                        SdCmdLogTbl.EntryType.Other,
                        "Unable to find the TEMP directory path for the user SID: " + theSID));
                    _CmdStatus = SdCmdTbl.Status.Error;
                }
                if (recordID != 0)
                {
                    string TempDirValue = StRegValue.Lookup(ScriptCmd.Db, recordID).Value;
                    Path += TempDirValue.Replace("%USERPROFILE%", "");
                }
            }
        }

    }
}
