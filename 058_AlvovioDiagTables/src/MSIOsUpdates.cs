/*
 * Maps a row of MSIOsUpdatesTbl onto four string properties and adds a lookup that filters that
 * table by patch identifier. Each property's attribute names the table type and the column enum
 * member it stands for.
 */
using System.Linq;

using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Tables
{
    public class MSIOsUpdates : TableRow<MSIOsUpdates, MSIOsUpdatesTbl>
    {
        [FieldProperty(typeof(MSIOsUpdatesTbl), MSIOsUpdatesTbl.Fields.PatchID_LTH)]
        public string PatchID { get; set; }

        [FieldProperty(typeof(MSIOsUpdatesTbl), MSIOsUpdatesTbl.Fields.PatchName_LTH)]
        public string PatchName { get; set; }

        [FieldProperty(typeof(MSIOsUpdatesTbl), MSIOsUpdatesTbl.Fields.ReleaseType_LTH)]
        public string ReleaseType { get; set; }

        [FieldProperty(typeof(MSIOsUpdatesTbl), MSIOsUpdatesTbl.Fields.InstalledOn_LTH)]
        public string InstalledOn { get; set; }

        public static MSIOsUpdates LookupByPatchId(Db db, string patchID)
        {
            // Builds one equality condition on the PatchID_LTH column from the given id and passes
            // it to the inherited Lookup, so the result is whatever Lookup yields for that filter.
            return Lookup(db, new SqlWhere()
                                 .And<string>(MSIOsUpdatesTbl.PatchID_LTH, SqlWhere.Operator.EqualTo, patchID));

        }

    }
}
