/*
 * Row class for SmrLpServiceTbl that links a service key name and image path to a file id through
 * LpFileIdFK. The three-argument constructor chains to the empty default one and copies its
 * arguments unchanged into the mapped properties.
 */
using System;
using System.Data.SqlClient;
using System.Data.SQLite;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SmrLpService : TableRow<SmrLpService, SmrLpServiceTbl>
    {
        [FieldProperty(typeof(SmrLpServiceTbl), SmrLpServiceTbl.Fields.KeyName_LTH)]
        public string KeyName { get; set; }

        [FieldProperty(typeof(SmrLpServiceTbl), SmrLpServiceTbl.Fields.ImagePath_LTH)]
        public string ImagePath { get; set; }

        [FieldProperty(typeof(SmrLpServiceTbl), SmrLpServiceTbl.Fields.LpFileIdFK)]
        public Int64 LpFileIdFK { get; set; }
        
        public SmrLpService()
        {
        }

        public SmrLpService(Int64 fileId, string Key, string path)
            : this()
        {
            LpFileIdFK = fileId;
            KeyName = Key;
            ImagePath = path;
        }
    }
}
