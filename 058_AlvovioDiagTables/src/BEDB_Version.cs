/*
 * Defines a typed row of BEDB_VersionTbl. Each string property is tied to one column of that table
 * through its FieldProperty attribute, and the TableRow base is parameterised with this row type
 * and the table type.
 */
namespace Alvovio.Diag.Tables
{
    using Alvovio.Diag.Framework;
    
    public class BEDB_Version : TableRow<BEDB_Version, BEDB_VersionTbl>
    {
        // Properties
        [FieldProperty(typeof(BEDB_VersionTbl), BEDB_VersionTbl.Fields.BEDB_Version_vName_LTH)]
        public string vName { get; set; }

        [FieldProperty(typeof(BEDB_VersionTbl), BEDB_VersionTbl.Fields.BEDB_Version_vNumber_LTH)]
        public string vNumber { get; set; }

        /// <summary>
        /// The date and time is kept as a string, and nothing here parses it.
        /// </summary>
        [FieldProperty(typeof(BEDB_VersionTbl), BEDB_VersionTbl.Fields.BEDB_Version_vDateTime_LTH)]
        public string vDateTime { get; set; }

        [FieldProperty(typeof(BEDB_VersionTbl), BEDB_VersionTbl.Fields.BEDB_Version_vNotes_LTH)]
        public string vNotes { get; set; }
    }
}
