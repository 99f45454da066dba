/*
 * Defines the row types for SQL Server diagnostics (database roles, msdb roles and permissions,
 * backups, statistics, identity columns, indexes, table and database space, files, log space,
 * compatibility and drives) and a DbVarClass container that holds one list for each of twelve of
 * these kinds. Most measures such as sizes, counts and percentages are typed as string, so they
 * are stored as text and nothing is parsed here; only a few fields are DateTime, int or long. The
 * constructor creates every list empty, so gathering code can add rows without null checks.
 * HelpDBInformation, DBCompatibility and SPConfigure have no list on the container.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;


namespace Alvovio.Diag.Products
{
    /// <summary>
    /// One database user with its type and the login it maps to, all held as text.
    /// </summary>
    public class CustomerDBRoles
    {
        public string UserName { get; set; }
        public string UserType { get; set; }
        public string LoginName { get; set; }
        public string LoginType { get; set; }

    }

    /// <summary>
    /// Pairs a user with its roles; Roles is a single string, so more than one role has to be
    /// carried inside that one value.
    /// </summary>
    public class MSDBRoleList
    {
        public string User { get; set; }
        public string Roles { get; set; }
    }

    /// <summary>
    /// One row linking a role to a permission, an action and the securable it applies to.
    /// </summary>
    public class MSDBPermissionAndSecurable
    {
        public string Role { get; set; }
        public string Permission { get; set; }
        public string Action { get; set; }
        public string Securable { get; set; }

    }

    /// <summary>
    /// One backup record; LBStartDate and LBEndDate are DateTime, while the size and device names
    /// stay as text.
    /// </summary>
    public class BackUpInformation
    {
        public string SQLServerName { get; set; }
        public string DatabaseName { get; set; }
        public string BackUpType { get; set; }
        public DateTime LBStartDate { get; set; }
        public DateTime LBEndDate { get; set; }
        public string BackUpSize { get; set; }
        public string LogicalDeviceName { get; set; }
        public string PhysicalDeviceName { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// LastStatUpdateDate is a DateTime, but PercentageChange is kept as text as received.
    /// </summary>
    public class StatisticsInformation
    {
        public string Tablename { get; set; }
        public string IndexName { get; set; }
        public DateTime LastStatUpdateDate { get; set; }
        public string PercentageChange { get; set; }
    }

    /// <summary>
    /// CurrentIdentityValue and PercentageUsed are strings, so no range or overflow check is done
    /// on them here.
    /// </summary>
    public class TableIdentityValues
    {
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string ColumnDataType { get; set; }
        public string CurrentIdentityValue { get; set; }
        public string PercentageUsed { get; set; }
    }

    /// <summary>
    /// Index details for one table; the record count, space figures and fill factor are all
    /// strings.
    /// </summary>
    public class TableIndexInformation
    {
        public string TableName { get; set; }
        public string IndexType { get; set; }
        public string IndexName { get; set; }
        public string IndexKeys { get; set; }
        public string RecordCount { get; set; }
        public string SpacedUsedInMB { get; set; }
        public string AvgPageSpaceUsedInPercentage { get; set; }
        public string FillFactor { get; set; }
    }

    public class TableSpaceUsed
    {
        public string TableName { get; set; }
        public string RowCount { get; set; }
        public string ColumnCount { get; set; }
        public string TableSizeKB { get; set; }
    }

    /// <summary>
    /// Space figures for one database; the unit in each name (MB or KB) tells how the text value is
    /// to be read.
    /// </summary>
    public class DBSpaceUsed
    {
        public string DatabaseName { get; set; }
        public string DatabaseSizeInMB { get; set; }
        public string UnallocatedSpace { get; set; }
        public string ReservedSpaceInKB { get; set; }
        public string DatainKB { get; set; }
        public string IndexSizeInKB { get; set; }
        public string UnusedSpaceinKB { get; set; }
    }

    /// <summary>
    /// Size, maximum size and growth settings of one database file, kept as text.
    /// </summary>
    public class DBFilesInformation
    {
        public string FileName { get; set; }
        public string FileLocation { get; set; }
        public string CurrentStatus { get; set; }
        public string CurrentSizeOnDisk { get; set; }
        public string MaxSize { get; set; }
        public string AutoGrowthSetting { get; set; }
        public string AutoGrowthType { get; set; }
    }
    /// <summary>
    /// Carries database-level fields (name, size, owner, id, status, compatibility) and file-level
    /// fields (name, id, location, group, size, growth, usage) in one flat record; DBId,
    /// DBCompatibility and Fileid are int and CreatedDate is DateTime.
    /// </summary>
    public class HelpDBInformation
    {
        public string DBName { get; set; }
        public string DBSize { get; set; }
        public string DBOwner { get; set; }
        public int DBId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string DBStatus { get; set; }
        public int DBCompatibility { get; set; }
        public string FileName { get; set; }
        public int Fileid { get; set; }
        public string FileLocation { get; set; }
        public string FileGroup { get; set; }
        public string FileSizeInKB { get; set; }
        public string MaxSize { get; set; }
        public string GrowthPercent { get; set; }
        public string Usage { get; set; }
    }

    public class LogSpaceInformation
    {
        public string DatabaseName { get; set; }
        public string LogInMB { get; set; }
        public string  SpaceUsedPercentage { get; set; }
        public string Status { get; set; }

    }

    /// <summary>
    /// CompatibilityLevel and DBId are int, unlike most of the text measures in this file.
    /// </summary>
    public class DBCompatibility
    {
        public string DatabaseName { get; set; }
        public int DBId { get; set; }
        public int CompatibilityLevel { get; set; }
        public string RecoveryModel { get; set; }
        public string DatabaseState { get; set; }
        public string UserAccess { get; set; }
        public string SQLCollation { get; set; }
    }

    public class DBDriverInformation
    {
        public string DriveName { get; set; }
        public string FreeSpaceInMB { get; set; }
    }

    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly; its four limit and
    /// value fields are long rather than text.
    /// </summary>
    class SPConfigure
    {
        public string Name { get; set; }
        public long Minimum { get; set; }
        public long Maximum { get; set; }
        public long ConfigValue { get; set; }
        public long RunValue { get; set; }
    }


    /// <summary>
    /// Result container with one list per kind of SQL finding; callers add rows to these lists
    /// rather than replacing them.
    /// </summary>
    public class EVSQLUtilityVar : DbVarClass<EVSQLUtilityVar>
    {

        // DB Roles
        public List<CustomerDBRoles> CustomDBRole { get; set; }

        // MSDB Roles
        public List<MSDBRoleList> MSDBRole { get; set; }

        // MSDB Permission
        public List<MSDBPermissionAndSecurable> MSDBPermission { get; set; }

        // DB back up information
        public List<BackUpInformation> BackUpInfo { get; set; }

        // Table Statistics Information
        public List<StatisticsInformation> StatisticInfo { get; set; }

        // Table Identity Value
        public List<TableIdentityValues> TableIdentity { get; set; }

        // Table Index Information
        public List<TableIndexInformation> TableIndex { get; set; }

        // Table Space Used Information
        public List<TableSpaceUsed> TableSpace { get; set; }

        // DB SpaceUsed information
        public List<DBSpaceUsed> DBSpace { get; set; }

        // DB files Information
        public List<DBFilesInformation> DBFileInfo { get; set; }
        // Log space information
        public List<LogSpaceInformation> LogSpaceInfo { get; set; }
        // DB Drive info
        public List<DBDriverInformation> DBDriveInfo { get; set; }


        

        #region DLL

        /// <summary>
        /// Same library name as the Exchange variable class, passed to the base class through the
        /// Dll override below.
        /// </summary>
        const string EVDLL = "EV.dll";

        protected override String Dll
        {
            get
            {
                return EVDLL;
            }
        }


        #endregion

        /// <summary>
        /// All twelve lists start empty, so a list that gathers nothing is still non-null.
        /// </summary>
        public EVSQLUtilityVar()
        {
            CustomDBRole = new List<CustomerDBRoles>();
            MSDBRole = new List<MSDBRoleList>();
            MSDBPermission = new List<MSDBPermissionAndSecurable>();
            BackUpInfo = new List<BackUpInformation>();
            StatisticInfo = new List<StatisticsInformation>();
            TableIdentity = new List<TableIdentityValues>();
            TableIndex = new List<TableIndexInformation>();
            TableSpace = new List<TableSpaceUsed>();
            DBSpace = new List<DBSpaceUsed>();
            DBFileInfo = new List<DBFilesInformation>();
            LogSpaceInfo = new List<LogSpaceInformation>();
            DBDriveInfo = new List<DBDriverInformation>();

        }




    }


}
