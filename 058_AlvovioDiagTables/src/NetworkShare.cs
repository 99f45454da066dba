/*
 * Row type for NetworkShareTbl describing one shared resource: its name, share type, remark,
 * connection counts, path and a file id. Each property names the column it fills through its
 * attribute.
 */
using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Tables
{
    public class NetworkShare : TableRow<NetworkShare, NetworkShareTbl>
    {
        [FieldProperty(typeof(NetworkShareTbl), NetworkShareTbl.Fields.Name_LTH)]
        public string Name { get; set; } 

        /// <summary>
        /// The share type appears twice, as text in TypeStr and as the unsigned number TypeI, and
        /// each is bound to its own column.
        /// </summary>
        [FieldProperty(typeof(NetworkShareTbl), NetworkShareTbl.Fields.Type_LTHD)]
        public string TypeStr { get; set; }

        [FieldProperty(typeof(NetworkShareTbl), NetworkShareTbl.Fields.TypeI)]
        public uint TypeI { get; set; }

        [FieldProperty(typeof(NetworkShareTbl), NetworkShareTbl.Fields.Remark_LTH)]
        public string Remark { get; set; }

        [FieldProperty(typeof(NetworkShareTbl), NetworkShareTbl.Fields.MaxConnections_LTH)]
        public int MaxConnections { get; set; }

        [FieldProperty(typeof(NetworkShareTbl), NetworkShareTbl.Fields.Connections_LTH)]
        public int Connections { get; set; }

        [FieldProperty(typeof(NetworkShareTbl), NetworkShareTbl.Fields.Path_LTH)]
        public string Path { get; set; }

        /// <summary>
        /// FileId is a long tied to the FileUidFK column.
        /// </summary>
        [FieldProperty(typeof(NetworkShareTbl), NetworkShareTbl.Fields.FileUidFK)]
        public long FileId { get; set; }
    }
}
