/*
 * Gathers DCOM application settings from WMI, stores one DCOM row per application, and then
 * enriches those rows with permission data read from each application's AppID registry key. Run
 * calls four steps in a fixed order inside one database transaction. CollectDCOMProperties writes
 * the rows and fills AppIds. CreateView defines a sorted grid over those rows.
 * CollectApplicationPermission and UpdateDCOMProperties both walk AppIds. The last step updates
 * rows matched by AppID, so it only has an effect after the rows exist.
 */
namespace Alvovio.Diag.Os
{
    using Alvovio.Diag.Tables;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Management;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Windows.Forms;

    using Alvovio.Diag.Framework;
    using Microsoft.Win32;
    using Alvovio.Help;
    using Alvovio.Diag.Framework.Win;
    using RegValue = Alvovio.Diag.Framework.Win.RegValue;

    /// <summary>
    /// 收集Dcom的相關資訊
    /// </summary>
    public class ScDCOM : Collector
    {
        /// <summary>
        /// Filled by CollectDCOMProperties and read by both permission steps. It is never cleared,
        /// so a second Run on the same instance walks the earlier IDs too.
        /// </summary>
        private ArrayList AppIds = new ArrayList();

        /// <summary>
        /// 获取Dcom应用的相关信息
        /// <code>
        /// 流程: 先收集Dcom应用的相关信息到DB里面，然后再create view，然后收集DCOM的appid，根据appid收集更详细的信息
        /// , 最后再根据应用的权限信息解析出来并存到DB
        /// </code>
        /// </summary>
        /// <returns>状态</returns>
        public override SdCmdTbl.Status Run()
        {
            // 需要啟用交易模式，因為有做 Update(補資料)
            // 補資料目前無法透過一次 SQL 指令Update
            Sql.TransactionBegin(this.Db);
            // The order matters: both permission steps read AppIds, and UpdateDCOMProperties
            // updates rows by AppID, so both need CollectDCOMProperties to have run first.
            try
            {
                this.CollectDCOMProperties();
                this.CreateView();
                this.CollectApplicationPermission();
                this.UpdateDCOMProperties();
            }
            finally
            {
                // The transaction ends even when a step throws. The exception then leaves Run, so
                // Success is returned only after all four steps complete.
                Sql.TransactionEnd(this.Db);
            }
            return SdCmdTbl.Status.Success;
        }

        /// <summary>
        /// 根据存到DB里面DCOM应用的相关信息create viw
        /// </summary>
        private void CreateView()
        {
            // The view shows six columns of the DCOM table, sorted by Caption ascending. It is
            // written under the localized path key given below.
            Sql sql = new Sql(this.Db, DCOMTbl.ToString());
            sql.AddFields(DCOMTbl.Caption_LTH, DCOMTbl.AuthenticationLevel_LTHD, DCOMTbl.RunAsUser_LTH, DCOMTbl.LocalService_LTH, DCOMTbl.RemoteServerName_LTH, DCOMTbl.AppID_LTH);
            sql.AddOrderBy(DCOMTbl.Caption_LTH, Sql.OrderBy.Asc);

            new ScGridView(sql, new ObjectName(), "Os_LT\\DCOM_LT\\Applications_LT").Write(this.Db);
        }

