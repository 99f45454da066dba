/*
 * Binds six properties to columns of SqlInstVersionEditionTbl through FieldProperty attributes: a
 * product database name, a version, an edition, a data file, an express flag and a numeric file
 * uid. It adds no methods of its own, only a parameterless constructor that calls the base one.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SqlInstVersionEdition : TableRow<SqlInstVersionEdition, SqlInstVersionEditionTbl>
    {
        [FieldProperty(typeof(SqlInstVersionEditionTbl), SqlInstVersionEditionTbl.Fields.ProductDatabaseName_LTH)]
        public String ProductDatabaseName { get; set; }
        [FieldProperty(typeof(SqlInstVersionEditionTbl), SqlInstVersionEditionTbl.Fields.SQLVersion_LTH)]
        public String SQLVersion { get; set; }
        [FieldProperty(typeof(SqlInstVersionEditionTbl), SqlInstVersionEditionTbl.Fields.SQLEdition_LTH)]
        public String SQLEdition { get; set; }
        [FieldProperty(typeof(SqlInstVersionEditionTbl), SqlInstVersionEditionTbl.Fields.SQLDatFile_LTH)]
        public String SQLDatFile { get; set; }
        [FieldProperty(typeof(SqlInstVersionEditionTbl), SqlInstVersionEditionTbl.Fields.IsExpress_LTH)]
        public Boolean IsExpress { get; set; }
        [FieldProperty(typeof(SqlInstVersionEditionTbl), SqlInstVersionEditionTbl.Fields.SQLFileUID_LTH)]
        public long SQLFileUID { get; set; }
        
        public SqlInstVersionEdition() : base()
        {
        }
    }
}
