/*
 * Row class for SmrLpTestTbl that records one test's score, name, value and result text against a
 * file id. Several rows can share a file id. LookupList(db, fileId) filters on FileIdFK and copies
 * the matching rows from the base class into a new list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SQLite;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SmrLpTest : TableRow<SmrLpTest, SmrLpTestTbl>
    {
        [FieldProperty(typeof(SmrLpTestTbl), SmrLpTestTbl.Fields.FileIdFK)]
        public Int64 FileId { get; set; }

        [FieldProperty(typeof(SmrLpTestTbl), SmrLpTestTbl.Fields.Score_LTH)]
        public int Score { get; set; }

        [FieldProperty(typeof(SmrLpTestTbl), SmrLpTestTbl.Fields.Test_LTHD)]
        public string Test { get; set; }

        [FieldProperty(typeof(SmrLpTestTbl), SmrLpTestTbl.Fields.Value_LTHD)]
        public string Value { get; set; }

        [FieldProperty(typeof(SmrLpTestTbl), SmrLpTestTbl.Fields.Result_LTHD)]
        public string Result { get; set; }

        public SmrLpTest()
        {
        }
 
        /// <summary>
        /// Unlike SmrLpService, this constructor does not chain to the default one. That
        /// constructor is empty, so nothing is skipped.
        /// </summary>
        public SmrLpTest(Int64 fileId, int score, string test, string value, string result)
        {
            FileId = fileId;
            Score = score;
            Test = test;
            Value = value;
            Result = result;
        }

        public static List<SmrLpTest> LookupList(Db db, Int64 fileId) 
        {
            SqlWhere where = new SqlWhere();
            where.And(SmrLpTestTbl.FileIdFK, SqlWhere.Operator.Equals, fileId);

            return new List<SmrLpTest>(TableRow<SmrLpTest, SmrLpTestTbl>.LookupList(db, where));
        }
    }
}
