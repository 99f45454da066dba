/*
 * Scans a backup database for jobs, definitions and scripts that a migration would drop, change or
 * split, and records each finding as a row of the migration table in a second database. Run keeps
 * both database handles and calls GetMigInfo, which creates the shared lists and then runs the
 * checks in a fixed order: incremental and differential policy tasks, jobs of unsupported kinds,
 * scripts whose resources span servers, the jobs of those split scripts, and last the
 * SHAREPOINT_LOG jobs. Most checks run one query and pass the first column of each row to
 * mig_SaveDeletedJobInfo with a JobTypes code. The split checks instead build instance lists:
 * IsScriptWithDistrResSplitNeeded groups a script's resources, mig_SplitAScriptWithDistRes plans
 * one new script per server, and mig_SplitAllJobsWithOneTimeOption derives new names with
 * zero-padded counters. Most methods catch their own exceptions and log them, so a failing query
 * usually costs only its own step.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products.BEDB
{
    /// <summary>
    /// Summary description for Sc_BEDbBEMig.
    /// </summary>
    public class Sc_BEDbBEMig : BEDbCmd    
    {
        #region Enums and Structs
        /// <summary>
        /// Used by this class only; not a part of the Media Server code
        /// </summary>
        private static class bedbField
        {
             public const int Field0 = 0;            
             public const int Field1 = 1;
             public const int Field2 = 2;
             public const int Field3 = 3;
             public const int Field4 = 4;
             public const int Field5 = 5;
             public const int Field6 = 6;
             
        }
        
        /// <summary>
        /// Codes stored with each recorded row by mig_SaveDeletedJobInfo, both as an integer and as
        /// its decimal text. Each check passes one to say why the row was recorded, and it is the
        /// only category kept with the row, so two checks must not share a value.
        /// </summary>
        internal static class JobTypes
        {
            public const int DELETE_SPLIT = 1; 
            public const int AD_HOC_FULL_TO_POLICY = 2;
            public const int AD_HOC_NOT_FULL_TO_POLICY = 3;
            public const int START_AFTER_PARENT_FINISHES = 14;
            public const int START_AFTER_PARENT_FINISHES_WITH_FAILURE = 15;
            public const int START_AFTER_PARENT_FINISHES_WITH_SUCCESS = 16;
            public const int START_AT_SAME_TIME_AS_PARENT = 17;
            public const int MIGRATED_NEW_RECIPIENT_TYPE = 18;
            public const int SERVER_W_MULTPLE_LOGIN_ACCOUNTS = 19;
                        
            /// <summary>
            /// The codes from 100 upward are the ones passed by the checks in this class.
            /// </summary>
            public const int AD_HOC_STAND_ALONE_DUPLICATE = 100;
            public const int AD_HOC_VERIFY = 101;
            public const int ARCHIVE = 102;
            public const int CATALOG = 103;
            public const int COPY = 104;
            public const int RESOURCE_DISCOVERY = 105;
            public const int RESTORE = 106;
            public const int SPN_JOBS = 107;
            public const int DB2_JOBS = 108;
            public const int REPORT_JOBS = 109;
            public const int SAP_JOBS = 110;
            public const int DB2_JOBS_DELETE = 111;
            public const int SAP_JOBS_DELETE = 112;
            public const int TEST_RUN_JOBS = 113;
            public const int EXTRA_SYNTHETIC_JOBS = 114;
            public const int SHAREPOINT_LOG = 115;
            public const int NETWARE_JOBS = 116;
            public const int EOL_SNAPSHOT = 118;
            public const int MBOX_SUPPORT = 119;
            public const int ERASE_UTILITY_JOBS = 120;
            public const int FILE_GROUPS = 121;
            public const int EOL_DAILY_AND_WORKING_SET = 201;
            public const int EOL_SYNTHETIC = 202;
            public const int CONFLICTING_METHODS = 301;
            public const int CREATE_FULL_JOB = 401;
            public const int ADD_SCRIPTS_TO_FULL = 402;
            public const int AD_HOC_LINKED = 501;
            public const int CPS_CONVERTED = 502;
            public const int CPS_SPLIT = 503;
            public const int RUNONCE_INCR_DIFF = 702;
            public const int POLICY_WITH_INC_DIFF = 713;
            public const int CONSOLIDATED_JOB_OPS = 901;
            public const int SAME_SELECTION_LIST = 1001;
            public const int MUST_COMPLETE_BEFORE_ANY_OTHERS = 1003;
            public const int CONFLICT_MODIFIED_TIME = 1004;
            public const int MODIFIED_TIME = 1005;
            public const int ARCHIVE_BIT = 1006;
            public const int THREAT_CON_TRIGGER = 1114;
        }

        /// <summary>
        /// Selects the length rule in mig_GetBEName: a policy name is held to 127 characters, a
        /// definition name is cut to 126 once it would pass 127, and job and script names are held
        /// to 255.
        /// </summary>
        public static class BENameType
        {
            public const int NAMEType_Policy = 1;
            public const int NAMETYPE_JobName = 2;
            public const int NAMETYPE_DefinitionName = 3;
            public const int NAMETYPE_ScriptName = 4;
            
        }

        /// <summary>
        /// Selects which of the four independent counters in mig_BENameCount mig_getCountForBEName
        /// advances, so a policy and a job named in the same step can carry different numbers, such
        /// as 0002 and 0001.
        /// </summary>
        public static class BENameCountType
        {
            public const int NAMETYPE_JobCount = 1;
            public const int NAMETYPE_TaskDefCount = 2;
            public const int NAMETYPE_ScriptCount = 3;
            public const int NAMETYPE_PolicyCount = 4;
            
        }

        /// <summary>
        /// One row of BackupMethods: a backup-method column name, the native enum text, the numeric
        /// value stored in that column, and a category label. GetBackupMethodIndexbyColVal finds a
        /// row by column and value, and mig_FixRunOnceIncrementalsAndDifferentials then reads its
        /// category.
        /// </summary>
        internal struct BackupMethodItem
        {
            internal string ColumnName;
            internal string Method;
            /// <summary>
            /// Compared case-insensitively with the INCR and DIFF labels; FULL, EOL and empty
            /// labels never cause a row to be recorded.
            /// </summary>
            internal string Category;
            /// <summary>
            /// The number as stored in the column; LOTUSBACKUPMETHOD rows hold 0x00002000,
            /// 0x00004000 and 0x00008000 instead of small integers, so a lookup must pass the
            /// stored value unchanged.
            /// </summary>
            internal Int32 Value;
            internal Int32? IsDefaultValue;

            //Constructor
            internal BackupMethodItem(string colName, string method, Int32 _value, string category, Int32? isDefault)
            {
                this.ColumnName = colName;
                this.Method = method;
                this.Value = _value;
                this.Category = category;
                this.IsDefaultValue = isDefault;
            }
        }

        /// <summary>
        /// One row of ResourceList, tying a resource type name and its numeric type ID to the
        /// backup-method column it belongs to. GetResourceTypeAsSQLInStr collects the IDs of every
        /// row with a given column into an SQL IN list.
        /// </summary>
        internal struct ResourceListItem
        {
            internal string ResourceType;
            internal string ColumnName;
            /// <summary>
            /// Compared with [Resource].ResourceTypeID in the IN lists; the constants in
            /// mig_IsSharePointFarm, mig_IsEnterpriseVault and mig_IsNDMP are the decimal forms of
            /// some of these, e.g. 0x23 is the 35 tested for DS_TYPE_SHAREPOINT_V3.
            /// </summary>
            internal Int32 Value;

            internal ResourceListItem(string _ResourceType, string _ColumnName, Int32 _Value)
            {
                this.ResourceType = _ResourceType;
                this.ColumnName = _ColumnName;
                this.Value = _Value;
            }
        }

        #endregion\

        #region Fields
        /// <summary>
        /// Column names and category labels matched case-insensitively against BackupMethods and
        /// ResourceList. The four CS values pick resource types for the unsupported-resource and
        /// SHAREPOINT_LOG checks, STR_SHAREBACKUP picks the column for the policy task check, and
        /// the METHOD values are the categories that check compares.
        /// </summary>
        private static class strBackupMethods
        {
            public const string CSDB2 = "DB2BACKUPMETHOD";
            public const string CSSAP = "SAPBACKUPMETHOD";
            /// <summary>
            /// Matches the four DS_TYPE_SMS_* rows of ResourceList, so the NETWARE_JOBS check
            /// filters on resource types 9, 8, 6 and 7.
            /// </summary>
            public const string CSNETWARE = "NETWARE";
            public const string CSSHAREPOINT = "SPSBACKUPMETHOD";
            /// <summary>
            /// ShareBackupMethod (= or <> ) 5 or 6  or 10
            /// </summary>
            public const string STR_SHAREBACKUP = "SHAREBACKUPMETHOD";
            /// <summary>
            /// Only INCR and DIFF lead to a record in the policy task check; FULL is used only as a
            /// label in the table rows.
            /// </summary>
            public const string STR_METHOD_FULL = "FULL";
            public const string STR_METHOD_DIFF = "DIFF";
            public const string STR_METHOD_INCR = "INCR";
            #endregion Fields

        }
       

        /// <summary>
        /// Dont change BackupMethodItem[] to enum since these values are versioned dependant
        /// This list is ordered by BE Media Server quiescent driver
        /// </summary>
        private static BackupMethodItem[] BackupMethods = new BackupMethodItem[]
        {
            //AOBACKUPMETHOD
            new BackupMethodItem("AOBACKUPMETHOD", "BEM_BACKUP_AO_METHOD_FULL = 0", 0, strBackupMethods.STR_METHOD_FULL, 1), 
            new BackupMethodItem("AOBACKUPMETHOD", "BEM_BACKUP_AO_METHOD_INCREMENTAL = 1", 1, strBackupMethods.STR_METHOD_INCR, 1), 
            new BackupMethodItem("AOBACKUPMETHOD", "BEM_BACKUP_AO_METHOD_DIFFERENTIAL = 2", 2, strBackupMethods.STR_METHOD_DIFF, 1), 
            //DFSRBACKUPMETHOD
            new BackupMethodItem("DFSRBACKUPMETHOD", "BEM_BACKUP_DFSR_COMPATIBLE = 0", 0, strBackupMethods.STR_METHOD_FULL, null), 
            new BackupMethodItem("DFSRBACKUPMETHOD", "BEM_BACKUP_DFSR_NORMAL = 1", 1, strBackupMethods.STR_METHOD_FULL, null), 
            new BackupMethodItem("DFSRBACKUPMETHOD", "BEM_BACKUP_DFSR_COPY = 2", 2, strBackupMethods.STR_METHOD_FULL, null), 
            new BackupMethodItem("DFSRBACKUPMETHOD", "BEM_BACKUP_DFSR_DIFFERENTIAL = 3", 3, strBackupMethods.STR_METHOD_DIFF, 1), 
            new BackupMethodItem("DFSRBACKUPMETHOD", "BEM_BACKUP_DFSR_INCREMENTAL = 4", 4, strBackupMethods.STR_METHOD_INCR, 1), 
            new BackupMethodItem("DFSRBACKUPMETHOD", "BEM_BACKUP_DFSR_DAILY = 5", 5, "EOL ", null), 
            new BackupMethodItem("DFSRBACKUPMETHOD", "BEM_BACKUP_DFSR_WORKINGSET = 6", 6, "EOL ", null),
            new BackupMethodItem("DFSRBACKUPMETHOD", "BEM_BACKUP_DFSR_FULL_WITH_ALL_LOGS = 7", 7, strBackupMethods.STR_METHOD_FULL, null), 
            new BackupMethodItem("DFSRBACKUPMETHOD", "BEM_BACKUP_DFSR_INCREMENTAL_BY_MOD_TIME = 8", 8, strBackupMethods.STR_METHOD_INCR, null), 
            new BackupMethodItem("DFSRBACKUPMETHOD", "BEM_BACKUP_DFSR_DIFFERENTIAL_BY_MOD_TIME = 9", 9, strBackupMethods.STR_METHOD_DIFF, null), 
            new BackupMethodItem("DFSRBACKUPMETHOD", "BEM_BACKUP_DFSR_FULL_BY_MOD_TIME = 10", 10, strBackupMethods.STR_METHOD_FULL, null), 
            //DSBKBACKUPMETHOD
            new BackupMethodItem("DSBKBACKUPMETHOD", "BEM_DSBK_METHOD_FULL = 0", 0, strBackupMethods.STR_METHOD_FULL, 1), 
            new BackupMethodItem("DSBKBACKUPMETHOD", "BEM_DSBK_METHOD_INCREMENTAL = 1", 1, strBackupMethods.STR_METHOD_INCR, null ), 
            //EVBACKUPMETHOD
            new BackupMethodItem("EVBACKUPMETHOD", "BEM_BACKUP_EV_METHOD_FULL = 0", 0, strBackupMethods.STR_METHOD_FULL, 1), 
            new BackupMethodItem("EVBACKUPMETHOD", "BEM_BACKUP_EV_METHOD_INCREMENTAL = 1", 1, strBackupMethods.STR_METHOD_INCR, 1), 
            new BackupMethodItem("EVBACKUPMETHOD", "BEM_BACKUP_EV_METHOD_DIFFERENTIAL = 2", 2, strBackupMethods.STR_METHOD_DIFF, 1), 
            //EXCHANGEBACKUPMETHOD
            new BackupMethodItem("EXCHANGEBACKUPMETHOD", "MBOX_BACKUP_NONE = 0", 0, "", null), 
            new BackupMethodItem("EXCHANGEBACKUPMETHOD", "MBOX_BACKUP_NORMAL = (int)BackupMethodEnum.BEM_BACKUP_NORMAL", 1, strBackupMethods.STR_METHOD_FULL, 1), 
            new BackupMethodItem("EXCHANGEBACKUPMETHOD", "MBOX_BACKUP_COPY = (int)BackupMethodEnum.BEM_BACKUP_COPY", 2, strBackupMethods.STR_METHOD_FULL, null), 
            new BackupMethodItem("EXCHANGEBACKUPMETHOD", "MBOX_BACKUP_DIFFERENTIAL = (int)BackupMethodEnum.BEM_BACKUP_DIFFERENTIAL", 3, strBackupMethods.STR_METHOD_DIFF, 1), 
            new BackupMethodItem("EXCHANGEBACKUPMETHOD", "MBOX_BACKUP_INCREMENTAL = (int)BackupMethodEnum.BEM_BACKUP_INCREMENTAL", 4, strBackupMethods.STR_METHOD_INCR, 1), 
            //LOTUSBACKUPMETHOD
            new BackupMethodItem("LOTUSBACKUPMETHOD", "BEM_BACKUP2_DOMINO_NORMAL = 0x00002000", 0x00002000, strBackupMethods.STR_METHOD_FULL, 1), 
            new BackupMethodItem("LOTUSBACKUPMETHOD", "BEM_BACKUP2_DOMINO_DIFFERENTIAL = 0x00004000", 0x00004000, strBackupMethods.STR_METHOD_DIFF, 1), 
            new BackupMethodItem("LOTUSBACKUPMETHOD", "BEM_BACKUP2_DOMINO_INCREMENTAL = 0x00008000", 0x00008000, strBackupMethods.STR_METHOD_INCR, 1), 
            //MSVSBACKUPMETHOD 
            new BackupMethodItem("MSVSBACKUPMETHOD", "BEM_BACKUP_MSVS_METHOD_FULL = 0", 0, strBackupMethods.STR_METHOD_FULL, null), 
            //RMANBACKUPMETHOD
            new BackupMethodItem("RMANBACKUPMETHOD", "BEM_BACKUP_RMAN_METHOD_FULL = 1", 1, strBackupMethods.STR_METHOD_FULL, 1), 
            new BackupMethodItem("RMANBACKUPMETHOD", "BEM_BACKUP_RMAN_METHOD_INCR_0 = 2", 2, strBackupMethods.STR_METHOD_INCR, 1), 
            new BackupMethodItem("RMANBACKUPMETHOD", "BEM_BACKUP_RMAN_METHOD_CUM_INCR_1", 3, strBackupMethods.STR_METHOD_INCR,  null), 
            new BackupMethodItem("RMANBACKUPMETHOD", "BEM_BACKUP_RMAN_METHOD_CUM_INCR_2", 4, strBackupMethods.STR_METHOD_INCR,  null), 
            new BackupMethodItem("RMANBACKUPMETHOD", "BEM_BACKUP_RMAN_METHOD_CUM_INCR_3", 5, strBackupMethods.STR_METHOD_INCR, null), 
            new BackupMethodItem("RMANBACKUPMETHOD", "BEM_BACKUP_RMAN_METHOD_CUM_INCR_4", 6, strBackupMethods.STR_METHOD_INCR, null), 
            new BackupMethodItem("RMANBACKUPMETHOD", "BEM_BACKUP_RMAN_METHOD_DIF_INCR_1", 7, strBackupMethods.STR_METHOD_DIFF, 1), 
            new BackupMethodItem("RMANBACKUPMETHOD", "BEM_BACKUP_RMAN_METHOD_DIF_INCR_2", 8, strBackupMethods.STR_METHOD_DIFF, null), 
            new BackupMethodItem("RMANBACKUPMETHOD", "BEM_BACKUP_RMAN_METHOD_DIF_INCR_3", 9, strBackupMethods.STR_METHOD_DIFF, null), 
            new BackupMethodItem("RMANBACKUPMETHOD", "BEM_BACKUP_RMAN_METHOD_DIF_INCR_4", 10, strBackupMethods.STR_METHOD_DIFF, null), 
            new BackupMethodItem("RMANBACKUPMETHOD", "BEM_BACKUP_RMAN_METHOD_DBA_INI", 11, strBackupMethods.STR_METHOD_DIFF, null), 
            //SHAREBACKUPMETHOD
            new BackupMethodItem("SHAREBACKUPMETHOD", "BEM_BACKUP_COMPATIBLE = 0", 0, strBackupMethods.STR_METHOD_FULL, 1), 
            new BackupMethodItem("SHAREBACKUPMETHOD", "BEM_BACKUP_NORMAL = 1", 1, strBackupMethods.STR_METHOD_FULL, 1), 
            new BackupMethodItem("SHAREBACKUPMETHOD", "BEM_BACKUP_COPY = 2", 2, strBackupMethods.STR_METHOD_FULL, null), 
            new BackupMethodItem("SHAREBACKUPMETHOD", "BEM_BACKUP_DIFFERENTIAL = 3", 3, strBackupMethods.STR_METHOD_DIFF, 1), 
            new BackupMethodItem("SHAREBACKUPMETHOD", "BEM_BACKUP_INCREMENTAL = 4", 4, strBackupMethods.STR_METHOD_INCR, 1), 
            new BackupMethodItem("SHAREBACKUPMETHOD", "BEM_BACKUP_DAILY = 5", 5, "EOL", null),  //EOL
            new BackupMethodItem("SHAREBACKUPMETHOD", "BEM_BACKUP_WORKINGSET = 6", 6, "EOL", null),  //EOL
            new BackupMethodItem("SHAREBACKUPMETHOD", "BEM_BACKUP_FULL_WITH_ALL_LOGS = 7", 7, strBackupMethods.STR_METHOD_FULL, null), 
            new BackupMethodItem("SHAREBACKUPMETHOD", "BEM_BACKUP_INCREMENTAL_BY_MOD_TIME = 8", 8, strBackupMethods.STR_METHOD_INCR, null), 
            new BackupMethodItem("SHAREBACKUPMETHOD", "BEM_BACKUP_DIFFERENTIAL_BY_MOD_TIME = 9", 9, strBackupMethods.STR_METHOD_DIFF, null), 
            new BackupMethodItem("SHAREBACKUPMETHOD", "BEM_BACKUP_FULL_BY_MOD_TIME = 10", 10, strBackupMethods.STR_METHOD_FULL, null), 
            //EXCHANGEBACKUPMETHOD (continued)
            new BackupMethodItem("EXCHANGEBACKUPMETHOD", "BEM_BACKUP_EXCHANGE_CONTINUOUS = 12", 12, strBackupMethods.STR_METHOD_INCR, null), 
            //SPSBACKUPMETHOD (SharePoint)
            new BackupMethodItem("SPSBACKUPMETHOD", "SHAREPOINT_BACKUP_NORMAL = (int)SQLBackupMethodEnum.BEM_SQLDUMP_DATABASE", 0, strBackupMethods.STR_METHOD_FULL, null), 
            new BackupMethodItem("SPSBACKUPMETHOD", "SHAREPOINT_BACKUP_TLOG = (int)SQLBackupMethodEnum.BEM_SQLDUMP_TLOG", 1, strBackupMethods.STR_METHOD_INCR, null), 
            new BackupMethodItem("SPSBACKUPMETHOD", "SHAREPOINT_BACKUP_DIFFERENTIAL = (int)SQLBackupMethodEnum.BEM_SQLDUMP_DATABASE_DIFFERENTIAL", 3, strBackupMethods.STR_METHOD_DIFF, 1), 
            //SQLBACKUPMETHOD
            new BackupMethodItem("SQLBACKUPMETHOD", "BEM_SQLDUMP_DATABASE = 0", 0, strBackupMethods.STR_METHOD_FULL, null), 
            new BackupMethodItem("SQLBACKUPMETHOD", "BEM_SQLDUMP_TLOG = 1", 1, strBackupMethods.STR_METHOD_INCR, null), 
            new BackupMethodItem("SQLBACKUPMETHOD", "BEM_SQLDUMP_TLOG_NOTRUNC = 2", 2, strBackupMethods.STR_METHOD_INCR, null), 
            new BackupMethodItem("SQLBACKUPMETHOD", "BEM_SQLDUMP_DATABASE_DIFFERENTIAL = 3", 3, strBackupMethods.STR_METHOD_DIFF, null), 
            new BackupMethodItem("SQLBACKUPMETHOD", "BEM_SQLCOPY_FULL = 4", 4, strBackupMethods.STR_METHOD_FULL, 1), 
            new BackupMethodItem("SQLBACKUPMETHOD", "BEM_SQLCOPY_DIFFERENTIAL = 5", 5, strBackupMethods.STR_METHOD_DIFF, null), 
            new BackupMethodItem("SQLBACKUPMETHOD", "BEM_SQLCOPY_TLOG = 6", 6, strBackupMethods.STR_METHOD_INCR, null), 
            new BackupMethodItem("SQLBACKUPMETHOD", "BEM_SQLCOPY_TLOG_NOTRUNC = 7", 7, strBackupMethods.STR_METHOD_INCR, null), 
            new BackupMethodItem("SQLBACKUPMETHOD", "BEM_SQLDUMP_DATABASE_COWSNAP = 8", 8, strBackupMethods.STR_METHOD_FULL, null), 
            //VMESXBACKUPMETHOD
            new BackupMethodItem("VMESXBACKUPMETHOD", "BEM_BACKUP_VMESX_METHOD_FULL = 0", 0, strBackupMethods.STR_METHOD_FULL, 1), 
            new BackupMethodItem("VMESXBACKUPMETHOD", "BEM_BACKUP_VMESX_METHOD_DIFF = 3", 3, strBackupMethods.STR_METHOD_DIFF, 1), 
            new BackupMethodItem("VMESXBACKUPMETHOD", "BEM_BACKUP_VMESX_METHOD_INC = 4", 4, strBackupMethods.STR_METHOD_INCR, 1), 
        };

       
        #region Resource List
        /// <summary>
        /// Dont change ResourceList to an enum since these values are version dependent
        /// This list is ordered by Media Server quiescent driver
        /// </summary>
        private static ResourceListItem[] ResourceList = new ResourceListItem[]
        {
            new ResourceListItem("DS_TYPE_ADC", "ACTIVEDIRECTORYBACKUPMETHOD", 0x1f),
            new ResourceListItem("DS_TYPE_ADGRAN", "ACTIVEDIRECTORYBACKUPMETHOD", 0x1e),
            new ResourceListItem("DS_TYPE_CONTAINER", "", 0xb),
            new ResourceListItem("DS_TYPE_CPS", "DEPRECATED", 0x1a),
            new ResourceListItem("DS_TYPE_DB2_SERVER", "DB2BACKUPMETHOD", 0x1b),
            new ResourceListItem("DS_TYPE_DFSR", "DFSRBACKUPMETHOD", 0x2d),
            new ResourceListItem("DS_TYPE_DPM", "", 0x19),
            new ResourceListItem("DS_TYPE_EMC_CELERRA", "", 0x24),
            new ResourceListItem("DS_TYPE_EV", "EVBACKUPMETHOD", 0x25),
            new ResourceListItem("DS_TYPE_EV_BEAO", "EVBACKUPMETHOD", 0x2b),
            new ResourceListItem("DS_TYPE_EXCHANGE", "EXCHANGEBACKUPMETHOD", 0x4),
            new ResourceListItem("DS_TYPE_GRFS_AGENT", "", 0x3),
            new ResourceListItem("DS_TYPE_IMAGE_VOLUME", "", 0x1d),
            new ResourceListItem("DS_TYPE_JET_ESE", "EXCHANGEBACKUPMETHOD", 0x10),
            new ResourceListItem("DS_TYPE_JET_ESE07", "EXCHANGEBACKUPMETHOD", 0x22),
            new ResourceListItem("DS_TYPE_JET_ESE2010", "EXCHANGEBACKUPMETHOD", 0x2e),
            new ResourceListItem("DS_TYPE_LEAF", "", 0xc),
            new ResourceListItem("DS_TYPE_LOCAL_SERVER_VOLS", "SHAREBACKUPMETHOD", 0x15),
            new ResourceListItem("DS_TYPE_LU_EDIR33", "", 0x21),
            new ResourceListItem("DS_TYPE_LU_ORACLE", "SQLBACKUPMETHOD", 0x18),
            new ResourceListItem("DS_TYPE_NAS_NDMP_GENERIC", "NETAPPBACKUPMETHOD", 0x2f),
            new ResourceListItem("DS_TYPE_NETAPP_VOLUME", "NETAPPBACKUPMETHOD", 0x20),
            new ResourceListItem("DS_TYPE_NOTES_SERVER", "LOTUSBACKUPMETHOD", 0xd),
            new ResourceListItem("DS_TYPE_NTFS", "SHAREBACKUPMETHOD", 0x1),
            new ResourceListItem("DS_TYPE_RMAN_SERVER", "RMANBACKUPMETHOD", 0xe),
            new ResourceListItem("DS_TYPE_SAP_AGENT", "SAPBACKUPMETHOD", 0x27),
            new ResourceListItem("DS_TYPE_SHADOW_COPY", "", 0x14),
            new ResourceListItem("DS_TYPE_SHAREPOINT_SERVER", "SPSBACKUPMETHOD", 0x12),
            new ResourceListItem("DS_TYPE_SHAREPOINT_V2", "SPSBACKUPMETHOD", 0x16),
            new ResourceListItem("DS_TYPE_SHAREPOINT_V3", "SPSBACKUPMETHOD", 0x23),
            new ResourceListItem("DS_TYPE_SMS_OBJECT", "NETWARE", 0x9),
            new ResourceListItem("DS_TYPE_SMS_SERVICE", "NETWARE", 0x8),
            new ResourceListItem("DS_TYPE_SMS_SMDR", "NETWARE", 0x6),
            new ResourceListItem("DS_TYPE_SMS_TSA", "NETWARE", 0x7),
            new ResourceListItem("DS_TYPE_SPN", "DEPRECATED", 0x2c),
            new ResourceListItem("DS_TYPE_SQL_SERVER", "SQLBACKUPMETHOD", 0x5),
            new ResourceListItem("DS_TYPE_SQL2_SERVER", "SQLBACKUPMETHOD", 0x11),
            new ResourceListItem("DS_TYPE_SS", "", 0x1c),
            new ResourceListItem("DS_TYPE_SYSTEM_STATE", "", 0xf),
            new ResourceListItem("DS_TYPE_UNKNOWN", "", 0x0),
            new ResourceListItem("DS_TYPE_UTILITY_PARTITION", "", 0x13),
            new ResourceListItem("DS_TYPE_VMESX", "VMESXBACKUPMETHOD", 0x2a),
            new ResourceListItem("DS_TYPE_VMWARE_VCB", "VMESXBACKUPMETHOD", 0x29),
            new ResourceListItem("DS_TYPE_VRTSRV", "", 0x28),
            new ResourceListItem("DS_TYPE_VX", "", 0x17),
            new ResourceListItem("DS_TYPE_WNET", "", 0x2),
            new ResourceListItem("DS_TYPE_XCH_MBOX", "EXCHANGEBACKUPMETHOD", 0xa)
        };
        #endregion Resource List
        

        /// <summary>
        /// Defines the list of queries 
        /// </summary>
        private static class MigQuery
        {
            /// <summary>
            /// Returns one row per task definition and joined job, since Jobs is left-joined on the
            /// job definition. A definition with two jobs comes back twice and is recorded twice,
            /// and one with no job still comes back once.
            /// </summary>
            public const string QUERY_PolicyTasks = "SELECT TaskDefinition.DefinitionName, BackupJobDefinition.SHAREBACKUPMETHOD FROM BackupJobDefinition INNER JOIN TaskDefinition ON TaskDefinition.TaskDefinitionID = BackupJobDefinition.TaskDefinitionID INNER JOIN Policy ON Policy.PolicyID = TaskDefinition.PolicyID LEFT OUTER JOIN Jobs ON  Jobs.JobDefinitionID = BackupJobDefinition.JobDefinitionID";
            // isStandAloneDupJob function
            public const string QUERY_GetAdHocStandAloneDuplicateJobs = "SELECT Jobs.JobName, Jobs.JobID, Jobs.ScriptID, Jobs.JobDefinitionID FROM Jobs INNER JOIN BEJobs ON BEJobs.BEJobID = Jobs.BEJobID WHERE 1 = 1 AND TaskTypeID = 300 AND policyID = '00000000-0000-0000-0000-000000000000' AND LinkedJobID = '00000000-0000-0000-0000-000000000000'";

            // isVerifyJob function
            public const string QUERY_GetAdHocVerifyJobs = "SELECT Jobs.JobName, Jobs.JobID, Jobs.ScriptID, Jobs.JobDefinitionID FROM Jobs INNER JOIN BEJobs ON BEJobs.BEJobID = Jobs.BEJobID WHERE 1 = 1 AND TaskTypeID = 1000 AND policyID = '00000000-0000-0000-0000-000000000000'";

            // isCatalogJob function
            public const string QUERY_GetCatalogJobs = "SELECT Jobs.JobName, Jobs.JobID, ScriptID, Jobs.JobDefinitionID FROM Jobs WHERE TaskTypeID = 400";

            // isCopyJob function
            public const string QUERY_GetCopyJobs = "SELECT Jobs.JobName, Jobs.JobID, ScriptID, Jobs.JobDefinitionID FROM Jobs WHERE TaskTypeID = 420";

            //isResourceDiscJob function
            public const string QUERY_GetResourceDiscoveryJobs = "SELECT Jobs.JobName, Jobs.JobID, ScriptID, Jobs.JobDefinitionID FROM Jobs WHERE 1 = 1 AND TaskTypeID = 100";

            // isRestoreJob function
            public const string QUERY_GetRestoreJobs = "SELECT Jobs.JobName, Jobs.JobID, ScriptID, Jobs.JobDefinitionID FROM Jobs WHERE TaskTypeID = 600";

            // isTestRunJob function
            public const string QUERY_GetTestRunJobs = "SELECT Jobs.JobName, Jobs.JobID, Jobs.ScriptID, Jobs.JobDefinitionID FROM TestRunJobInstance INNER JOIN Jobs ON Jobs.JobID = TestRunJobInstance.JobInstanceID";
            
            // is SPN Job function
            public const string QUERY_GetSPNJobs = "SELECT Jobs.JobName, Device.DeviceGuid, Jobs.JobID, Jobs.ScriptID, Jobs.JobDefinitionID FROM Jobs LEFT OUTER JOIN SetCopyJobInstance ON SetCopyJobInstance.JobInstanceID = Jobs.JobID LEFT OUTER JOIN SetCopyJobDefinition ON SetCopyJobDefinition.JobDefinitionID = Jobs.JobDefinitionID INNER JOIN Device ON Device.DeviceGuid = SetCopyJobInstance.TargetID OR Device.DeviceGuid = SetCopyJobDefinition.TargetID WHERE (SetCopyJobInstance.JobInstanceID IS NOT NULL OR SetCopyJobDefinition.JobDefinitionID IS NOT NULL)";
            
            // =fGetStorageType function 
            public const string QUERY_fGetStorageType = "SELECT DeviceID, DeviceType FROM Device WHERE DeviceGuid = '{0}'";

            /// <summary>
            /// In the _FMT queries, numeric IDs and types are placed unquoted through
            /// string.Format, while GUID and name placeholders sit inside quotes and are passed
            /// through EscapeSqlString first.
            /// </summary>
            public const string QUERY_DeviceFlagsFromDevicebyDevID_FMT = "SELECT DeviceFlags FROM Device WHERE DeviceID = {0}";

            public const string QUERY_GetBTODFeaturesByBTODID_FMT = "SELECT BackupToDiskFeatures FROM BackupToDisk WHERE BackupToDiskID = {0}";

            public const string QUERY_GetMediaTypeFromDeviceByDevID_FMT = "SELECT MediaType FROM Device WHERE DeviceID = {0}";

            /// <summary>
            /// fGetStorageType fills {0} with the drive device type and {1} with the changer's
            /// DeviceID, counting the drives that sit under that changer.
            /// </summary>
            public const string QUERY_CountDevicesbyDeviceType_FMT = "SELECT COUNT(*) FROM Device WHERE DeviceType = {0} and DeviceParentID = {1}";

            /// <summary>
            /// Returns one MediaType per drive under the changer; SqlQueryToInt keeps the last row,
            /// so with several drives the last one returned decides.
            /// </summary>
            public const string QUERY_GetMediaTypeFromDevByTypeDevID_FMT = "SELECT MediaType FROM Device WHERE DeviceType = {0} and DeviceParentID = {1}";

            public const string QUERY_GetDriveTypeFromDevByDevID_FMT = "SELECT DriveType FROM Device WHERE DeviceID = {0}";

            public const string QUERY_GetDeviceFlagsFromDevbyDevID_FMT = "SELECT DeviceFlags FROM Device WHERE DeviceID = {0}";

            /// <summary>
            /// {0} appears twice, once against ContainerGuid and once in the literal comparison
            /// with {1}; fGetStorageType fills {1} with Guid.Empty as text.
            /// </summary>
            public const string QUERY_GetBtoD_IDfromBtoDFeatures_FMT = "SELECT BackupToDiskID FROM BackupToDisk WHERE ContainerGuid = '{0}' and '{0}' <> '{1}'";

            /// <summary>
            /// Same filter as the previous query, returning the features value instead of the ID;
            /// fGetStorageType tests its top bit.
            /// </summary>
            public const string QUERY_GetBtoD_FeaturesfromBtoDFtrs_FMT = "SELECT BackupToDiskFeatures FROM BackupToDisk WHERE ContainerGuid = '{0}' and '{0}' <> '{1}'";

            /// <summary>
            /// fGetStorageType only checks whether the MediaID read here is non-zero.
            /// </summary>
            public const string QUERY_GetMediaIDfromPDIViewbyGUID_FMT = "SELECT MediaID from MediaPDI_View WHERE MediaType = 16 AND MediaGuid ='{0}'";

            /// <summary>
            /// {0} is an IN list from GetResourceTypeAsSQLInStr, for example '27 ' for
            /// DB2BACKUPMETHOD. DISTINCT keeps a job once even when its script holds several
            /// matching entries, and column 0 is the JobID, so the ID rather than the name is what
            /// gets recorded.
            /// </summary>
            public const string QUERY_GetUnSupportedJobs_FMT = "SELECT DISTINCT Jobs.JobID FROM Jobs INNER JOIN BackupScriptEntries ON BackupScriptEntries.ScriptID = Jobs.ScriptID INNER JOIN [Resource] ON [Resource].ResourceID = BackupScriptEntries.ResourceID AND [Resource].ResourceTypeID IN ({0})";

            /// <summary>
            /// isReportJobsWithBadReports function (used in combination with the other two UnsupportedReport queries
            /// </summary>
            public const string QUERY_GetUnsupportedReportJobs = "SELECT ReportID FROM Report WHERE Title IN ('Active Alerts','Active Alerts by Media Server','Application Event Log','Configuration Settings','Current Job Status','Job Distribution by Device','Machines Backed up','Missed Availability Window','Policy Jobs by Resource Summary','Policy Jobs Summary','Policy Protected Resources','Resource Backup Policy Performance','Resources Protected by Policy','Device Usage By Policy','Policy Properties','Selection Lists')";

            /// <summary>
            /// {0} is the integer ReportID; one row comes back per job instance that ran the
            /// report, so a job with several runs is recorded several times.
            /// </summary>
            public const string QUERY_GetJobInfo_FMT = "SELECT Jobs.JobName, Jobs.JobID FROM ReportJobInstance INNER JOIN Jobs ON Jobs.JobID = ReportJobInstance.JobInstanceID INNER JOIN ReportJobRun ON ReportJobRun.ReportJobID = ReportJobInstance.ReportJobID WHERE ReportJobRun.ReportID={0}";

            /// <summary>
            /// isSynthExtraJob function  (used in combination with the other two synth queries)
            /// </summary>
            public const string QUERY_GetExtraSynthJobs = "SELECT PolicyID, ShareBackupMethod, (SELECT TOP 1 METHOD.TaskDefinitionID FROM BackupJobDefinition METHOD INNER JOIN TaskDefinition METHODTASK ON METHODTASK.TaskDefinitionID = METHOD.TaskDefinitionID AND METHODTASK.PolicyID = TaskDefinition.PolicyID WHERE METHOD.ShareBackupMethod = BackupJobDefinition.ShareBackupMethod ORDER BY METHOD.TimeStamp ) as TaskDefinitionID FROM TaskDefinition INNER JOIN BackupJobDefinition ON BackupJobDefinition.TaskDefinitionID = TaskDefinition.TaskDefinitionID WHERE PolicyID IN (SELECT TaskDefinition.PolicyID FROM BackupJobDefinition INNER JOIN TaskDefinition ON TaskDefinition.TaskDefinitionID = BackupjobDefinition.TaskDefinitionID WHERE ShareBackupMethod = 11 ) AND ShareBackupMethod IN (1,4) GROUP BY PolicyID, ShareBackupMethod HAVING COUNT(*) > 1";

            /// <summary>
            /// Placeholders are {0}, the definition kept by QUERY_GetExtraSynthJobs; {1}, its
            /// policy; and {2}, the share backup method as an integer. Rows are the other
            /// definitions of that policy with the same method, once per joined job.
            /// </summary>
            public const string QUERY_GetSynthToDelete_FMT = "SELECT Jobs.JobID, TaskDefinition.TaskDefinitionID, TaskDefinition.DefinitionName FROM BackupJobDefinition INNER JOIN TaskDefinition ON TaskDefinition.TaskDefinitionID = BackupJobDefinition.TaskDefinitionID AND TaskDefinition.TaskDefinitionID <> '{0}' AND TaskDefinition.PolicyID = '{1}'LEFT OUTER JOIN Jobs ON Jobs.JobDefinitionID = BackupJobDefinition.JobDefinitionID WHERE BackupJobDefinition.ShareBackupMethod = {2}";

            /// <summary>
            /// Matches instances whose DFSR or share backup method is 5 or 6, the two values
            /// BackupMethods files under EOL for both columns.
            /// </summary>
            public const string QUERY_GetEOLJobs = "SELECT JobName, JobID FROM BackupJobInstance INNER JOIN Jobs ON Jobs.JobID = BackupJobInstance.JobInstanceID WHERE DFSRBackupMethod IN (5,6) OR SHAREBACKUPMETHOD IN (5,6)";

            /// <summary>
            /// Column 0 is DefinitionName, so FindAndWriteEntries records task definition names
            /// here rather than job names.
            /// </summary>
            public const string QUERY_UpdateEOLSnapshotProviders = "SELECT DefinitionName FROM TaskDefinition INNER JOIN BackupJobDefinition ON BackupJobDefinition.TaskDefinitionID = TaskDefinition.TaskDefinitionID WHERE SnapshotOptions IN (3,4)";

            /// <summary>
            /// Tests bit 1 of ExchangeOptions; with the left join, an instance without a Jobs row
            /// yields a null name, which DataRow ToString turns into an empty old name.
            /// </summary>
            public const string QUERY_DeleteLegacyMailboxSupport = "SELECT Jobs.JobName FROM BackupJobInstance LEFT OUTER JOIN Jobs ON Jobs.JobID = BackupJobInstance.JobInstanceID WHERE ExchangeOptions & 1 = 1";

            public const string QUERY_GetEraseJobs = "SELECT Jobs.JobName, Jobs.JobID, Jobs.ScriptID, Jobs.JobDefinitionID FROM Jobs LEFT OUTER JOIN UtilityJobInstance ON UtilityJobInstance.JobInstanceID = Jobs.JobID INNER JOIN BEJobs ON BEJobs.BEJobID = Jobs.BEJobID WHERE 1 = 1 AND TaskTypeID = 800 AND (utilityjobtype = 405 or utilityjobtype = 406)";

            /// <summary>
            /// DISTINCT covers JobName, EntryID and ScriptID together, so a job comes back once per
            /// qualifying script entry and is recorded that many times.
            /// </summary>
            public const string QUERY_DeleteFileGroups = "SELECT DISTINCT Jobs.JobName, AllJobs.EntryID, Jobs.ScriptID FROM (SELECT EntryID, ScriptID FROM BackupScriptEntries AS BackupScriptEntries_1 WHERE (PathName <> '') AND (ResourceTypeID = 17) AND (FileName <> '*.*')) AS AllJobs, Jobs WHERE ALLJobs.ScriptID = Jobs.ScriptID";

            public const string QUERY_GetSQLSnapShot = "SELECT JobName FROM BackupJobDefinition INNER JOIN Jobs ON Jobs.JobDefinitionID = BackupJobDefinition.JobDefinitionID WHERE SQLNumSnapshotsToKeep <> 1";

            /// <summary>
            /// FindSplitMultiServerScripts reads ScriptID and ScriptName from these rows, one per
            /// script other than the all-zero ID.
            /// </summary>
            public const string QUERY_SplitAllMultiServerScripts = "SELECT ScriptID, ScriptName from dbo.scripts where scriptid<>'00000000-0000-0000-0000-000000000000'";

            /// <summary>
            /// The column order ResourceID, Sequence, ResourceTypeID is what
            /// IsScriptWithDistrResSplitNeeded reads by index 0, 1 and 2.
            /// </summary>
            public const string QUERY_SplitScript_FMT = "SELECT ResourceID,Sequence, ResourceTypeID from dbo.[backupScriptEntries] where scriptid='{0}'";


            /// <summary>
            /// ServerID and ServerName come from two separate queries per entry; SqlQueryToString
            /// returns an empty string for a resource that is not found.
            /// </summary>
            public const string QUERY_ServerIDFromResource_FMT = "SELECT ServerID from dbo.[resource] where ResourceID='{0}'";

            public const string QUERY_ServerNameFromResource_FMT = "SELECT ServerName from dbo.[resource] where ResourceID='{0}'";

            /// <summary>
            /// The C# literal places two backslashes before the name, so a resource ServerName of
            /// SRV1 is compared with \\SRV1 in SharePointFarmServer.
            /// </summary>
            public const string QUERY_FarmID_FMT = "SELECT FarmID from dbo.[SharePointFarmServer] where ServerName='\\\\{0}'";

            /// <summary>
            /// {1} is the resource type ID, unquoted; the result is the highest Sequence among that
            /// script's entries of that type.
            /// </summary>
            public const string QUERY_MaxSequence_FMT = "SELECT Max(Sequence) from dbo.[backupScriptEntries] where scriptid='{0}' and ResourceTypeID={1}";

            
            // Split All Jobs With OneTimeOption queries
            public const string QUERY_CountOfJobsbyScriptID_FMT = "SELECT count(*) from dbo.jobs where scriptid='{0}'";
            /// <summary>
            /// The column order JobID, JobName, TaskDefinitionID, ScheduleID, BEJobID matches the
            /// indexes 0 to 4 read in mig_SplitAllJobsWithOneTimeOption.
            /// </summary>
            public const string QUERY_JobsByScriptID_FMT = "SELECT JobID, JobName, TaskDefinitionID, ScheduleID, BEJobID from dbo.jobs where scriptid='{0}'";
            /// <summary>
            /// Both placeholders take the same value: the old script ID is compared with the
            /// association's ScriptID and with its SolutionID.
            /// </summary>
            public const string QUERY_GetOldPolicyID_FMT = "SELECT P.PolicyID from dbo.Policy P, dbo.PolicyScriptAssociation PS where PS.ScriptID='{0}' and P.PolicyID=PS.PolicyID and PS.SolutionID='{0}'";
            public const string QUERY_GetOldPolicyName_FMT = "SELECT PolicyName from dbo.Policy where PolicyID='{0}'";
            public const string QUERY_GetOldPolicyIDFromPSA_FMT = "SELECT PolicyID from dbo.PolicyScriptAssociation where scriptid='{0}'";
            /// <summary>
            /// Returns TaskDefinitionID, DefinitionName and ScheduleID rows rather than a count;
            /// mig_CreateNewPolicyJobsForSplitPolicyJob reads the first two by index.
            /// </summary>
            public const string QUERY_GetTaskDefPolicyCountByPolID = "SELECT TaskDefinitionID,DefinitionName, ScheduleID from dbo.[TaskDefinition] where PolicyID='{0}'";
            /// <summary>
            /// This query and the next return one column each and are read through
            /// SqlQueryToString. A definition with several jobs is therefore reduced to the last
            /// non-empty value of each, taken from separate queries with no ORDER BY.
            /// </summary>
            public const string QUERY_GetJobIDfromJobsByTaskDefID = "SELECT JobID from dbo.[Jobs] where Taskdefinitionid='{0}'";
            public const string QUERY_GetJobNamefromJobsByTaskDefID = "SELECT JobName from dbo.[Jobs] where Taskdefinitionid='{0}'";

            /// <summary>
            /// Same text as the query GetMigInfo builds inline for SHAREPOINT_LOG.
            /// </summary>
            public const string QUERY_SharePointLogJobs = "SELECT Jobs.JobName, Jobs.JobID FROM Jobs INNER JOIN BackupScriptEntries ON BackupScriptEntries.ScriptID = Jobs.ScriptID LEFT OUTER JOIN BackupJobDefinition ON BackupJobDefinition.JobDefinitionID = Jobs.JobDefinitionID LEFT OUTER JOIN BackupJobInstance ON BackupJobInstance.JobInstanceID = Jobs.JobID INNER JOIN [Resource] ON [Resource].ResourceID = BackupScriptEntries.ResourceID AND [Resource].ResourceTypeID IN ({0}) WHERE BackupJobDefinition.SPSBackupMethod = 1 OR BackupJobInstance.SPSBackupMethod = 1";

        }


        #region JobInfo Structs

        // Used to save off info about deleted jobs
        internal struct ServerScriptListType
        {
            internal string sOldScriptId;
            internal string sResourceID;
            internal string sServerID;
            internal string sServerName;
            internal Int32 iSequence;
            /// <summary>
            /// Number of this script's resources seen on this server: set to 1 when the entry is
            /// added and raised by one for each later resource on the same ServerID.
            /// </summary>
            internal Int32 iCounts;
            internal Int32 iServerFlag;

            /// <summary>
            /// iCounts starts at 0 here; IsScriptWithDistrResSplitNeeded sets it to 1 before adding
            /// the entry to the list.
            /// </summary>
            internal ServerScriptListType(string oldScriptId, string ResourceID, string ServerID, string ServerName, Int32 Sequence)
            {
                this.sOldScriptId = oldScriptId;
                this.sResourceID = ResourceID;
                this.sServerID = ServerID;
                this.sServerName = ServerName;
                this.iSequence = Sequence;
                this.iCounts = 0;
                this.iServerFlag = 0;
            }
        }

        internal struct Mig_DistResType
        {
            /// <summary>
            /// One entry per script and distributed resource type, looked up by sScriptID and
            /// iResourceTypeID together; sServerID, sResourceID and the other fields come from the
            /// first entry of that type.
            /// </summary>
            internal string sServerID;
            internal string sScriptID;
            internal string sResourceID;
            /// <summary>
            /// Set only for the DS_TYPE_SHAREPOINT_* types, to the farm of the first entry's
            /// server, or to the all-zero GUID text when none is found; empty for the other
            /// distributed types.
            /// </summary>
            internal string sFarmID;
            internal Int32 iResourceTypeID;
            /// <summary>
            /// Starts as the first entry's Sequence; for the farm types it is then replaced by the
            /// script's highest Sequence of that type.
            /// </summary>
            internal Int32 iSequence;

            internal Mig_DistResType(string ServerID, string ScriptID, string ResourceID, string FarmID, Int32 ResourceTypeID, Int32 Sequence)
            {
                this.sServerID = ServerID;
                this.sScriptID = ScriptID;
                this.sResourceID = ResourceID;
                this.sFarmID = FarmID;
                this.iResourceTypeID = ResourceTypeID;
                this.iSequence = Sequence;
            }
        }

        internal struct Mig_NewSplitScriptsType
        {
            /// <summary>
            /// One planned script per server of a script that needs splitting.
            /// mig_SplitAScriptWithDistRes leaves sNewScriptId empty, and
            /// mig_SplitAllJobsWithOneTimeOption reads sOldScriptId and sServerName to find and
            /// rename the jobs.
            /// </summary>
            internal string sOldScriptId;
            internal string sNewScriptId;
            internal string sNewScriptName;
            internal string sServerName;


            internal Mig_NewSplitScriptsType(string OldScriptID, string NewScriptId, string NewScriptName, string ServerName)
            {
                this.sOldScriptId = OldScriptID;
                this.sNewScriptId = NewScriptId;
                this.sNewScriptName = NewScriptName;
                this.sServerName = ServerName;
            }
        }

        internal struct ProcessedPolicyType
        {
            /// <summary>
            /// Marks a policy whose first split job has been handled for a server within one
            /// planned script, so later jobs of that policy can take the renaming path instead.
            /// </summary>
            internal string sPolicyId;
            internal string sServerName;


            internal ProcessedPolicyType(string PolicyId, string ServerName)
            {
                this.sPolicyId = PolicyId;
                this.sServerName = ServerName;

            }
        }

        internal struct Mig_BENameCountType
        {
            /// <summary>
            /// mig_BENameCount holds one of these in a field, so increments made by
            /// mig_getCountForBEName persist across calls until InitLists replaces it.
            /// </summary>
            internal string sJobType;
            internal Int32 iJobCount;
            internal Int32 iTaskDefCount;
            internal Int32 iScriptCount;
            internal Int32 iPolicyCount;


            /// <summary>
            /// All four counters start at 0, so the first number handed out for each kind is 0001.
            /// </summary>
            internal Mig_BENameCountType(string JobType)
            {
                this.sJobType = JobType;
                this.iJobCount = 0;
                this.iTaskDefCount = 0;
                this.iScriptCount = 0;
                this.iPolicyCount = 0;

            }
        }

        internal struct Mig_SplitJobInfoType
        {
            /// <summary>
            /// Planned rename for one job of a split script; iDeleteFlag is 1 for the first record
            /// of an old job ID and 0 for every later record of the same ID.
            /// </summary>
            internal string sOldJobId;
            internal string sOldJobName;
            internal string sNewJobName;
            internal string sOldScriptID;
            internal string sNewScriptID;
            internal Int32 iDeleteFlag;


            internal Mig_SplitJobInfoType(string OldJobId, string OldJobName, string NewJobName, string OldScriptId, string newScriptID, Int32 DeleteFlag)
            {
                this.sOldJobId = OldJobId;
                this.sOldJobName = OldJobName;
                this.sNewJobName = NewJobName;
                this.sOldScriptID = OldScriptId;
                this.sNewScriptID = newScriptID;
                this.iDeleteFlag = DeleteFlag;

            }
        }
        #endregion        


        #region Fields
        /// <summary>
        /// Destination handle: every error log entry and every migration-table insert in this class
        /// is written here.
        /// </summary>
        Db _BrileRoDb;
        /// <summary>
        /// Source database that all queries in this class read from; Run sets it before GetMigInfo
        /// starts.
        /// </summary>
        BEDB_Common _BEDatabase;
        /// <summary>
        /// These stay null until InitLists runs, so the methods that use them must run through
        /// GetMigInfo or after InitLists. Within one run they keep entries from all scripts, and
        /// later steps read what earlier ones left.
        /// </summary>
        internal List<ServerScriptListType> mig_ServerScriptList = null;
        internal List<Mig_DistResType> mig_DistRes = null;
        internal List<Mig_NewSplitScriptsType> mig_NewSplitScripts = null;
        internal Mig_BENameCountType mig_BENameCount;
        internal List<Mig_SplitJobInfoType> mig_SplitJobInfo = null;



        #endregion

        #region Methods

        #region Run command

        /// <summary>
        /// This overload does no work and reports Skipped; the checks run only through the overload
        /// that receives both databases.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            return SdCmdTbl.Status.Skipped;
        }

        /// <summary>
        /// Exceptions that GetMigInfo lets through are logged as an error entry instead of reaching
        /// the caller.
        /// </summary>
        public override void Run(Alvovio.Diag.Framework.Db db, BEDB_Common BEDatbase)
        {
            // Stored before the try so the catch can log through it even when the later setup
            // throws.
            _BrileRoDb = db;

            try
            {
                this._BEDatabase = BEDatbase;

                GetMigInfo();
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }
        }

        #endregion

        #region internal functions
        /// <summary>
        /// The call order matters. InitLists must come first because every step adds to the lists,
        /// and FindSplitMultiServerScripts must precede mig_SplitAllJobsWithOneTimeOption, which
        /// only walks the planned scripts left in mig_NewSplitScripts. Most steps catch their own
        /// errors, so one failing step does not stop the next.
        /// </summary>
        internal void GetMigInfo()
        {
            InitLists();

            mig_FixRunOnceIncrementalsAndDifferentials();

            FindJobsNotBeingMigrated();

            FindSplitMultiServerScripts();
            mig_SplitAllJobsWithOneTimeOption();

            // The IN list comes from the three SPSBACKUPMETHOD rows of ResourceList, 0x12, 0x16
            // and 0x23, so {0} becomes '18, 22, 35 '. With no DISTINCT, a job is recorded once per
            // matching script entry.
            FindAndWriteEntries(string.Format("SELECT Jobs.JobName, Jobs.JobID FROM Jobs " +
                                                    "INNER JOIN BackupScriptEntries ON BackupScriptEntries.ScriptID = Jobs.ScriptID " +
                                                    "LEFT OUTER JOIN BackupJobDefinition ON BackupJobDefinition.JobDefinitionID = Jobs.JobDefinitionID " +
                                                    "LEFT OUTER JOIN BackupJobInstance ON BackupJobInstance.JobInstanceID = Jobs.JobID " +
                                                    "INNER JOIN [Resource] ON [Resource].ResourceID = BackupScriptEntries.ResourceID AND [Resource].ResourceTypeID IN ({0}) " +
                                                    "WHERE BackupJobDefinition.SPSBackupMethod = 1 OR BackupJobInstance.SPSBackupMethod = 1",
                                                                            GetResourceTypeAsSQLInStr(strBackupMethods.CSSHAREPOINT)), JobTypes.SHAREPOINT_LOG);

            // Clears the lists but keeps them allocated; the name counters are reset only by the
            // next InitLists.
            DeInitLists();
        }

        /// <summary>
        /// Allocates new, empty lists and a new counter struct each time, so calling it again drops
        /// anything left from a previous run.
        /// </summary>
        internal void InitLists()
        {
            mig_ServerScriptList = new List<ServerScriptListType>();
            mig_DistRes = new List<Mig_DistResType>();
            mig_NewSplitScripts = new List<Mig_NewSplitScriptsType>();
            mig_BENameCount = new Mig_BENameCountType("Backup");
            mig_SplitJobInfo = new List<Mig_SplitJobInfoType>();
        }

        /// <summary>
        /// Clear all the lists. This is called by GetMigInfo
        /// </summary>
        internal void DeInitLists()
        {
            // mig_BENameCount is a struct rather than a list and is left as it is.
            mig_ServerScriptList.Clear();
            mig_DistRes.Clear();
            mig_NewSplitScripts.Clear();
            mig_SplitJobInfo.Clear();
        }

        /// <summary>
        /// Find all jobs that are unsupported or cannot be migrated 
        /// </summary>
        internal void FindJobsNotBeingMigrated()
        {

           
            // FindAndWriteEntries and the helpers catch their own exceptions, so a failing query
            // loses only its own rows and the later checks still run. This catch mainly covers
            // errors raised outside them, such as while building an IN list in
            // mig_DeleteUnsupportedResourceJobs.
            try
            {
                
                FindAndWriteEntries(MigQuery.QUERY_GetAdHocStandAloneDuplicateJobs, JobTypes.AD_HOC_STAND_ALONE_DUPLICATE);
                FindAndWriteEntries(MigQuery.QUERY_GetAdHocVerifyJobs, JobTypes.AD_HOC_VERIFY);
                
                FindAndWriteEntries(MigQuery.QUERY_GetCatalogJobs, JobTypes.CATALOG);
                FindAndWriteEntries(MigQuery.QUERY_GetCopyJobs, JobTypes.COPY);
                FindAndWriteEntries(MigQuery.QUERY_GetResourceDiscoveryJobs, JobTypes.RESOURCE_DISCOVERY);
                FindAndWriteEntries(MigQuery.QUERY_GetRestoreJobs, JobTypes.RESTORE);

                FindAndWriteEntries(MigQuery.QUERY_GetTestRunJobs, JobTypes.TEST_RUN_JOBS);

                mig_DeleteJobsTargetingSPN();
                // Each of these builds an IN list from ResourceList for its column: CSDB2 gives
                // '27 ', CSSAP gives '39 ' and CSNETWARE gives '9, 8, 6, 7 '.
                mig_DeleteUnsupportedResourceJobs(strBackupMethods.CSDB2, JobTypes.DB2_JOBS);
                mig_DeleteUnsupportedResourceJobs(strBackupMethods.CSSAP, JobTypes.SAP_JOBS);
                mig_DeleteUnsupportedResourceJobs(strBackupMethods.CSNETWARE, JobTypes.NETWARE_JOBS);

                // These two run a query per row of an outer query and record names from the inner
                // results, so they cannot go through FindAndWriteEntries.
                FindUnsupportedReportJobs();
                FindExtraSynthJobs();

                FindAndWriteEntries(MigQuery.QUERY_GetEOLJobs, JobTypes.EOL_DAILY_AND_WORKING_SET);
                
                FindAndWriteEntries(MigQuery.QUERY_UpdateEOLSnapshotProviders, JobTypes.EOL_SNAPSHOT);
                FindAndWriteEntries(MigQuery.QUERY_DeleteLegacyMailboxSupport, JobTypes.MBOX_SUPPORT);
                FindAndWriteEntries(MigQuery.QUERY_GetEraseJobs, JobTypes.ERASE_UTILITY_JOBS);
                FindAndWriteEntries(MigQuery.QUERY_DeleteFileGroups, JobTypes.FILE_GROUPS);
                FindAndWriteEntries(MigQuery.QUERY_GetSQLSnapShot, JobTypes.SAME_SELECTION_LIST);
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }

        }


        /// <summary>
        /// Finds if any scripts need to be split.
        /// </summary>
        internal void FindSplitMultiServerScripts()
        {
            // The check must run before the split for the same script, because
            // mig_SplitAScriptWithDistRes reads the mig_ServerScriptList entries that
            // IsScriptWithDistrResSplitNeeded leaves only for scripts that split. A failure of the
            // script list query ends the whole scan, while failures for one script are caught
            // inside the check.
            try
            {
                // Find if scripts have more than 1 server. If so; then add the 
                // entry into a list for overall verification
                DataTable LocalDT = Sql.ExecuteRows(this._BEDatabase, MigQuery.QUERY_SplitAllMultiServerScripts, DbException.Throw.Yes);

                string CurrDBScriptName, CurrDBScriptID;

                // Check if need to be split based on distributed resources
                foreach (DataRow id in LocalDT.Rows)
                {
                    //Get the servernames and scriptname information for each scriptID
                    CurrDBScriptID = id[0].ToString();
                    CurrDBScriptName = id[1].ToString();

                    // For each script check if split is needed
                    if (IsScriptWithDistrResSplitNeeded(CurrDBScriptID))
                        mig_SplitAScriptWithDistRes(CurrDBScriptID);
                }
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }
        }


        /// <summary>
        /// Finds any extra synthetic jobs
        /// </summary>
        internal void FindExtraSynthJobs()
        {
            // The outer query returns rows for each policy that holds a definition with share
            // backup method 11. It gives each of methods 1 and 4 that occurs more than once there,
            // with the oldest such definition by TimeStamp; the inner query lists the others, and
            // each DefinitionName is recorded. Example: three method-4 definitions in such a
            // policy give one outer row and two recorded names.
            try
            {
                DataTable DBrows = Sql.ExecuteRows(this._BEDatabase, MigQuery.QUERY_GetExtraSynthJobs, DbException.Throw.Yes);

                foreach (DataRow id in DBrows.Rows)
                {

                    // Argument order follows QUERY_GetSynthToDelete_FMT: id[2] is the kept
                    // definition, id[0] the policy and id[1] the method. A null method makes
                    // Convert.ToInt32 throw, which ends the loop through the outer catch.
                    string loopQuery = string.Format(MigQuery.QUERY_GetSynthToDelete_FMT, EscapeSqlString(id[2].ToString()), EscapeSqlString(id[0].ToString()), Convert.ToInt32(id[1]));

                    // Each outer row runs its own query, so an error for one policy ends the loop
                    // and the remaining policies are not checked.
                    DataTable SynthRows = Sql.ExecuteRows(this._BEDatabase, loopQuery, DbException.Throw.Yes);
                    foreach (DataRow synthID in SynthRows.Rows)
                        mig_SaveDeletedJobInfo(synthID[2].ToString(), string.Empty, JobTypes.EXTRA_SYNTHETIC_JOBS);
                }
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }
        }


        /// <summary>
        /// Finds any unsupported report jobs
        /// </summary>
        internal void FindUnsupportedReportJobs()
        {
            // Works in two steps: first the IDs of reports whose Title is in the fixed list, then
            // for each ID the jobs whose instances ran it. A report with no runs records nothing,
            // and a job that ran two listed reports is recorded once for each.
            try
            {
                // Get Report Jobs
                DataTable DBrows = Sql.ExecuteRows(this._BEDatabase, MigQuery.QUERY_GetUnsupportedReportJobs, DbException.Throw.Yes);

                foreach (DataRow id in DBrows.Rows)
                {
                    Int32 reportID = Convert.ToInt32(id[0]);

                    //Get the Job ID for each Report Job
                    string theQuery = string.Format(MigQuery.QUERY_GetJobInfo_FMT, reportID);

                    // An error on any report's query ends the loop through the outer catch, so
                    // later reports are not checked.
                    DataTable ReportJobRows = Sql.ExecuteRows(this._BEDatabase, theQuery, DbException.Throw.Yes);

                    //Get Job Info and write the Report job
                    foreach (DataRow jobInfo in ReportJobRows.Rows)
                    {
                        mig_SaveDeletedJobInfo(jobInfo[0].ToString(), string.Empty, JobTypes.REPORT_JOBS);
                    }
                }
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }
        }

        /// <summary>
        /// generic function to write out the selected jobs into a table so that a UI can be shown to the user
        /// </summary>
        /// <param name="csQuery"></param>
        internal void FindAndWriteEntries(string csQuery, Int32 iJobType)
        {
            // Only column 0 is used, as the old name, and the new name is always empty. A failed
            // query is logged and records nothing, while a failed insert is logged inside
            // mig_SaveDeletedJobInfo and the loop goes on with the next row.
            try
            {
                // Get required jobs
                DataTable LocalDT = Sql.ExecuteRows(this._BEDatabase, csQuery, DbException.Throw.Yes);

                // foreach loop
                foreach (DataRow id in LocalDT.Rows)
                {
                    mig_SaveDeletedJobInfo(id[0].ToString(), string.Empty, iJobType);
                }
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }
        }
        #endregion

        /// <summary>
        /// For each planned script in mig_NewSplitScripts, reads the jobs of its old script and
        /// adds Mig_SplitJobInfoType records with new names; jobs whose TaskDefinitionID is the
        /// all-zero GUID text are passed over. The first such job of a planned script sends its
        /// whole policy to mig_CreateNewPolicyJobsForSplitPolicyJob. A later job takes the naming
        /// path here when processedList already holds its policy and server.
        /// </summary>
        internal void mig_SplitAllJobsWithOneTimeOption()
        {
            try
            {
                // CurScriptID carries a policy ID from one job to the next and across planned
                // scripts, since it is declared outside the loop and never reset.
                string CurScriptID = string.Empty;

                foreach (Mig_NewSplitScriptsType id in mig_NewSplitScripts)
                {
                    // A count of 0, or -1 when the count query fails, skips this planned script.
                    Int32 RowCount = SqlQueryToInt(string.Format(MigQuery.QUERY_CountOfJobsbyScriptID_FMT, EscapeSqlString(id.sOldScriptId)));

                    if (RowCount > 0)
                    {
                        // List to hold all the policies which have been processed
                        List<ProcessedPolicyType> processedList = new List<ProcessedPolicyType>();

                        // Process selected jobs
                        DataTable DBrows = Sql.ExecuteRows(this._BEDatabase, string.Format(MigQuery.QUERY_JobsByScriptID_FMT, EscapeSqlString(id.sOldScriptId)), DbException.Throw.Yes);

                        //Iterate through the Jobs List for each script ID
                        foreach (DataRow jobInfo in DBrows.Rows)
                        {
                            string sJobID = jobInfo[0].ToString();
                            string sJobName = jobInfo[1].ToString();
                            string sTaskDefinitionID = jobInfo[2].ToString();
                            string sScheduleID = jobInfo[3].ToString();
                            string sBEJobID = jobInfo[4].ToString();

                            string newPolicyName = string.Empty;
                            string newJobName = string.Empty;

                            // The first path names the definition and the job after the server of
                            // this planned script.
                            string newDefinitionName = id.sServerName;


                            // No Policies and Jobs are already individual scripts
                            if (sTaskDefinitionID != "00000000-0000-0000-0000-000000000000")
                            {
                                // let's check if this policy has a corresponding job in each script to split 
                                // Policies can have multiple Jobs in it and we want to split this out to Individual Jobs corresponding to single scripts
                                Int32 retVal = 0;
                                // retVal counts processedList entries for this server whose policy
                                // equals the CurScriptID left by the previous job, since the
                                // reassignment below comes after this loop. processedList starts
                                // empty for each planned script, so its first qualifying job
                                // always sees 0.
                                foreach (ProcessedPolicyType id1 in processedList)
                                {
                                    if (id1.sPolicyId == CurScriptID && id1.sServerName == id.sServerName)
                                        retVal++;
                                }
                                // Reads the policy whose association has both ScriptID and
                                // SolutionID equal to the old script ID; SqlQueryToString gives an
                                // empty string when none matches.
                                CurScriptID = SqlQueryToString(string.Format(MigQuery.QUERY_GetOldPolicyID_FMT, EscapeSqlString(id.sOldScriptId)));

                                // This is the first new script for the policy split out
                                if (retVal == 0)
                                {
                                    // The recorded policy is the one found through SolutionID
                                    // above. CurScriptID is then overwritten below with the policy
                                    // found by script alone, and that later value is what the next
                                    // job compares.
                                    processedList.Add(new ProcessedPolicyType(CurScriptID, id.sServerName));

                                    //Update Policy Name
                                    string currPolicyName = SqlQueryToString(string.Format(MigQuery.QUERY_GetOldPolicyName_FMT, EscapeSqlString(CurScriptID)));
                                    // Example: policy Weekly with the policy counter at 0 gives
                                    // NewName Weekly0001.
                                    string NewName = currPolicyName + mig_getCountForBEName(BENameCountType.NAMETYPE_PolicyCount);
                                    // The server name and dot form the part cut on overflow while
                                    // NewName is kept whole, and any double backslash is then
                                    // removed, so server SRV1 with NewName Weekly0001 gives
                                    // SRV1.Weekly0001.
                                    newPolicyName = mig_GetBEName(id.sServerName + ".", NewName, BENameType.NAMEType_Policy).Replace("\\\\", string.Empty);

                                    //Get the Old Policy ID
                                    CurScriptID = SqlQueryToString(string.Format(MigQuery.QUERY_GetOldPolicyIDFromPSA_FMT, EscapeSqlString(id.sOldScriptId)));
                                    //The new job name is the server name
                                    newJobName = id.sServerName;

                                    // Handles every task definition of that policy in one call,
                                    // adding one Mig_SplitJobInfoType per definition.
                                    mig_CreateNewPolicyJobsForSplitPolicyJob(CurScriptID, id.sNewScriptId, id.sOldScriptId, newPolicyName, newDefinitionName, newJobName);
                                }
                                else
                                {
                                    // Each of these calls uses up a counter value even when the
                                    // value is not used in a name. taskDefCounter is taken but never placed
                                    // in a name.
                                    string policyCounter = mig_getCountForBEName(BENameCountType.NAMETYPE_PolicyCount);
                                    string taskDefCounter = mig_getCountForBEName(BENameCountType.NAMETYPE_TaskDefCount);
                                    string jobCounter = mig_getCountForBEName(BENameCountType.NAMETYPE_JobCount);

                                    //Update Job Name (Policy Name hardcoded to indicate job type)
                                    newPolicyName = mig_GetBEName(id.sServerName + "." + sJobName, "-Backup " + policyCounter, BENameType.NAMEType_Policy).Replace("\\\\", string.Empty);
                                    // Example: server SRV1, job Nightly and counters 0002 for the
                                    // policy and 0001 for the job give the policy name
                                    // SRV1.Nightly-Backup 0002 and the job name Nightly-Backup
                                    // Job0001SRV1.
                                    newJobName = mig_GetBEName(sJobName, "-Backup Job" + jobCounter + id.sServerName, BENameType.NAMETYPE_JobName);


                                    // Need to see if this is a delete or a save
                                    if (sScheduleID != "00000000-0000-0000-0000-000000000000")
                                    {
                                        // The flag is 1 only when no earlier record in
                                        // mig_SplitJobInfo has this old job ID, so the same job
                                        // met again for another server gets 0. The fourth argument
                                        // is column 4, the BEJobID, which lands in the
                                        // sOldScriptID field.
                                        Int32 jobRecordCount = 0;

                                        foreach (Mig_SplitJobInfoType id2 in mig_SplitJobInfo)
                                        {
                                            jobRecordCount += (id2.sOldJobId == sJobID) ? 1 : 0;
                                        }

                                        if (jobRecordCount == 0)
                                            mig_SplitJobInfo.Add(new Mig_SplitJobInfoType(sJobID,
                                                                                            sJobName,
                                                                                            newJobName,
                                                                                            jobInfo[4].ToString(),
                                                                                            id.sNewScriptId, 1));
                                        else
                                            mig_SplitJobInfo.Add(new Mig_SplitJobInfoType(sJobID,
                                                                                            sJobName,
                                                                                            newJobName,
                                                                                            jobInfo[4].ToString(),
                                                                                            id.sNewScriptId, 0));
                                    }
                                    else
                                    {
                                        // Unscheduled jobs are recorded by the same rule.
                                        Int32 jobRecordCount = 0;

                                        foreach (Mig_SplitJobInfoType id2 in mig_SplitJobInfo)
                                        {
                                            jobRecordCount += (id2.sOldJobId == sJobID) ? 1 : 0;
                                        }

                                        if (jobRecordCount == 0)
                                            mig_SplitJobInfo.Add(new Mig_SplitJobInfoType(sJobID,
                                                                                            sJobName,
                                                                                            newJobName,
                                                                                            jobInfo[4].ToString(),
                                                                                            id.sNewScriptId, 1));
                                        else
                                            mig_SplitJobInfo.Add(new Mig_SplitJobInfoType(sJobID,
                                                                                            sJobName,
                                                                                            newJobName,
                                                                                            jobInfo[4].ToString(),
                                                                                            id.sNewScriptId, 0));
                                    }

                                }
                            }
                        }
                        //Clear the processed list..
                        processedList.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }
        }

        /// <summary>
        /// For each task definition of the old policy, finds its job ID and name and builds a
        /// definition name with the next task-definition counter. It then adds a record tying the
        /// old job to the new and old script IDs. The counter advances once per definition whether
        /// or not the name ends up in the record.
        /// </summary>
        internal void mig_CreateNewPolicyJobsForSplitPolicyJob(string inOldPolicyID, string inScriptID, string inOldScriptID, string inNewPolicyName, string inNewDefinitionName, string inNewJobName)
        {
            try
            {
                // Get the corresponding Task Definitions and Job IDs within the policy
                DataTable DBrows = Sql.ExecuteRows(this._BEDatabase, string.Format(MigQuery.QUERY_GetTaskDefPolicyCountByPolID, EscapeSqlString(inOldPolicyID)), DbException.Throw.Yes);

                // Get the Job Details
                foreach (DataRow definitionInfo in DBrows.Rows)
                {
                    //Get the Job ID corresponding to this TaskDefinition
                    string oldJobID = SqlQueryToString(string.Format(MigQuery.QUERY_GetJobIDfromJobsByTaskDefID, EscapeSqlString(definitionInfo[0].ToString())));

                    // ID and name come from separate single-column queries, each reduced to its
                    // last non-empty row; a definition with no job gives empty strings for both.
                    string jobname = SqlQueryToString(string.Format(MigQuery.QUERY_GetJobNamefromJobsByTaskDefID, EscapeSqlString(definitionInfo[0].ToString())));

                    //Get the Name for the Task Definition
                    string newDefinitionName = mig_GetBEName(definitionInfo[1].ToString(), inNewDefinitionName + " " + mig_getCountForBEName(BENameCountType.NAMETYPE_TaskDefCount), BENameType.NAMETYPE_DefinitionName);

                    // The definition name is the original plus the server and counter, and only
                    // the original part is cut past 127 characters; for example, definition Full,
                    // server SRV1 and counter 0001 give FullSRV1 0001.
                    Int32 count = 0;
                    foreach (Mig_SplitJobInfoType id2 in mig_SplitJobInfo)
                    {
                        count += (id2.sOldJobId == oldJobID) ? 1 : 0;
                    }

                    // The first record of an old job ID gets flag 1 and the job name inNewJobName
                    // plus the definition name, e.g. SRV1FullSRV1 0001; later records for that ID
                    // get flag 0 and inNewJobName alone. Definitions with no job all share the
                    // empty ID, so only the first of them gets flag 1.
                    if (count == 0)
                        mig_SplitJobInfo.Add(new Mig_SplitJobInfoType(oldJobID,
                                                                       jobname,
                                                                       inNewJobName + newDefinitionName,
                                                                       inOldScriptID,
                                                                       inScriptID,
                                                                       1));

                    else
                        mig_SplitJobInfo.Add(new Mig_SplitJobInfoType(oldJobID,
                                                                       jobname,
                                                                       inNewJobName,
                                                                       inOldScriptID,
                                                                       inScriptID,
                                                                       0));
                }
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }
        }

        /// <summary>
        /// Adds one planned script per server entry that IsScriptWithDistrResSplitNeeded left for
        /// this script. mig_DistRes entries add none, so a script on one server with distributed
        /// resources yields a single planned script. The new ID stays empty, and the name is the
        /// old script ID followed by -Backup and a space.
        /// </summary>
        internal void mig_SplitAScriptWithDistRes(string inScriptID)
        {
            foreach (ServerScriptListType id in mig_ServerScriptList)
            {
                if (id.sOldScriptId == inScriptID)
                {
                    mig_NewSplitScripts.Add(new Mig_NewSplitScriptsType(id.sOldScriptId, 
                                                                        string.Empty, 
                                                                        mig_GetBEName(inScriptID, "-Backup ", BENameType.NAMETYPE_ScriptName), 
                                                                        id.sServerName));
                }
            }
        }

        /// <summary>
        /// Records policy task definitions whose share backup method is incremental or
        /// differential, matched against BackupMethods by category. A definition that cannot
        /// convert its method value throws past the inner catch and ends the whole scan. A value
        /// missing from BackupMethods skips only its own row.
        /// </summary>
        internal void mig_FixRunOnceIncrementalsAndDifferentials()
        {
            try
            {
                DataTable DBrows = Sql.ExecuteRows(this._BEDatabase, MigQuery.QUERY_PolicyTasks, DbException.Throw.Yes);

                foreach (DataRow id in DBrows.Rows)
                {
                    string definitionName = id[0].ToString(); 

                    string shareBackupMethod = id[1].ToString();
                    Int32 iBackupMethod = -1;
                    // An empty or null column reaches Convert.ToInt32 as an empty string, which
                    // throws FormatException and ends the scan through the outer catch.
                    Int32 iShareBackupMethod = Convert.ToInt32(shareBackupMethod);

                    try
                    {
                        // Example: value 4 is found at index 42, whose category is INCR, so the
                        // definition is recorded; 7 is FULL and 5 is EOL, so neither is recorded.
                        iBackupMethod = GetBackupMethodIndexbyColVal(strBackupMethods.STR_SHAREBACKUP, iShareBackupMethod);

                        if (iBackupMethod < 0)
                        {
                            continue;
                        }

                        if (BackupMethods[iBackupMethod].Category.ToLower() == strBackupMethods.STR_METHOD_INCR.ToLower() || 
                            BackupMethods[iBackupMethod].Category.ToLower() == strBackupMethods.STR_METHOD_DIFF.ToLower())
                        {
                            mig_SaveDeletedJobInfo(definitionName, string.Empty, JobTypes.RUNONCE_INCR_DIFF);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
                        // break stops the scan of all remaining definitions after an error in this
                        // row, not only this row.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the policy task query itself, and conversion errors from any row,
                // end up here.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }
        }


        #region structures and support functions for splitting multi-selection scripts

        /// <summary>
        /// Reads the script's entries and groups them into two lists. Ordinary resources go by
        /// server into mig_ServerScriptList; types accepted by mig_IsSharePointFarm,
        /// mig_IsEnterpriseVault or mig_IsNDMP go by type into mig_DistRes. A split is needed when
        /// the script has entries on two or more servers, or on one server plus any distributed
        /// type; otherwise its single server entry is removed. An exception before the decision
        /// leaves the result false, and entries already added stay in the lists.
        /// </summary>
        internal bool IsScriptWithDistrResSplitNeeded(string inScriptID)
        {
            bool splitNeeded = false;

            try
            {
                // Get required jobs
                DataTable LocalDT = Sql.ExecuteRows(this._BEDatabase, string.Format(MigQuery.QUERY_SplitScript_FMT,
                                                                    EscapeSqlString(inScriptID)), DbException.Throw.Yes);

                // Iterate through backup script entries for each server
                foreach (DataRow id in LocalDT.Rows)
                {
                    // resourceId holds column 2, the ResourceTypeID, and that is what the three
                    // type tests and the mig_DistRes key use.
                    Int32 resourceId = Convert.ToInt32(id[2]);

                    //Get the servernames and scriptname information for each scriptID
                    var mig_ServerScriptInfo = new ServerScriptListType(inScriptID,
                                                                id[0].ToString(),
                                                                SqlQueryToString(string.Format(MigQuery.QUERY_ServerIDFromResource_FMT,
                                                                                    EscapeSqlString(id[0].ToString()))),
                                                                SqlQueryToString(string.Format(MigQuery.QUERY_ServerNameFromResource_FMT,
                                                                                    EscapeSqlString(id[0].ToString()))),
                                                                Convert.ToInt32(id[1]));

                    // Entries whose ResourceID is the all-zero GUID text go into neither list.
                    if (mig_ServerScriptInfo.sResourceID != "00000000-0000-0000-0000-000000000000")
                    {
                        //For sharepoint Farm type Scripts check for servers within the same farm
                        if (!(mig_IsSharePointFarm(resourceId) || mig_IsEnterpriseVault(resourceId) || mig_IsNDMP(resourceId)))
                        {
                            // Find if same server name difference is because of sequence number..If so;
                            //update the sequence number to be the max of the existing sequence number 
                            bool bFound = false;
                            // Servers are matched by ServerID within the same script; names are
                            // not compared, so two resources with one ServerID count as one
                            // server.
                            for (int x = 0; x < mig_ServerScriptList.Count; x++)
                            {
                                ServerScriptListType parsedID1 = mig_ServerScriptList[x];

                                if ((parsedID1.sOldScriptId == mig_ServerScriptInfo.sOldScriptId) &&
                                    (parsedID1.sServerID == mig_ServerScriptInfo.sServerID))                                                                                   
                                {              

                                    if (parsedID1.iCounts != 0)
                                    {
                                        parsedID1.iCounts = parsedID1.iCounts + 1;
                                        // The list holds struct copies, so the raised count must
                                        // be written back by index; changing parsedID1 alone would
                                        // leave the list unchanged.
                                        mig_ServerScriptList[x] = parsedID1;                                        
                                    }
                                    else
                                    {
                                        mig_ServerScriptInfo.iCounts = 1;
                                        mig_ServerScriptList.Add(mig_ServerScriptInfo);                                        
                                    }
                                    bFound = true;
                                    break;
                                }
                            }
                            // A server not seen yet for this script gets its own entry with
                            // iCounts 1; the number of such entries per script is what the
                            // decision below counts.
                            if (!bFound)
                            {
                                mig_ServerScriptInfo.iCounts = 1;
                                mig_ServerScriptList.Add(mig_ServerScriptInfo);
                            }
                        }

                        // In case of SharePoint type resources make a different list altogether..
                        // This will be used to verify if the AD_HOC & AV_FULL jobs exist for SharePoint
                        // These will have different Resource IDs to split out but should not have a server split..
                        else
                        {
                            // The first distributed resource of each type in a script seeds
                            // mig_DistRes. Later ones only update the entry that matches their
                            // own script and type.
                            if (!mig_DistRes.Exists(d => d.sScriptID == mig_ServerScriptInfo.sOldScriptId && d.iResourceTypeID == resourceId))
                            {
                                // The farm lookup runs only when the first entry of a script and
                                // type is added; the other distributed types keep an empty FarmID.
                                string FarmID = string.Empty;
                                if (mig_IsSharePointFarm(resourceId))
                                {
                                    FarmID = SqlQueryToString(string.Format(MigQuery.QUERY_FarmID_FMT,
                                                                EscapeSqlString(mig_ServerScriptInfo.sServerName)));
                                    if (string.IsNullOrEmpty(FarmID))
                                    {
                                        // An empty lookup result is replaced by the all-zero GUID
                                        // text, so farm types never store an empty FarmID.
                                        FarmID = "00000000-0000-0000-0000-000000000000";
                                    }
                                }
                                //Adding first Script Entry into Distributed Res list
                                mig_DistRes.Add(new Mig_DistResType(mig_ServerScriptInfo.sServerID,
                                                                    mig_ServerScriptInfo.sOldScriptId,
                                                                    mig_ServerScriptInfo.sResourceID,
                                                                    FarmID, resourceId,
                                                                    mig_ServerScriptInfo.iSequence));
                            }

                            // Check the Server IDs for other servers;  
                            //if Server IDs are same; just update the max sequence count for the existing server ID
                            // Otherwise; add the new resource ID as this maps to a table used for checking later on
                            if (mig_IsSharePointFarm(resourceId))
                            {
                                for (int x = 0; x < mig_DistRes.Count; x++)
                                {
                                    Mig_DistResType tempDistRes = mig_DistRes[x];

                                    if ((tempDistRes.sScriptID == mig_ServerScriptInfo.sOldScriptId) &&
                                       (tempDistRes.iResourceTypeID == resourceId))
                                    {
                                        // Stores the highest sequence for this script and resource
                                        // type.
                                        tempDistRes.iSequence = SqlQueryToInt(string.Format(MigQuery.QUERY_MaxSequence_FMT,
                                                                            EscapeSqlString(mig_ServerScriptInfo.sOldScriptId),resourceId));
                                        // Written back by index because the list holds struct
                                        // copies; this runs for every farm-type entry of the
                                        // script, and a failed max query stores -1.
                                        mig_DistRes[x] = tempDistRes;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // iRows counts this script's server entries, and iDistResRows is 1 when
                // mig_DistRes has any entry for it. Examples: volumes on SRV1 and SRV2 give two
                // entries and a split; two volumes on SRV1 give one entry with iCounts 2 and no
                // split. One SRV1 volume plus a DS_TYPE_SHAREPOINT_V3 resource gives a split, and
                // distributed resources alone give no server entry and no split.
                int iRows = 0;
                {
                    int iDistResRows = 0;
                    foreach (Mig_DistResType id in mig_DistRes)
                    {
                        // A single matching mig_DistRes entry is enough, so the scan stops at the
                        // first one.
                        if (id.sScriptID == inScriptID)
                        {
                            iDistResRows = 1;
                            break;
                        }
                    }

                    // Counts only this script's entries; entries of earlier scripts that split
                    // remain in the list alongside them.
                    foreach (ServerScriptListType id in mig_ServerScriptList)
                    {
                        if (id.sOldScriptId == inScriptID)
                        {
                            iRows++;
                        }
                    }

                    if (iRows > 1)
                    {
                        splitNeeded = true;
                    }
                    else if (iRows == 1)
                    {
                        if (iDistResRows >= 1)
                        {
                            splitNeeded = true;
                        }
                        else
                        {
                            for (int x = 0; x < mig_ServerScriptList.Count; x++)
                            {
                                ServerScriptListType tempServerScriptList = mig_ServerScriptList[x];

                                if (tempServerScriptList.sOldScriptId == inScriptID)
                                {
                                    // Removing the lone entry keeps mig_ServerScriptList to
                                    // entries of scripts that split; mig_DistRes entries are not
                                    // removed here.
                                    mig_ServerScriptList.RemoveAt(x);
                                    splitNeeded = false;
                                    break;
                                }
                            }
                        }
                    }
                    else if (iRows <= 0)
                    {
                        splitNeeded = false;
                    }
                }
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }
            return splitNeeded;
        }
        #endregion


        /// <summary>
        /// Function to create new names based on width of column in a table
        /// </summary>
        /// <param name="OrigJobName"></param>
        /// <param name="serverName"></param>
        /// <param name="nameType"></param>
        /// <returns></returns>
        internal string mig_GetBEName(string OrigJobName, string serverName, Int32 nameType)
        {
            // The second argument is always appended whole and only the first is shortened. For
            // example, a 120-character policy prefix with a 10-character suffix sums to 130, so
            // Remove(117) keeps 117 characters and the result is 127 long. A suffix longer than
            // the kept length gives Remove a negative index, which throws
            // ArgumentOutOfRangeException, and an unknown nameType returns an empty string.
            string newName = string.Empty;
            const Int32 MaxIdLen = 255;                                        // Size of the ID field in DB
            const Int32 MaxDefNameLen = 255;

            switch (nameType)
            {
                case (Int32)BENameType.NAMEType_Policy:
                    {
                        newName = ((OrigJobName.Length + serverName.Length) > 127
                                                  ? OrigJobName.Remove(127 - serverName.Length) + serverName
                                                  : OrigJobName + serverName);
                        break;
                    }
                case (Int32)BENameType.NAMETYPE_JobName:
                    {
                        newName = ((OrigJobName.Length + serverName.Length) > MaxIdLen
                                                  ? OrigJobName.Remove(MaxIdLen - serverName.Length) + serverName
                                                  : OrigJobName + serverName);
                        break;
                    }
                case (Int32)BENameType.NAMETYPE_DefinitionName:
                    {
                        newName = ((OrigJobName.Length + serverName.Length) > 127
                                                  ? OrigJobName.Remove(126 - serverName.Length) + serverName
                                                  : OrigJobName + serverName);
                        break;
                    }
                case (Int32)BENameType.NAMETYPE_ScriptName:
                    {
                        newName = ((OrigJobName.Length + serverName.Length) > MaxDefNameLen
                                                  ? OrigJobName.Remove(MaxDefNameLen - serverName.Length) + serverName
                                                  : OrigJobName + serverName);
                        break;
                    }
            }

            return newName;
        }

        /// <summary>
        /// Advances the chosen counter and returns it zero-padded to four digits. An unknown
        /// nameType advances nothing and returns 0000, and every call uses up a number even when
        /// the caller drops it.
        /// </summary>
        internal string mig_getCountForBEName( Int32 nameType )
        {
            string Counter = string.Empty;
            Int32 iCount = 0;

            iCount = 0;
            switch (nameType)
            {
                case (Int32)BENameCountType.NAMETYPE_JobCount:
                    {
                        mig_BENameCount.iJobCount++;
                        iCount = mig_BENameCount.iJobCount;
                        break;
                    }
                case (Int32)BENameCountType.NAMETYPE_TaskDefCount:
                    {
                        mig_BENameCount.iTaskDefCount++;
                        iCount = mig_BENameCount.iTaskDefCount;
                        break;
                    }
                case (Int32)BENameCountType.NAMETYPE_ScriptCount:
                    {
                        mig_BENameCount.iScriptCount++;
                        iCount = mig_BENameCount.iScriptCount;
                        break;
                    }
                case (Int32)BENameCountType.NAMETYPE_PolicyCount:
                    {
                        mig_BENameCount.iPolicyCount++;
                        iCount = mig_BENameCount.iPolicyCount;
                        break;
                    }
            }

            // Examples: 1 gives 0001, 42 gives 0042 and 999 gives 0999; from 1000 on, the number
            // is written unpadded, e.g. 12345.
            if (iCount < 10)
            {
                Counter = "000" + iCount;
            }
            else if (iCount < 100)
            {
                Counter = "00" + iCount;
            }
            else if (iCount < 1000)
            {
                Counter = "0" + iCount;
            }
            else
                Counter = iCount.ToString();

            return Counter;
        }

        /// <summary>
        /// Examines the Resource Type passed and returns true if it is a SharePoint type resource
        /// </summary>
        /// <param name="ResourceTypeID"></param>
        /// <returns></returns>
        internal bool mig_IsSharePointFarm(Int32 ResourceTypeID)
        {
            // 18, 22 and 35 are 0x12, 0x16 and 0x23, the three DS_TYPE_SHAREPOINT_* rows of
            // ResourceList. IsScriptWithDistrResSplitNeeded uses this test to route entries to
            // mig_DistRes and to choose the farm lookup and sequence update.
            switch (ResourceTypeID)
            {
                case 18:    // DS_TYPE_SHAREPOINT_SERVER
                case 22:    // DS_TYPE_SHAREPOINT_V2
                case 35:    // DS_TYPE_SHAREPOINT_V3
                    {
                        return true;
                    }

                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Examines the Resource Type passed and returns true for Enterprise Vault resource
        /// </summary>
        /// <param name="ResourceTypeID"></param>
        /// <returns></returns>
        internal bool mig_IsEnterpriseVault(Int32 ResourceTypeID)
        {
            // 37 is 0x25, DS_TYPE_EV; DS_TYPE_EV_BEAO at 0x2b does not match, so its resources are
            // grouped by server.
            switch(ResourceTypeID)
            {
                case 37:    // DS_TYPE_EV
                    return true;
                default :
                    return false;
            }
        }

        /// <summary>
        /// Examines the Resource Type passed and returns true for NDMP type resource
        /// </summary>
        /// <param name="ResourceTypeID"></param>
        /// <returns></returns>
        internal bool mig_IsNDMP(Int32 ResourceTypeID)
        {
            // 47, 36 and 32 are 0x2f, 0x24 and 0x20 in ResourceList; resources of these types go
            // to mig_DistRes with no farm lookup or sequence update.
            switch (ResourceTypeID)
            {
                case 47:    // DS_TYPE_NAS_NDMP_GENERIC
                case 36:    // DS_TYPE_EMC_CELERRA
                case 32:    // DS_TYPE_NETAPP_VOLUME
                    return true;
                default :
                    return false;
            }
        }

        
        /// <summary>
        /// Common routine to write into the Job Info based on Jobtype
        /// </summary>
        /// <param name="inOldJobName"></param>
        /// <param name="inNewJobName"></param>
        /// <param name="inJobType"></param>
        internal void mig_SaveDeletedJobInfo(string inOldJobName, string inNewJobName, Int32 inJobType)
        {
            // All recorded findings go through here, each as one row inserted through _BrileRoDb:
            // new name, old name, and the job type both as an integer and as its decimal text,
            // e.g. 702 and "702". Each insert stands alone, so a failure is logged and the
            // caller's loop goes on; nothing here removes duplicates.
            try
            {
                Sql<BEDB_BE2012MigTbl> sql = new Sql<BEDB_BE2012MigTbl>(this._BrileRoDb);
                sql.AddField(BEDB_BE2012MigTbl.BE2012Mig_New_Name, inNewJobName);
                sql.AddField(BEDB_BE2012MigTbl.BE2012Mig_Old_Name, inOldJobName);
                sql.AddField(BEDB_BE2012MigTbl.BE2012Mig_Job_TypeInt, inJobType);
                sql.AddField(BEDB_BE2012MigTbl.BE2012Mig_Job_TypeStr, inJobType.ToString());
                // DbException.Throw.Yes makes a failed insert throw, which is what lets the catch
                // below log it.
                sql.Insert(DbException.Throw.Yes);
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);                
            }
        }

        /// <summary>
        /// Spn Jobs should be marked; so that unsupported SPN jobs can be deleted
        /// </summary>
        internal void mig_DeleteJobsTargetingSPN()
        {
            // Column 1 of each row is the target DeviceGuid passed to fGetStorageType, and only a
            // result of 16 records the job name. In fGetStorageType, 16 comes only from a
            // DEVICE_TYPE_BACKUP_TO_DISK device whose DeviceFlags has bit 0x100000 set.
            try
            {
                // Get required jobs
                DataTable DBrows = Sql.ExecuteRows(this._BEDatabase, MigQuery.QUERY_GetSPNJobs, DbException.Throw.Yes);

                // foreach loop
                foreach (DataRow id in DBrows.Rows)
                {
                    Int64 storageType = fGetStorageType(id[1].ToString());

                    if (storageType == 16)
                    {
                        mig_SaveDeletedJobInfo(id[0].ToString(), string.Empty, JobTypes.SPN_JOBS);
                    }
                }
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }
        }

        /// <summary>
        /// Deletes the Jobs targeting unsupported resources
        /// </summary>
        /// <param name="ColumnName"></param>
        /// <param name="JobType"></param>
        internal void mig_DeleteUnsupportedResourceJobs(string ColumnName, Int32 JobType)
        {
            // ColumnName selects ResourceList rows; a column with no rows gives the list '0',
            // which matches only resource type 0.
            string loopQuery = string.Format(MigQuery.QUERY_GetUnSupportedJobs_FMT ,GetResourceTypeAsSQLInStr(ColumnName));
            
            //Find all jobs using the unsupported resources
            FindAndWriteEntries(loopQuery, JobType);
        }

        /// <summary>
        /// Helper function to convert all the ResourceIds to a format usuable in SQL statements
        /// </summary>
        /// <param name="inColumnName"></param>
        /// <returns></returns>
        internal string GetResourceTypeAsSQLInStr(string inColumnName)
        {
            // Walks ResourceList in order and joins the Value of every row whose ColumnName
            // matches case-insensitively, as decimals separated by ', ' with one trailing space.
            // For CSNETWARE the first match appends 9 with no comma because both counters are 0;
            // the second sees 0 < 1 and adds ', 8', and the result ends as '9, 8, 6, 7 '. No match
            // gives '0', so the IN list is never empty.
            string csStrVal = String.Empty;
            Int32 CtrPriorIteration = 0;
            Int32 CtrCurrIteration = 0;

            foreach (ResourceListItem item in ResourceList)
            {
                // If Resourcetype has Column name SHAREPOINTMETHOD and we want to get the CSV list of Shareopoint methods
                if (item.ColumnName.ToLower() == inColumnName.ToLower())
                {
                    // If resource type is not empty, add a comma to delimit the previous ### later on
                    if (CtrPriorIteration < CtrCurrIteration)
                    {
                        csStrVal += ", ";
                        CtrPriorIteration = CtrCurrIteration;
                    }

                    // For each resource add the #
                    csStrVal += Convert.ToString(item.Value);
                    //increase the index
                    CtrCurrIteration++;
                }
            }

            // If the string contains nothing make the string evaluate to default 0 Resourcetype
            if (string.IsNullOrEmpty(csStrVal))
                csStrVal = "0";
            else
                csStrVal += " ";

            return csStrVal;
        }

        /// <summary>
        /// Needed when a sqlquery is to evaluate to an Int32.
        /// This function returns as follows:
        ///     -1      : Invalid number (no info from db)
        ///     >=0     : Valid number
        ///     -4      : Invalid number (the db contains a negative number)
        /// </summary>
        /// <param name="csInQuery"></param>
        /// <returns></returns>
        internal Int32 SqlQueryToInt(string csInQuery)
        {
            // Every row is read and the last one wins. A null column makes Convert.ToInt32 throw
            // InvalidCastException, which is logged and leaves the value from earlier rows, or -1.
            Int32 retVal = -1;
            
            try
            {
                DataTable
                 LocalDT = Sql.ExecuteRows(this._BEDatabase, csInQuery, DbException.Throw.Yes);

                foreach (DataRow id in LocalDT.Rows)
                {
                    Int32 num = Convert.ToInt32(id[0]);
                    // invalid resource #
                    if (num >= 0)
                        retVal = num;
                    else
                        retVal = -4;
                }
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }

            return retVal;
        }

        /// <summary>
        /// Returns a single string from the result of a SQLquery
        /// </summary>
        /// <param name="csInQuery"></param>
        /// <returns></returns>
        internal string SqlQueryToString(string csInQuery)
        {
            // Keeps the last non-empty column-0 value across all rows. Null columns become empty
            // strings and are skipped, so an empty result stands equally for no rows, only nulls,
            // or a failed query.
            string retsString = string.Empty;
            try
            {
                DataTable LocalDT = Sql.ExecuteRows(this._BEDatabase, csInQuery, DbException.Throw.Yes);
                
                foreach (DataRow sQueryResult in LocalDT.Rows)
                {
                    string Guid = sQueryResult[0].ToString();
                    if (!string.IsNullOrEmpty(Guid))
                    {
                        retsString = Guid;
                    }
                }
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }
            return retsString;
     }

        /// <summary>
        /// Doubles single quotes so that a value can be placed inside a quoted SQL string literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlString(string value)
        {
            // A null value is returned unchanged, and string.Format then inserts nothing for it.
            // For example, A'B becomes A''B, which the quoted placeholder reads back as A'B.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the number of rows in the result of an SQLquery
        /// </summary>
        /// <param name="csInQuery"></param>
        /// <returns></returns>
        internal Int32 SqlRowCount(string csInQuery)
        {
            // An empty result gives 0 and a failed query gives -1, so callers can tell the two
            // apart, unlike with SqlQueryToString.
            Int32 retRowCount = -1;
            try
            {
                DataTable LocalDT = Sql.ExecuteRows(this._BEDatabase, csInQuery, DbException.Throw.Yes);
                retRowCount = LocalDT.Rows.Count;
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }
            return retRowCount;
        }

        /// <summary>
        /// To determine the storage type of the device identifed by Guid
        /// </summary>
        /// <param name="theGuid"></param>
        /// <returns></returns>
        /// 
        internal Int32 fGetStorageType(string theGuid)
        {
            // Looks up the device by GUID and maps it to a numeric storage type by DeviceType,
            // reading flags, features, media or drive types with further queries. Each Device row
            // overwrites the result, so the last row decides. No row or a device type not listed
            // leaves 0, and an exception keeps whatever was set before it. The values set are 0,
            // 1, 2, 4, 8 and 16.
            Int32 iStorageType = 0;
            try
            {
                string tempQuery = string.Format(MigQuery.QUERY_fGetStorageType, EscapeSqlString(theGuid));

                DataTable LocalDT = Sql.ExecuteRows(this._BEDatabase, tempQuery, DbException.Throw.Yes);

                foreach (DataRow id in LocalDT.Rows)
                {
                    Int32 deviceType = Convert.ToInt32(id[1]);
                    Int32 deviceID = Convert.ToInt32(id[0]);

                    Int32 iFlags = 0;
                    Int32 iMType = 0;
                    Int32 iMIType = 0;
                    Int32 iDTType = 0;
                    Int32 iDeviceCount = 0;

                    // if device is not a valid device like openstorage
                    if (deviceID != 0)
                    {
                        // Backup-to-disk: DeviceFlags bit 0x100000 gives 16. Otherwise the Device
                        // ID is used as the BackupToDiskID, and the top bit of its features gives
                        // 4, else 1.
                        if (deviceType == BEDB_Common.DEVICE_TYPE_BACKUP_TO_DISK)
                        {
                            tempQuery = string.Format(MigQuery.QUERY_DeviceFlagsFromDevicebyDevID_FMT, deviceID);
                            iFlags = SqlQueryToInt(tempQuery);

                            if ((iFlags & 0x100000) == 0x100000)
                            {
                                iStorageType = 16;
                            }
                            else
                            {
                                tempQuery = string.Format(MigQuery.QUERY_GetBTODFeaturesByBTODID_FMT, deviceID);
                                iMIType = SqlQueryToInt(tempQuery);

                                // The Int32 is sign-extended to long before the mask, so any
                                // negative value has bit 0x80000000 set and gives 4.
                                if ((iMIType & 0x80000000L) == 0x80000000L)
                                {
                                    iStorageType = 4;
                                }
                                else
                                {
                                    iStorageType = 1;
                                }
                            }
                        }
                        else if (deviceType == BEDB_Common.DEVICE_TYPE_DRIVE)
                        {
                            // Drive: MediaType 10 gives 1; any other value, including -1 from an
                            // empty result, gives 2.
                            tempQuery = string.Format(MigQuery.QUERY_GetMediaTypeFromDeviceByDevID_FMT, deviceID);
                            iMType = SqlQueryToInt(tempQuery);

                            if (iMType == 10)
                                iStorageType = 1;
                            else
                                iStorageType = 2;
                        }
                        else if (deviceType == BEDB_Common.DEVICE_TYPE_CHANGER)
                        {
                            //get the count of the device with DeviceType=2 and DeviceParentID=deviceID
                            tempQuery = string.Format(MigQuery.QUERY_CountDevicesbyDeviceType_FMT, 
                                                        BEDB_Common.DEVICE_TYPE_DRIVE, deviceID);
                            // A changer with no drives keeps the current result; otherwise a
                            // drive's media type decides as for a single drive, with the last
                            // drive row winning.
                            iDeviceCount = SqlQueryToInt(tempQuery);

                            // if the device contains tape device(s)
                            if (iDeviceCount != 0)
                            {
                                tempQuery = string.Format(MigQuery.QUERY_GetMediaTypeFromDevByTypeDevID_FMT,
                                                            BEDB_Common.DEVICE_TYPE_DRIVE, deviceID);
                                iMType = SqlQueryToInt(tempQuery);

                                if (iMType == 10)
                                    iStorageType = 1;
                                else
                                    iStorageType = 2;
                            }
                        }
                        else if (deviceType == BEDB_Common.DEVICE_TYPE_DEVICE_POOL)
                        {
                            tempQuery = string.Format(MigQuery.QUERY_GetDriveTypeFromDevByDevID_FMT, deviceID);
                            // Drive types 6, 7 and 8 give 1, 4 and 2; any other value leaves the
                            // current result.
                            iDTType = SqlQueryToInt(tempQuery);

                           if (iDTType == 6)
                                iStorageType = 1;
                           else if (iDTType == 7)
                                iStorageType = 4;
                           else if (iDTType == 8)
                               iStorageType = 2;
                        }
                        else if (deviceType == BEDB_Common.DEVICE_TYPE_MACHINE)
                        {
                            tempQuery = string.Format(MigQuery.QUERY_GetDeviceFlagsFromDevbyDevID_FMT, deviceID);
                            iFlags = SqlQueryToInt(tempQuery);

                            // Machine: DeviceFlags bit 0x40 gives 8, otherwise 0.
                            if ((iFlags & 0x40) == 0x40)
                                iStorageType = 8;
                            else
                                iStorageType = 0;
                        }
                    }

                    //For Open Storage devices..This can be BTD or one of the PDIs
                    else 
                    {
                        // deviceID is reused for the BackupToDiskID found by ContainerGuid, and
                        // all three queries run. A non-zero BackupToDisk ID takes priority with
                        // the same feature-bit rule, then a non-zero MediaID gives 4, and
                        // otherwise the result stays as it was.
                        tempQuery = string.Format(MigQuery.QUERY_GetBtoD_IDfromBtoDFeatures_FMT, EscapeSqlString(theGuid),
                                                    System.Guid.Empty.ToString());
                        deviceID = SqlQueryToInt(tempQuery);

                        tempQuery = string.Format(MigQuery.QUERY_GetBtoD_FeaturesfromBtoDFtrs_FMT, EscapeSqlString(theGuid),
                                                    System.Guid.Empty.ToString());
                        iMIType = SqlQueryToInt(tempQuery);

                        tempQuery = string.Format(MigQuery.QUERY_GetMediaIDfromPDIViewbyGUID_FMT, EscapeSqlString(theGuid));
                        iMType = SqlQueryToInt(tempQuery);

                        if (deviceID != 0)
                        {
                            if ((iMIType & 0x80000000L) == 0x80000000L)
                                iStorageType = 4;
                            else
                                iStorageType = 1;
                        }
                        else if (iMType != 0)
                        {
                            iStorageType = 4;
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Exception Caught: " + ex.ToString()).Write(_BrileRoDb);
            }

            return iStorageType;
        }

        /// <summary>
        /// gets the backup method for the given Col and value
        /// if not found a -1 will be returned
        /// </summary>
        /// <param name="inColumnName"></param>
        /// <param name="inValue"></param>
        /// <returns></returns>
        internal Int32 GetBackupMethodIndexbyColVal(string inColumnName, Int32 inValue)
        {
            // Returns the index of the first row whose column matches case-insensitively and whose
            // Value equals inValue, or -1. Example: SHAREBACKUPMETHOD with 4 returns 42, since 38
            // rows precede that column's block and values 0 to 3 fill indexes 38 to 41.
            // EXCHANGEBACKUPMETHOD rows sit in two places, and both are reached because the whole
            // array is scanned.
            Int32 retIndex = -1;
            Int32 iCounter = 0;

            foreach (BackupMethodItem bkp in BackupMethods)
            {
                if (inColumnName.ToLower() == bkp.ColumnName.ToLower() && inValue == bkp.Value)
                {
                    retIndex = iCounter;
                    break;
                }
                else
                    iCounter++;
            }

            return retIndex;
        }

        #endregion


       
    }
}
