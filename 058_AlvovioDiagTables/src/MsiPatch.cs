/*
 * Row type for MsiPatchTbl with four string properties, each bound through its attribute to one
 * column. ProductGuid and PatchGuid correspond to that table's two indexed columns.
 */
using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Tables
{
    public class MsiPatch : TableRow<MsiPatch, MsiPatchTbl>
    {
        [FieldProperty(typeof(MsiPatchTbl), MsiPatchTbl.Fields.ProductGuid_LTH)]
        public string ProductGuid { get; set; }

        [FieldProperty(typeof(MsiPatchTbl), MsiPatchTbl.Fields.PatchGuid_LTH)]
        public string PatchGuid { get; set; }

        [FieldProperty(typeof(MsiPatchTbl), MsiPatchTbl.Fields.PatchName_LTH)]
        public string PatchName { get; set; }

        [FieldProperty(typeof(MsiPatchTbl), MsiPatchTbl.Fields.Installed_LTH)]
        public string Installed { get; set; }
    }
}
