/*
 * Maps one MiniFilterTbl row onto typed properties, one per column, except that the filter type is
 * held as a MiniFilterTbl.FilterType enum instead of the raw column values.
 */
namespace Alvovio.Diag.Tables {
    public class MiniFilter : Framework.TableRow<MiniFilter,MiniFilterTbl>
    {
        /// <summary>
        /// This attribute names two columns for a single enum property, the integer TypeI and the
        /// string Type_LTH, so one FilterType value corresponds to both columns.
        /// </summary>
        [Framework.FieldProperty(typeof(MiniFilterTbl), MiniFilterTbl.Fields.TypeI, MiniFilterTbl.Fields.Type_LTH)]
        public MiniFilterTbl.FilterType FilterType { get; set; }

        [Framework.FieldProperty(typeof(MiniFilterTbl), MiniFilterTbl.Fields.Name_LTH)]
        public string Name { get; set; }

        [Framework.FieldProperty(typeof(MiniFilterTbl), MiniFilterTbl.Fields.NumInstances_LTH)]
        public int NumInstances { get; set; }

        [Framework.FieldProperty(typeof(MiniFilterTbl), MiniFilterTbl.Fields.Altitude_LTH)]
        public int Altitude { get; set; }

        [Framework.FieldProperty(typeof(MiniFilterTbl), MiniFilterTbl.Fields.Frame_LTH)]
        public int Frame { get; set; }

        [Framework.FieldProperty(typeof(MiniFilterTbl), MiniFilterTbl.Fields.VolumeName_LTH)]
        public string VolumeName { get; set; }

        [Framework.FieldProperty(typeof(MiniFilterTbl), MiniFilterTbl.Fields.DriveLetter_LTH)]
        public string DriveLetter { get; set; }

        [Framework.FieldProperty(typeof(MiniFilterTbl), MiniFilterTbl.Fields.InstanceName_LTH)]
        public string InstanceName { get; set; }

        [Framework.FieldProperty(typeof(MiniFilterTbl), MiniFilterTbl.Fields.VlStatus_LTH)]
        public string VlStatus { get; set; }

        /// <summary>
        /// Leaves every property at its default: null strings, zero integers and FilterType.Filter.
        /// </summary>
        public MiniFilter() { }
    };
}
