/*
 * Adds query helpers to FsFiles that extend a Framework.Sql. DisplayFileColumns appends file
 * version, directory path and file name columns together with the joins that supply them.
 * GetMissingFileXRefs builds its own query over another table and returns the rows whose joined
 * file has a non-zero Error_LTHD.
 */
using System.Collections.Generic;
using System.Linq;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public partial class FsFiles : Framework.Table
    {
        public static void DisplayFileColumns(Framework.Sql sql, Framework.Field onField, bool isProtected = false)
        {
            if (!isProtected)
                sql.AddFields(FsFileVersion.CompanyName_LTH, FsFileVersion.ProductName_LTH, FsFileVersion.ProductVersion_LTH, FsFileVersion.FileVersion_LTH,
                              FsFileVersion.FileDescription_LTH, FsDirectories.Path_LTH, Filename_LTH);
            else
                sql.AddFields(IsProtected_LTH, FsFileVersion.CompanyName_LTH, FsFileVersion.ProductName_LTH, FsFileVersion.ProductVersion_LTH, FsFileVersion.FileVersion_LTH,
                              FsFileVersion.FileDescription_LTH, FsDirectories.Path_LTH, Filename_LTH);
            
            // FsFiles and FsFileVersion both join on the caller's field. The FsDirectories join
            // then refers to ParentDirectory_LTH, a column that the first join brings in, so these
            // joins must stay in this order.
            sql.Join(Framework.SqlInst.JoinType.Left, UID, onField);
            sql.Join(Framework.SqlInst.JoinType.Left, FsFileVersion.FileUIDFK, onField);
            sql.Join(Framework.SqlInst.JoinType.Left, FsDirectories.UID, ParentDirectory_LTH);
        }

        internal static ICollection<T> GetMissingFileXRefs<T,U>(Framework.Db db, Framework.Field joinOnField)
            where T : Framework.TableRow<T, U>, new()
            where U : Framework.Table
        {
            Framework.Sql<U> sql = new Framework.Sql<U>(db);
            sql.Join(Framework.SqlInst.JoinType.Inner, UID, joinOnField);
            // The inner join above drops rows of U that have no matching file, and this condition
            // keeps only the files whose Error_LTHD is not 0.
            sql.Where.Or(Error_LTHD, Framework.SqlWhere.Operator.NotEqual, 0);                        
            return TableRow<T,U>.LookupList(sql);
        }

    }
}
