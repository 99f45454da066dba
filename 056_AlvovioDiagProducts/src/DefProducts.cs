/*
 * Finds, for one product name and definition type, the directory that definitions are used from
 * and the one they are registered in. Each lookup queries its own table for a directory uid, then
 * resolves that uid to a directory object. SetDirs runs the usage lookup first and then the
 * registration lookup, each setting its own property. Product must be set before calling it,
 * because both queries filter on it.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

using SqlBool = Alvovio.Diag.Framework.SqlWhere.Operator;

namespace Alvovio.Diag.Products {
    class DefDirStatus {
    }

    public class DefProduct {

        internal IDirectoryInfo UsageDefDir { get; set; }
        internal IDirectoryInfo RegDefDir { get; set; }

        public string Product { get; set; }

        internal void SetDirs(Db db, SyvenorDefTbl.Type defType) {
            SetUsageDir(db, defType);
            SetRegDir(db, defType);

        }

        private void SetUsageDir(Db db, SyvenorDefTbl.Type defType) {
            long dirUid = 0;

            Sql<SyvenorDefUsageTbl> sqlSelect = new Sql<SyvenorDefUsageTbl>(db);
            sqlSelect.AddField(SyvenorDefUsageTbl.DirUidFK);
            sqlSelect.Where.And<int>(SyvenorDefUsageTbl.DefTypeIFK, SqlBool.Eq, (int)defType);
            // Product is compared with the Like operator rather than Eq, so wildcard characters in
            // the name widen the match. Only the single scalar the query returns is used.
            sqlSelect.Where.And<string>(SyvenorDefUsageTbl.Product_LTH, SqlBool.Like, this.Product);

            try {
                dirUid = sqlSelect.ExecuteScalar<long>();
            } catch (DbException ex) {
                throw ex;
            }

            UsageDefDir = DirectoryInfo.Lookup(db, dirUid, null);
        }

        private void SetRegDir(Db db, SyvenorDefTbl.Type defType) {
            long dirUid = 0;

            Sql<SyvenorDefRegTbl> sqlSelect = new Sql<SyvenorDefRegTbl>(db);
            sqlSelect.AddField(SyvenorDefRegTbl.DirUidFK);
            sqlSelect.Where.And<int>(SyvenorDefRegTbl.DefTypeIFK, SqlBool.Eq, (int)defType);
            sqlSelect.Where.And<string>(SyvenorDefRegTbl.Product_LTH, SqlBool.Like, this.Product);

            try {
                dirUid = sqlSelect.ExecuteScalar<long>();
            } catch (DbException ex) {
                throw ex;
            } catch (NullReferenceException ex) {
                return;
            }

            RegDefDir = DirectoryInfo.Lookup(db, dirUid, null);
        }

        /// <summary>Determine if product has multiple registrations for the same DefType</summary>
        internal List<DefProduct> DupInUsage(Db db) {
            List<DefProduct> dupsExist = new List<DefProduct>();


            return dupsExist;

        }

        private bool IsDupsInUsage(Db db) {

            Sql<SyvenorDefUsageTbl> sqlSelect = new Sql<SyvenorDefUsageTbl>(db);
            sqlSelect.AddField(SyvenorDefUsageTbl.DirUidFK);
            sqlSelect.Where.And<string>(SyvenorDefUsageTbl.Product_LTH, SqlBool.Like, this.Product);

            return true;
        }
    }
}
