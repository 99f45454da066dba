/*
 * Row class for SmrLpRegValueTbl that holds a single registry value id mapped to RegValueIdFK. The
 * second constructor only sets that id.
 */
using System;
using System.Data.SqlClient;
using System.Data.SQLite;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SmrLpRegValue : TableRow<SmrLpRegValue, SmrLpRegValueTbl>
    {

        [FieldProperty(typeof(SmrLpRegValueTbl), SmrLpRegValueTbl.Fields.RegValueIdFK)]
        public Int64 RegValueId { get; set; }

        public SmrLpRegValue() 
        {
        }

        public SmrLpRegValue(Int64 regValueId) 
        {
            RegValueId = regValueId;
        }
    }
}
