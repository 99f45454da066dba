/*
 * Gets reputation data from the reputation service for files and either stores it on scan items or
 * writes it to the database. Collect picks the path. With scan items, it queries items that have
 * no response yet and are unsigned or appear in the process table (or all items when forced), in
 * batches of 50, and attaches each reply to its item. Without items, it reads unsigned LP files
 * and then signed process files from the database, in batches of 52, and writes each reply with
 * SmrFileRep.WriteLpRep. Progress goes to the BackgroundWorker as percentages when it reports
 * progress, otherwise to the application's progress sub-item. The class also holds row-count
 * queries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Smr
{
    public class SmrLpRep
    {
        #region  Progess Bar
        /// <summary>
        /// When set with WorkerReportsProgress true, progress is reported as percentages through
        /// _total and _count. Otherwise it goes to App.Current.ProgressSubItem.
        /// </summary>
        public BackgroundWorker BackgroundWorker { get; set; }
        private int _total;
        private int _count;

        /// <summary>
        /// Called once before each pass with that pass's file count; in worker mode it restarts at
        /// 0%.
        /// </summary>
        private void ResetProgress(int count)
        {
            if (BackgroundWorker != null && BackgroundWorker.WorkerReportsProgress)
            {
                _total = count;
                _count = 0;
                BackgroundWorker.ReportProgress(0);
            }
            else
                App.Current.ProgressSubItem.Reset(ProgressModeType.Files, "CollectingReputationInformation_LT", count);
        }

        private void IncrementProgress(string path)
        {
            if (BackgroundWorker != null && BackgroundWorker.WorkerReportsProgress)
            {
                _count++;
                // Integer percentage, e.g. 3 of 8 files gives 3*100/8 = 37; a zero total reports 0
                // instead of dividing by zero.
                BackgroundWorker.ReportProgress(_total==0 ? 0 : _count * 100 / _total);
            }
            else
                App.Current.ProgressSubItem.Increment(path, false);
        }
        #endregion

        /// <summary>
        /// The database is opened once for the whole call and disposed at the end. With force,
        /// every item is queried, even those already answered or signed good. With no items, two
        /// passes run, each resetting progress.
        /// </summary>
        public void Collect(SmrProxyConfiguration proxy_config, IEnumerable<ThreatScan.Item> files = null, bool force = false)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                if (files != null)
                {
                    List<ThreatScan.Item> repNoSigFiles = force ? new List<ThreatScan.Item>(files) : GetRepNoSig(db, files);
                    ResetProgress(repNoSigFiles.Count);
                    GetRep(db, repNoSigFiles, proxy_config);
                }
                else
                {
                    DataTable dt = GetRepNoSig(db);
                    ResetProgress(dt.Rows.Count);
                    GetRep(db, dt, proxy_config);
                    dt = GetRepProcesses(db);
                    ResetProgress(dt.Rows.Count);
                    GetRep(db, dt, proxy_config);
                }
            }
        }
        #region  GetRep
        /// <summary>
        /// Expects columns in the field order used by GetRepNoSig and GetRepProcesses: file id (a
        /// boxed long, unboxed directly), directory, file name, MD5, SHA-256. Rows missing either
        /// hash stay in the batch, so WriteRepData writes them with an empty SmrReputation.
        /// </summary>
        private void GetRep(Db db, DataTable dt, SmrProxyConfiguration proxy_config)
        {
            string path;
            int count = 0;
            SmrReputationQuery query = null;
            List<SmrFileRep> smrFileRepList = null;
            foreach (DataRow row in dt.Rows)
            {
                path = Path.Combine(row.ItemArray[1].ToString(), row.ItemArray[2].ToString());
                IncrementProgress(path);
                // A count of 0 starts a new query and list, both for the first row and after each
                // flush.
                if (count == 0)
                {
                    query = new SmrReputationQuery();
                    query.BeginQuery("<PRODUCT_SECRET_KEY>", "reputation-service.example", "Support Tool", proxy_config);
                    smrFileRepList = new List<SmrFileRep>();
                }
                SmrFileRep smrFileRep = new SmrFileRep((long)row.ItemArray[0], path, row.ItemArray[3].ToString(), row.ItemArray[4].ToString());
                if (!string.IsNullOrEmpty(smrFileRep.SHA256Hash) && !string.IsNullOrEmpty(smrFileRep.MD5Hash))
                {
                    query.AddToQuery(smrFileRep);
                }

                smrFileRepList.Add(smrFileRep);

                // Post-increment means a batch is written once 52 rows have gathered; leftovers
                // are written after the loop.
                if (count++ > 50)
                {
                    WriteRepData(db, query, smrFileRepList);
                    count = 0;
                }
            }
            if (count > 0)
            {
                WriteRepData(db, query, smrFileRepList);
            }
        }

        /// <summary>
        /// Attaches a new SmrFileRep to each item as ReputationQuery and flushes when 50 items have
        /// gathered, e.g. 120 items give batches of 50, 50 and 20. Clearing the list makes the next
        /// item start a fresh query.
        /// </summary>
        private void GetRep(Db db, List<ThreatScan.Item> files, SmrProxyConfiguration proxy_config)
        {
            SmrReputationQuery query = null;
            List<ThreatScan.Item> reputationQueries = new List<ThreatScan.Item>();
            foreach (ThreatScan.Item file in files)
            {
                IncrementProgress(file.NativePath);
                if (reputationQueries.Count == 0)
                {
                    query = new SmrReputationQuery();
                    query.BeginQuery("<PRODUCT_SECRET_KEY>", "reputation-service.example", "Support Tool", proxy_config);
                }

                file.ReputationQuery = new SmrFileRep(file.UID, file.NativePath, file.MD5, file.SHA256);

                reputationQueries.Add(file);

                // Items lacking a hash are not queried but stay in the batch, so SubmitQuery gives
                // them an empty SmrReputation.
                if (!string.IsNullOrEmpty(file.ReputationQuery.SHA256Hash) && !string.IsNullOrEmpty(file.ReputationQuery.MD5Hash))
                {
                    query.AddToQuery(file.ReputationQuery);
                }

                if (reputationQueries.Count >= 50)
                {
                    SubmitQuery(query, reputationQueries);
                    reputationQueries.Clear();
                }
            }
            if (reputationQueries.Count > 0)
            {
                SubmitQuery(query, reputationQueries);
            }
        }

        /// <summary>
        /// LP file rows joined to their file and directory, limited to files whose signature status
        /// is not SigGood. A DbException gives an empty table, so Collect goes on with zero rows.
        /// </summary>
        private DataTable GetRepNoSig(Db db)
        {
            try
            {
                Sql<SmrLpFileTbl> sql = new Sql<SmrLpFileTbl>(db);
                sql.AddFields(SmrLpFileTbl.FileIdFK, FsDirectories.Path_LTH, FsFiles.Filename_LTH, FsFiles.MD5_LTH, FsFiles.SHA256_LTH);
                sql.Join(SqlInst.JoinType.Left, FsFiles.UID, SmrLpFileTbl.FileIdFK);
                sql.Join(SqlInst.JoinType.Left, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
                sql.Where.And(FsFiles.SigStatusI, SqlWhere.Operator.NotEqual, (int)SigStatusType.SigGood);
                return sql.ExecuteRows(0);
            }
            catch (DbException) { }
            return new DataTable();
        }

        /// <summary>
        /// Keeps items with no ReputationResponse yet that are either not signed good or whose UID
        /// is in the process table. This mirrors the database path, which also covers signed
        /// process files.
        /// </summary>
        private List<ThreatScan.Item> GetRepNoSig(Db db, IEnumerable<ThreatScan.Item> files)
        {
            Set<long> processList = GetRepProcessList(db);
            List<ThreatScan.Item> repNoSigFiles = new List<ThreatScan.Item>();
            foreach (ThreatScan.Item file in files)
            {
                if (file.ReputationResponse == null && (file.sigStatus != SigStatusType.SigGood || processList.Contains(file.UID)))
                {
                    repNoSigFiles.Add(file);
                }
            }
            return repNoSigFiles;
        }

        /// <summary>
        /// Only values stored as long are kept, so other values such as DBNull are skipped;
        /// duplicates collapse in the set. DbException is not caught here.
        /// </summary>
        private Set<long> GetRepProcessList(Db db)
        {
            Set<long> processes = new Set<long>();
            Sql<ProcessTbl> sql = new Sql<ProcessTbl>(db);
            sql.AddField(ProcessTbl.FileIdFK);
            foreach (DataRow dr in sql.ExecuteRows(0).Rows)
            {
                object o = dr[0];
                if (o is long)
                {
                    processes.Add(SdConvert.ChangeType<long>(o));
                }
            }
            return processes;
        }

        /// <summary>
        /// Inner joins keep only process rows with a matching file and directory, and only SigGood
        /// files, which are the ones GetRepNoSig(db) leaves out.
        /// </summary>
        private DataTable GetRepProcesses(Db db)
        {
            try
            {
                Sql<ProcessTbl> sql = new Sql<ProcessTbl>(db);
                sql.AddFields(ProcessTbl.FileIdFK, FsDirectories.Path_LTH, FsFiles.Filename_LTH, FsFiles.MD5_LTH, FsFiles.SHA256_LTH);
                sql.Join(SqlInst.JoinType.Inner, FsFiles.UID, ProcessTbl.FileIdFK);
                sql.Join(SqlInst.JoinType.Inner, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
                sql.Where.And(FsFiles.SigStatusI, SqlWhere.Operator.Equal, (int)SigStatusType.SigGood);
                return sql.ExecuteRows(0);
            }
            catch (DbException) { }
            return new DataTable();
        }
        #endregion

        #region  GetUnSignedFileCount - get count
        /// <summary>
        /// Counts by the LP row's source status, not by file signature, while GetSignedFileCount
        /// joins files and counts SigGood signatures, so the two need not add up to the LP row
        /// total.
        /// </summary>
        public int GetUnSignedFileCount(Db db)
        {
            return FileCnt(db, SqlWhere.Operator.NotEqual, SmrLpFileTbl.StatusSourceType.Signed);
        }

        public int GetSignedFileCount(Db db)
        {
            Sql<SmrLpFileTbl> sql = new Sql<SmrLpFileTbl>(db);
            sql.Join(SqlInst.JoinType.Inner, FsFiles.UID, SmrLpFileTbl.FileIdFK);
            sql.Where.And(FsFiles.SigStatusI, SqlWhere.Operator.Equal, (int)SigStatusType.SigGood);
            return sql.RowCount();
        }

        private int FileCnt(Db db, SqlWhere.Operator whereOp, SmrLpFileTbl.StatusSourceType sourceType)
        {
            Sql<SmrLpFileTbl> sql = new Sql<SmrLpFileTbl>(db);
            sql.Where.And(SmrLpFileTbl.SourceStatusI, whereOp, (int)sourceType);
            return sql.RowCount();
        }
        #endregion

        #region  GetGoodRep - get counts
        public int GetGoodRep(Db db)
        {
            Sql<SmrLpFileTbl> sql = new Sql<SmrLpFileTbl>(db);
            sql.Where.And(SmrLpFileTbl.SourceStatusI, SqlWhere.Operator.Equal, (int)SmrLpFileTbl.StatusSourceType.Trust); // trust list
            sql.Where.And(SmrLpFileTbl.StatusI, SqlWhere.Operator.Equal, (int)SmrLpFileTbl.StatusType.Good); // rep status
            return sql.RowCount();
        }

        public int GetBadRep(Db db)
        {
            Sql<SmrLpFileTbl> sql = new Sql<SmrLpFileTbl>(db);
            sql.Where.And(SmrLpFileTbl.SourceStatusI, SqlWhere.Operator.Equal, (int)SmrLpFileTbl.StatusSourceType.Trust); // trust list
            sql.Where.And(SmrLpFileTbl.StatusI, SqlWhere.Operator.Equal, (int)SmrLpFileTbl.StatusType.Bad); // rep status
            return sql.RowCount();
        }

        public int GetInvestigated(Db db)
        {
            Sql<SmrLpFileTbl> sql = new Sql<SmrLpFileTbl>(db);
            sql.Where.Or(SmrLpFileTbl.StatusI, SqlWhere.Operator.Equal, (int)SmrLpFileTbl.StatusType.Rep);
            return sql.RowCount();
        }

        /// <summary>
        /// Counts rows with status Submitted or Rep, so it includes those GetInvestigated counts.
        /// </summary>
        public int GetSubmitted(Db db)
        {
            Sql<SmrLpFileTbl> sql = new Sql<SmrLpFileTbl>(db);
            sql.Where.Or(SmrLpFileTbl.StatusI, SqlWhere.Operator.Equal, (int)SmrLpFileTbl.StatusType.Submitted);
            sql.Where.Or(SmrLpFileTbl.StatusI, SqlWhere.Operator.Equal, (int)SmrLpFileTbl.StatusType.Rep);
            return sql.RowCount();
        }
        #endregion

        #region  SubmitQuery
        /// <summary>
        /// Waits once for the batch, then looks up each item by SHA-256 bytes. Items lacking a hash
        /// or whose lookup throws get an empty SmrReputation. A cancellation from the wait is
        /// rethrown to stop Collect. Any other failure leaves the batch's responses as they were,
        /// null for items picked by GetRepNoSig.
        /// </summary>
        private void SubmitQuery(SmrReputationQuery query, List<ThreatScan.Item> files)
        {
            query.SubmitQuery();
            try
            {
                query.WaitForResults(60000);
                foreach (ThreatScan.Item resp in files)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(resp.ReputationQuery.SHA256Hash) && !string.IsNullOrEmpty(resp.ReputationQuery.MD5Hash))
                        {
                            byte[] hashBytes = HexStrToData(resp.ReputationQuery.SHA256Hash);
                            resp.ReputationResponse = query.GetResult(hashBytes, 60000);
                        }
                        else
                        {
                            resp.ReputationResponse = new SmrReputation();
                        }
                    }
                    catch
                    {
                        resp.ReputationResponse = new SmrReputation();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same wait-then-lookup as SubmitQuery, but each result is written with WriteLpRep. A
        /// failing row skips only that row. A failing wait skips the whole batch and, unlike
        /// SubmitQuery, swallows cancellation too.
        /// </summary>
        private void WriteRepData(Db db, SmrReputationQuery query, List<SmrFileRep> smrFileRepList)
        {
            query.SubmitQuery();
            SmrReputation sr = null;
            try
            {
                query.WaitForResults(60000);
                foreach (SmrFileRep resp in smrFileRepList)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(resp.SHA256Hash) && !string.IsNullOrEmpty(resp.MD5Hash))
                        {
                            byte[] hashBytes = HexStrToData(resp.SHA256Hash);
                            sr = query.GetResult(hashBytes, 60000);
                        }
                        else
                        {
                            sr = new SmrReputation();
                        }
                        resp.WriteLpRep(db, sr);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Two hex digits per byte; an odd length gets a leading '0', e.g. "abc" becomes "0abc" and
        /// then {0x0A, 0xBC}. Null returns null, an empty string gives an empty array, and a
        /// non-hex character makes Convert.ToByte throw FormatException, which the callers catch
        /// per file.
        /// </summary>
        public static byte[] HexStrToData(string str)
        {
            if (str == null)
                return null;

            if (str.Length % 2 == 1)
                str = '0' + str;

            Byte[] bytes = new byte[str.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
        #endregion
    }
}
