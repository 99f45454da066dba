using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using Alvovio.Help;

using Microsoft.Win32;
using System.Management;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Collects the OS updates applied via MSI installer. This information is available in the MSI Applications table.
    /// This is seperated for performance reasons. Use this when op-time of 'MSI Applications' is an issue.
    /// </summary>
    public class ScMsiOsUpdates : Collector
    {
        public override SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);
            try
            {
                // The status is read before the transaction ends, but it is only checked
                // afterwards. This way partial results are committed even when every update
                // failed.
                bool m_bCollectStatus = OSUpdatesInfo.CollectOsUpdates(Db, ScriptProgress);

                // Write the View
                WriteView();

                Sql.TransactionEnd(Db);

                if (m_bCollectStatus == false)
                    return SdCmdTbl.Status.Error;
                else
                    return SdCmdTbl.Status.Okay;
            }
            catch (System.Exception e)
            {
                // Only an exception rolls back the transaction. A collection that returns false
                // keeps whatever rows were written.
                Sql.TransactionRollBack(Db);
                e.ReportTo(ReportException.To.App, Db);
            }

            return SdCmdTbl.Status.Error;
        }


       private void WriteView()
        {
            Sql sql = new Sql(Db, MSIOsUpdatesTbl.ToString());
            sql.AddFields(
                MSIOsUpdatesTbl.PatchName_LTH,
                MSIOsUpdatesTbl.InstalledOn_LTH,
                MSIOsUpdatesTbl.ReleaseType_LTH);

            new ScGridView(sql, new ObjectName(this),
                "MSIInstalledApps_LT\\OSUpdates_LT").Write(Db);
        }
    }

    /// <summary>
    /// Collects OS update information on non-SBS Operating systems.
    /// </summary>
    public class OSUpdatesInfo
    {
        #region Public Methods

        /// <summary>
        /// Collects the OSUpdates information on the system depending on the OS
        /// </summary>
        /// <param name="db">Sdv database instance</param>
        /// <param name="progress">progress controller instance</param>
        /// <returns></returns>
        public static bool CollectOsUpdates(Db db, ProgressController progress)
        {
        #region Local Variables
            // OS types in the list inside IsOSSupportSBS take the registry check path. All other
            // types take the direct WMI path.
            bool bIsSBSOs = IsOSSupportSBS(db);
            String WMIQuery = "SELECT * FROM Win32_QuickFixEngineering";
            ObjectQuery oquery = new ObjectQuery(WMIQuery);
            ManagementObjectSearcher MQuery = new ManagementObjectSearcher(oquery);
            // This runs a query on the local WMI service. It does not go through the target OS
            // view that the registry uses.
            ManagementObjectCollection qfCollection = MQuery.Get();
            int m_nErrCount = 0;
        #endregion

        #region Progress Controller

            // The sub-item progress bar and the optional controller are both sized by the number
            // of QFE entries, and both get one increment per entry.
            App.Current.ProgressSubItem.Reset(ProgressModeType.Items, "OsUpdates_LT", qfCollection.Count, 1);

            if (progress != null)
                progress.Reset(ProgressModeType.Items, "OsUpdates_LT", qfCollection.Count);
        #endregion

            // Enumerate the HotFixes
            foreach (ManagementObject qfObject in qfCollection)
            {
                try
                {
                    OSUpdatesInfo osupdate = new OSUpdatesInfo();

                    // Open the registry handle to the HKLM key    
                    RegKey keyLM;
                    // If HKLM cannot be opened, the whole collection stops and returns false, even
                    // for entries that would not need the registry. Rows written before that point
                    // stay.
                    if (RegKey.TryOpen(RegHive.HKLM64, SystemView.TargetOs, out keyLM) == false)
                        return false;

                    osupdate.m_Patch_ID = (string)qfObject["HotFixID"];

                #region Progress Controller
                    App.Current.ProgressSubItem.Increment(osupdate.m_Patch_ID, true);
                    if (progress != null)
                        progress.Increment(osupdate.m_Patch_ID);
                #endregion

                    if (bIsSBSOs == false)
                    {

                        // Try to open the Registry for HotFixID --> SubKey.
                        String strHotFixPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + osupdate.m_Patch_ID;
                        // If there is no Uninstall subkey for the HotFixID, the exception from the
                        // next line is counted as an error for that entry.
                        RegKey HotFixKey = keyLM.OpenSubkey(strHotFixPath);

                        // Validate the Offline updates
                        String strResult = HotFixKey.GetStringValue("ParentKeyName", "");

                        // Only entries whose parent key is exactly "OperatingSystem" are kept. The
                        // comparison is case-sensitive.
                        if ((String.IsNullOrEmpty(strResult)) || (strResult.CompareTo("OperatingSystem") != 0)) //Won't be a OS Update
                            continue;

                        // Validate the Offline Updates
                        osupdate.m_release_type = HotFixKey.GetStringValue("ReleaseType", "");
                        // An empty ReleaseType, or one that is exactly "HotFix", excludes the
                        // entry.
                        if ((String.IsNullOrEmpty(osupdate.m_release_type)) || ((osupdate.m_release_type).CompareTo("HotFix") == 0)) //Won't be a OS Update
                            continue;

                        osupdate.m_display_name = (string)qfObject["Description"];
                        osupdate.m_install_date_string = (string)qfObject["InstalledOn"];
                    }
                    else
                    {
                        osupdate.m_release_type = (string)qfObject["Description"];
                        // For example, "Update" and "KB123456" give "Update for Microsoft Windows
                        // (KB123456)".
                        osupdate.m_display_name = string.Format("{0} for Microsoft Windows ({1})", osupdate.m_release_type, osupdate.m_Patch_ID);

                        osupdate.m_install_date_string = (string)qfObject["InstalledOn"];

                    }
                    // Write the Offline OS Updates
                    osupdate.Store(db);
                }
                catch (System.Exception)
                {
                    // A failed entry counts as an error and is skipped. The remaining entries are
                    // still processed.
                    m_nErrCount++;
                }
            }
            if (m_nErrCount == 0)
                return true;

            #region Check if all HotFixes Failed
            // The result is false only when every entry failed. If there are zero entries, it
            // returned true earlier.
            if (m_nErrCount == qfCollection.Count)
                return false;
            else
                return true;
            #endregion

        }

        /// <summary>
        /// Lookup the information we have collected.
        /// </summary>
        public static OSUpdatesInfo LookupUpdates(Db db)
        {
            Sql<MSIOsUpdatesTbl> sql = new Sql<MSIOsUpdatesTbl>(db);
            sql.AddFields(columns);
            // Only the first row is returned, as one object. The other rows are ignored.
            DataTable table = sql.ExecuteRows(0);
            if (table.Rows.Count > 0)
            {
                return new OSUpdatesInfo(table.Rows[0]);
            }
            return null;

        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the eighteen character hexadecimal identifier.
        /// </summary>
        public string m_Patch_ID { get; private set; }

        /// <summary>
        /// Gets the display name of the Offline OS updates will be used as OS cannot be used for searching the updates.
        /// </summary>
        public string m_display_name { get; private set; }

        /// <summary>
        /// Release Type of the OS udpate whether it is HotFix/ SecurityRollup or ServicePack.
        /// </summary>
        public string m_release_type { get; private set; }

        /// <summary>
        /// Gets the date that this software was installed.
        /// </summary>
        public DateTime m_install_date { get; private set; }

        /// <summary>
        /// The string version of the install date, formated as YYYYMMDD
        /// </summary>
        public string m_install_date_string
        {
            // An unparseable date comes back as "00010101", because that is DateTime.MinValue.
            get { return m_install_date.ToString("yyyyMMdd"); }
            private set
            {
                // Set the value first so that a failed parse leaves MinValue instead of an earlier
                // date.
                m_install_date = DateTime.MinValue;
                // DateTime.Parse uses the invariant culture. For example, "3/4/2015" reads as March
                // 4.
                try { m_install_date = DateTime.Parse(value, CultureInfo.InvariantCulture); }
                catch { }
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// The order must match the row indexes 0 to 3 in the DataRow constructor.
        /// </summary>
        private static Field[] columns = {
                                              MSIOsUpdatesTbl.PatchID_LTH, 
                                              MSIOsUpdatesTbl.PatchName_LTH, 
                                              MSIOsUpdatesTbl.ReleaseType_LTH,
                                              MSIOsUpdatesTbl.InstalledOn_LTH
                                         };
        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Relies on the field order in columns: id, name, release type, install date.
        /// </summary>
        private OSUpdatesInfo(DataRow row)
        {
            m_Patch_ID = row[0].ToString();
            m_display_name = row[1].ToString();
            m_release_type = row[2].ToString();
            DateTime installDate;
            m_install_date = DateTime.TryParseExact(row[3].ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out installDate) ? installDate : DateTime.MinValue;
        }

        public OSUpdatesInfo()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Write the current information to the database.
        /// </summary>
        private bool Store(Db db)
        {
            Sql<MSIOsUpdatesTbl> sql = new Sql<MSIOsUpdatesTbl>(db);
            sql.AddField(MSIOsUpdatesTbl.PatchID_LTH, m_Patch_ID);
            sql.AddField(MSIOsUpdatesTbl.PatchName_LTH, m_display_name);
            sql.AddField(MSIOsUpdatesTbl.InstalledOn_LTH, m_install_date_string);
            sql.AddField(MSIOsUpdatesTbl.ReleaseType_LTH,m_release_type);
            // A failed insert throws. In CollectOsUpdates that counts as an error for the entry.
            sql.Insert(DbException.Throw.Yes);
            return true;
        }
        #endregion

        #region Constants
        /// <summary>
        /// Common function to check the OS version supports SBS or not. In others and Critial events.
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        private static bool IsOSSupportSBS(Db db)
        {
            SdSystem osinfo = DbVarClass<SdSystem>.Lookup(db, App.Current.ExecutionDir);

            // These types use the Uninstall registry filter. All others are treated as SBS and
            // keep every QFE entry.
            if (osinfo.OsType == OsType.ErsgXp ||
                osinfo.OsType == OsType.Win2008 ||
                osinfo.OsType == OsType.ErsgNt ||
                osinfo.OsType == OsType.Win7 ||
                osinfo.OsType == OsType.WinVista ||
                osinfo.OsType == OsType.WinXp)
                return false;

            return true;
        }


        #endregion

    }
}