        /// <summary>
        /// 收集Dcom的详细信息
        /// </summary>
        private void CollectDCOMProperties()
        {
            // A fresh DCOM row object is created for every WMI result, so a field that is null
            // stays empty for that application.
            var diagDcom = new Alvovio.Diag.Tables.DCOM();

            try
            {
                // Each result of this query becomes one DCOM row.
                var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DCOMApplicationSetting");

                var collection = searcher.Get();
                // An empty result skips the loop, and AppIds stays empty for the later steps.
                if (collection != null && collection.Count > 0)
                {
                    foreach (ManagementObject queryObj in collection)
                    {
                        diagDcom = new Alvovio.Diag.Tables.DCOM();

                        // Set AppID
                        if (queryObj["AppID"] != null)
                        {
                            diagDcom.AppID = queryObj["AppID"].ToString();
                            // Only applications that report an AppID are added, so a row without
                            // one gets no permission lookup.
                            this.AppIds.Add(diagDcom.AppID);
                        }

                        // Set AuthenticationLevel
                        if (queryObj["AuthenticationLevel"] != null)
                        {
                            // The WMI value is converted to int and cast to the enum. A number
                            // with no matching member is still stored as that raw value.
                            diagDcom.AuthenticationLevel = (DCOMTbl.AuthLevelType)(Convert.ToInt32(queryObj["AuthenticationLevel"]));
                        }

                        // Set Caption
                        if (queryObj["Caption"] != null)
                        {
                            diagDcom.Caption = queryObj["Caption"].ToString();
                        }

                        // Set CustomSurrogate
                        if (queryObj["CustomSurrogate"] != null)
                        {
                            diagDcom.CustomSurrogate = queryObj["CustomSurrogate"].ToString();
                        }

                        // Set Description
                        if (queryObj["Description"] != null)
                        {
                            diagDcom.Description = queryObj["Description"].ToString();
                        }

                        // Set EnableAtStorageActivation
                        if (queryObj["EnableAtStorageActivation"] != null)
                        {
                            diagDcom.EnableAtStorageActivation = queryObj["EnableAtStorageActivation"].ToString();
                        }

                        // Set LocalService
                        if (queryObj["LocalService"] != null)
                        {
                            diagDcom.LocalService = queryObj["LocalService"].ToString();
                        }

                        // Set RemoteServerName
                        if (queryObj["RemoteServerName"] != null)
                        {
                            diagDcom.RemoteServerName = queryObj["RemoteServerName"].ToString();
                        }

                        // Set RunAsUser
                        if (queryObj["RunAsUser"] != null)
                        {
                            diagDcom.RunAsUser = queryObj["RunAsUser"].ToString();
                        }

                        // Set ServiceParameters
                        if (queryObj["ServiceParameters"] != null)
                        {
                            diagDcom.ServiceParameters = queryObj["ServiceParameters"].ToString();
                        }

                        // Set SettingID
                        if (queryObj["SettingID"] != null)
                        {
                            diagDcom.SettingID = queryObj["SettingID"].ToString();
                        }

                        // Set UseSurrogate
                        if (queryObj["UseSurrogate"] != null)
                        {
                            diagDcom.UseSurrogate = queryObj["UseSurrogate"].ToString();
                        }

                        diagDcom.Write(this.Db);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure partway through stops the loop. Rows already written stay in the open
                // transaction, and the later steps still run on the AppIds gathered so far.
                ex.ReportTo(ReportException.To.UnExpected, this.Db);
            }

            diagDcom.Write(this.Db);
        }

        /// <summary>
        /// 设置DB的DCOM对应的 CaptionApplication 的权限信息
        /// </summary>
        private void CollectApplicationPermission()
        {
            foreach (string appId in this.AppIds)
            {
                // A new collector is created for each AppID. Both values are read through the
                // 32-bit registry view, the same view UpdateDCOMProperties opens.
                RegistryCollector registrycollector = new RegistryCollector(this.Db);

                registrycollector.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\AppID\\" + appId, "LaunchPermission", SystemView.X32);
                registrycollector.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\AppID\\" + appId, "AccessPermission", SystemView.X32);
            }
        }

        /// <summary>
        /// 根据Dcom的AppId读取权限信息
        /// </summary>
        private void UpdateDCOMProperties()
        {
            foreach (string appId in this.AppIds)
            {
                string keyPath = string.Format("HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\AppID\\{0}", appId);
                // A missing key yields null. The continue still passes through the finally block,
                // which disposes only a non-null key.
                var key = RegKey.Open(keyPath, SystemView.X32);

                try
                {
                    if (key == null)
                    {
                        continue;
                    }

                    // Each permission value is parsed only when present, so an AppID key with
                    // neither value leaves both columns untouched.
                    var binary = ReadPermission(key, "launchpermission");
                    if (binary != null)
                    {
                        this.ReadLaunchPermission(binary, appId);
                    }

                    binary = ReadPermission(key, "accesspermission");
                    if (binary != null)
                    {
                        this.ReadAccessPermission(binary, appId);
                    }
                }
                finally
                {
                    if (key != null)
                    {
                        key.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 读取Dcom的权限信息
        /// </summary>
        /// <param name="key">dcom应用的RegKey</param>
        /// <param name="permissionName">权限项的名称</param>
        /// <returns>该权限项的二进制值</returns>
        private byte[] ReadPermission(RegKey key, string permissionName)
        {
            // Returns the raw bytes of the named value, or null when the value is absent.
            RegValue value = key.GetValue(permissionName);
            if (value != null)
            {
                return value.Data;
            }

            return null;
        }

        /// <summary>
        /// 读取 LaunchPermission 的值并 update 到 DB
        /// </summary>
        /// <param name="permissionInfo">LaunchPermission 值</param>
        /// <param name="currentAppId">应用的AppId</param>
        private void ReadLaunchPermission(byte[] permissionInfo, string currentAppId)
        {
            RawSecurityDescriptor current;
            // The only caller never passes null, so in practice the binary branch is the one that
            // runs.
            if (permissionInfo == null)
            {
                current = new RawSecurityDescriptor(string.Empty);
            }
            else
            {
                // Parses the bytes as a binary security descriptor starting at offset 0. Unlike
                // ReadAccessPermission, there is no ArgumentException handler here.
                current = new RawSecurityDescriptor(permissionInfo, 0);
            }

            RawAcl dcl = current.DiscretionaryAcl;
            if (dcl != null)
            {
                // Each entry is cast to CommonAce as it is enumerated.
                foreach (CommonAce qualifiedAce in dcl)
                {
                    // For the NetworkService entry, the mask gains 2|4|8|16 = 30. For example, a
                    // mask of 1 becomes 31.
                    if (qualifiedAce.SecurityIdentifier.IsWellKnown(WellKnownSidType.NetworkServiceSid))
                    {
                        // 新增本機與遠端的存取及啟動權限
                        qualifiedAce.AccessMask |= ComACLRights.COM_RIGHTS_EXECUTE_LOCAL | ComACLRights.COM_RIGHTS_EXECUTE_REMOTE | ComACLRights.COM_RIGHTS_ACTIVATE_LOCAL | ComACLRights.COM_RIGHTS_ACTIVATE_REMOTE;
                        // Returning here stops the loop, so entries after the NetworkService one
                        // update nothing.
                        return;
                    }

                    var diagDcom = new Alvovio.Diag.Tables.DCOM();
                    // Stores the ACE type name rather than the mask, for example AccessAllowed or
                    // AccessDenied.
                    diagDcom.LaunchPermission = qualifiedAce.AceType.ToString();
                    var where = new SqlWhere();
                    where.And(DCOMTbl.AppID_LTH, SqlWhere.Operator.Equals, currentAppId);
                    // Every entry overwrites the same column on the same rows, so the last
                    // processed entry wins. With entries [AccessAllowed, AccessDenied], the column
                    // ends as AccessDenied.
                    diagDcom.Update(this.Db, new List<Field> { DCOMTbl.LaunchPermission_LTH }, where);
                }
            }
        }

        /// <summary>
        /// 解析DCOM的 AccessPermission 权限项
        /// </summary>
        /// <param name="permissionInfo">权限项的值</param>
        /// <param name="CurrentAppId">DCOM的AppId</param>
        private void ReadAccessPermission(byte[] permissionInfo, string CurrentAppId)
        {
            RawSecurityDescriptor current;
            if (permissionInfo == null)
            {
                current = new RawSecurityDescriptor(string.Empty);
            }
            else
            {
                try
                {
                    // The copy goes into a buffer twice the value's length, with the upper half
                    // left zero. A 100-byte value becomes a 200-byte buffer.
                    byte[] bs = new byte[permissionInfo.Length * 2];
                    for (int i = 0; i < permissionInfo.Length; i++)
                    {
                        bs[i] = permissionInfo[i];
                    }

                    current = new RawSecurityDescriptor(bs, 0);
                }
                catch (ArgumentException ex)
                {
                    // A value that cannot be parsed is reported with its length and AppID. Then
                    // only this AppID's access column is skipped.
                    ex.ReportToAlvovio(string.Format("permissionInfo.Length: {0}, CurrentAppId: {1}", permissionInfo.Length, CurrentAppId));
                    return;
                }
            }

            RawAcl dcl = current.DiscretionaryAcl;
            if (dcl != null)
            {
                foreach (CommonAce qualifiedAce in dcl)
                {
                    if (qualifiedAce.SecurityIdentifier.IsWellKnown(WellKnownSidType.NetworkServiceSid))
                    {
                        // 新增本機與遠端的存取及啟動權限
                        qualifiedAce.AccessMask |= ComACLRights.COM_RIGHTS_EXECUTE_LOCAL | ComACLRights.COM_RIGHTS_EXECUTE_REMOTE | ComACLRights.COM_RIGHTS_ACTIVATE_LOCAL | ComACLRights.COM_RIGHTS_ACTIVATE_REMOTE;
                        // As in ReadLaunchPermission, the mask gains 30 and processing stops at
                        // the NetworkService entry.
                        return;
                    }

                    var diagDcom = new Alvovio.Diag.Tables.DCOM();
                    diagDcom.AccessPermission = qualifiedAce.AceType.ToString();
                    var where = new SqlWhere();
                    where.And(DCOMTbl.AppID_LTH, SqlWhere.Operator.Equals, CurrentAppId);
                    // Here too the last processed entry's type name is what remains in the
                    // AccessPermission column for every row with this AppID.
                    diagDcom.Update(this.Db, new List<Field> { DCOMTbl.AccessPermission_LTH }, where);
                }
            }
        }
    }
}
