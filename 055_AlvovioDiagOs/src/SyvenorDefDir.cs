/*
 * Holds one definition directory's database record: def type, directory kind, folder and a list of
 * per-architecture status objects tied together by a Guid. Write inserts the directory row and
 * then each status row under that Guid. Read rebuilds instances from stored rows, taking the
 * stored Guid in place of the generated one and loading the statuses by it. DeleteFromDb removes
 * the folder's file rows, the directory and status rows, and the registry and usage rows for the
 * same directory UID.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;
using Alvovio.Help.DataCollector.FileSys;

namespace Alvovio.Diag.Os
{
    public class SyvenorDefDir
    {
        #region Protected Fields

        /// <summary>
        /// The key that joins the directory row to its status rows. A new instance gets a fresh
        /// value, and Read overwrites it with the stored one.
        /// </summary>
        internal string Guid { get; set; }
        #endregion

        #region Public Properties

        public SyvenorDefDirTbl.Type Type { get; set; }

        public SyvenorDefTbl.Type DefType { get; set; }

        public List<SyvenorDefDirStatus> StatusList { get; private set; }

        public IDirectoryInfo Dir { get; set; }
        #endregion

        #region SyvenorDefDirCtr
        public SyvenorDefDir()
        {
            StatusList = new List<SyvenorDefDirStatus>();
            Guid = SdGuid.Guid();
        }
        #endregion

        #region Write Methods
        /// <summary>
        /// The directory row goes in first, then each status row with this Guid. When Dir is null
        /// the directory UID field is left out.
        /// </summary>
        public void Write(Db db)
        {
            Sql<SyvenorDefDirTbl> sql = new Sql<SyvenorDefDirTbl>(db);

            sql.AddField(SyvenorDefDirTbl.Guid, Guid);
            sql.AddField(SyvenorDefDirTbl.DefTypeIFK, (int) DefType);
            sql.AddField(SyvenorDefDirTbl.HawkingTypeI, (int)Type);
            // The enum is stored both as its number and as its name.
            sql.AddField(SyvenorDefDirTbl.HawkingType_LTH, Type.ToString());

            if (null != Dir)
                sql.AddField(SyvenorDefDirTbl.DirUidFK, Dir.UID);

            sql.Insert();

            foreach (SyvenorDefDirStatus syvenorDefDirStatus in StatusList)
            {
                syvenorDefDirStatus.Write(db, Guid);
            }
        }

        /// <summary>
        /// True when a row exists for this def type and folder UID.
        /// </summary>
        public static bool IsCollected(Db db, SyvenorDefTbl.Type type, IDirectoryInfo defFolder)
        {
            Sql<SyvenorDefDirTbl> sql = new Sql<SyvenorDefDirTbl>(db);

            sql.Where.And(SyvenorDefDirTbl.DefTypeIFK, SqlWhere.Operator.Equal, (int)type);
            sql.Where.And(SyvenorDefDirTbl.DirUidFK, SqlWhere.Operator.Equal, defFolder.UID);

            return sql.IsRowsReturned();
        }
        #endregion

        /// <summary>
        /// Returns the first status whose architecture matches, or null when there is none.
        /// </summary>
        public SyvenorDefDirStatus FindDefStatus(SdOs.OsArchitecture osArch)
        {
            int index = StatusList.FindIndex(delegate(SyvenorDefDirStatus s) { return (s.OsArch == osArch); });

            return ((index == -1) ? null : StatusList[index]);
        }
        #region Delete Methods

        /// <summary>
        /// Set by DeleteFromDb so the private delete helpers share the database. Those helpers rely
        /// on it being set first.
        /// </summary>
        Db _Db;
        /// <summary>
        /// Deletes in a fixed order: the folder and its file rows, the status and directory rows,
        /// then the registry and usage rows. It always reports the Delete status.
        /// </summary>
        public SdCmdTbl.Status DeleteFromDb(Db db)
        {
            _Db = db;
            DeleteDefDirAndFiles();
            DeleteSyvenorDefDir();
            DeleteSymDefReg();

            return Tables.SdCmdTbl.Status.Delete;
        }

        /// <summary>
        /// Dir must be set, because both the folder delete and the file-row filter use it.
        /// </summary>
        private void DeleteDefDirAndFiles()
        {
            new DirDelete(_Db).Delete(Dir);

            new Sql<SyvenorDefFileTbl>(_Db).TryDelete(
                new SqlWhere().And(SyvenorDefFileTbl.DirUidFK, SqlWhere.Operator.Equal, Dir.UID));
        }

        private void DeleteSyvenorDefDir()
        {
            // With no Guid there are no joined status rows to find, so nothing is removed here.
            if (string.IsNullOrEmpty(Guid)) return;

            // The status rows keyed by the Guid are removed before the directory row they belong
            // to.
            new Sql<SyvenorDefDirStatusTbl>(_Db).TryDelete(
                new SqlWhere().And(SyvenorDefDirStatusTbl.GuidFK, SqlWhere.Operator.Equal, Guid));

            new Sql<SyvenorDefDirTbl>(_Db).TryDelete(
                new SqlWhere().And(SyvenorDefDirTbl.Guid, SqlWhere.Operator.Equal, Guid));
        }

        private void DeleteSymDefReg()
        {
            // The registry value IDs must be read before the SyvenorDefReg rows are removed,
            // because those rows are the only link to them here.
            Sql<SyvenorDefRegTbl> sqlJoin = new Sql<SyvenorDefRegTbl>(_Db);

            sqlJoin.AddField(SyvenorDefRegTbl.RegValueIdFK);
            sqlJoin.Where.And(SyvenorDefRegTbl.DirUidFK, SqlWhere.Operator.Equal, Dir.UID);

            System.Data.DataTable dataTable = sqlJoin.ExecuteRows(0);

            foreach (System.Data.DataRow row in dataTable.Rows)
            {
                StRegValue regValue = StRegValue.Lookup(_Db, Convert.ToInt64(row.ItemArray[0]));

                // A value ID that no longer resolves is skipped.
                if (regValue != null) regValue.Delete(_Db);
            }

            new Sql<SyvenorDefRegTbl>(_Db).TryDelete(new SqlWhere().And(SyvenorDefRegTbl.DirUidFK, SqlWhere.Operator.Equal, Dir.UID));
            new Sql<SyvenorDefUsageTbl>(_Db).TryDelete(new SqlWhere().And(SyvenorDefUsageTbl.DirUidFK, SqlWhere.Operator.Equal, Dir.UID));
        }
        #endregion

        #region Read Methods
        /// <summary>
        /// Each row read becomes a SyvenorDefDir appended to subDirList. On a DbException the list
        /// keeps the entries added before the failure.
        /// </summary>
        public static void Read(Db db, SyvenorDefTbl.Type defType, List<SyvenorDefDir> subDirList)
        {
            Sql<SyvenorDefDirTbl> sql = new Sql<SyvenorDefDirTbl>(db);

            sql.AddFields(SyvenorDefDirTbl.DefTypeIFK, SyvenorDefDirTbl.Guid, SyvenorDefDirTbl.DirUidFK, SyvenorDefDirTbl.HawkingTypeI);

            try
            {
                System.Data.DataTable dataTable = sql.ExecuteRows(0);

                foreach (System.Data.DataRow row in dataTable.Rows)
                {
                    subDirList.Add(AddDefDir(db, row));
                }
            }
            catch (DbException)
            {
            }
        }

        private static SyvenorDefDir AddDefDir(Db db, System.Data.DataRow defRow)
        {
            SyvenorDefDir syvenorDefDir   = new SyvenorDefDir();

            // The column indexes follow the AddFields order in Read: def type, Guid, directory
            // UID, then directory type.
            syvenorDefDir.DefType      = SdConvert.ChangeType<SyvenorDefTbl.Type>           (defRow.ItemArray[0].ToString());
            syvenorDefDir.Guid         = defRow.ItemArray[1].ToString();
            syvenorDefDir.Dir          = DirectoryInfo.Lookup(db, SdConvert.ChangeType<long>(defRow.ItemArray[2].ToString()), null);
            syvenorDefDir.Type         = SdConvert.ChangeType<SyvenorDefDirTbl.Type>        (defRow.ItemArray[3].ToString());

            // The statuses are loaded by the Guid just read, so they attach to this instance's
            // StatusList.
            SyvenorDefDirStatus.Read(db, syvenorDefDir.Guid, syvenorDefDir.StatusList);

            return syvenorDefDir;
        }
        #endregion
    }
}
