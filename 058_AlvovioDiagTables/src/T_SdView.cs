/*
 * Stores an object in SdViewTbl as XML, together with its runtime type name and the assembly file
 * that type comes from, and rebuilds the object later. Write serializes the object with
 * XmlSerializer, saves the row and returns its RowId. Lookup fetches that row again by the id.
 * GetObject loads the named type from the assembly under a given directory and deserializes the
 * stored XML into it. SdViewErrorTbl declares only two Int64 columns.
 */
using System;
using System.Text;
using Alvovio.Diag.Framework;
using System.Xml.Serialization;
using System.IO;

namespace Alvovio.Diag.Tables
{
    public class SdView : TableRow<SdView, SdViewTbl>
    {
        [FieldProperty(typeof(SdViewTbl), SdViewTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldProperty(typeof(SdViewTbl), SdViewTbl.Fields.DisplayedBy)]
        public string DisplayedBy { get; set; }

        [FieldProperty(typeof(SdViewTbl), SdViewTbl.Fields.XmlObject)]
        public string XmlObjectStr { get; set; }


        [FieldProperty(typeof(SdViewTbl), SdViewTbl.Fields.XmlType)]
        public string XmlTypeStr { get; set; }

        [FieldProperty(typeof(SdViewTbl), SdViewTbl.Fields.XmlAssembly)]
        public string XmlAssembly { get; set; }

        [FieldProperty(typeof(SdViewTbl), SdViewTbl.Fields.Source)]
        public string Source { get; set; }

        /// <summary>
        /// Uses an XmlSerializer for the runtime type rather than the declared type, so a derived
        /// object keeps its own members; a null object becomes an empty string.
        /// </summary>
        private string ObjectToXml(object xmlObject)
        {
            if (xmlObject == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();

            XmlSerializer xmlSer = new XmlSerializer(xmlObject.GetType());
            using (StringWriter sw = new StringWriter(sb))
                xmlSer.Serialize(sw, xmlObject);

            return sb.ToString();
        }

        /// <summary>
        /// XmlAssembly is a file name that is combined with exeDir. CreateInstanceFrom creates an
        /// instance of the type named in XmlTypeStr, which needs a public parameterless
        /// constructor, only so that its Type can be handed to the XmlSerializer.
        /// </summary>
        public object GetObject(string exeDir)
        {
            string assemblyWithPath = Path.Combine(exeDir, XmlAssembly);
            System.Runtime.Remoting.ObjectHandle handle = Activator.CreateInstanceFrom(assemblyWithPath, this.XmlTypeStr);
            return DeserializeFromXml(handle.Unwrap().GetType(), this.XmlObjectStr);
        }

        private T DeserializeFromXml<T>(string xml)
        {
            XmlSerializer x = new XmlSerializer(typeof(T));
            using (StringReader sr = new StringReader(xml))
                return (T)x.Deserialize(sr);
        }

        private object DeserializeFromXml(Type objType, string xml)
        {
            XmlSerializer x = new XmlSerializer(objType);
            using (StringReader sr = new StringReader(xml))
                return x.Deserialize(sr);
        }

        /// <summary>
        /// XmlTypeStr gets the full type name from Type.ToString, which GetObject later passes to
        /// CreateInstanceFrom; the Source argument is stored as its ToString text.
        /// </summary>
        public static long Write(Db db, string assembly, object xmlObject, string displayedBy, ObjectName  Source)
        {
            SdView sdView = new SdView();

            sdView.XmlAssembly = assembly;
            sdView.XmlObjectStr = sdView.ObjectToXml(xmlObject);
            sdView.XmlTypeStr = xmlObject == null ? string.Empty : xmlObject.GetType().ToString();

            sdView.DisplayedBy = displayedBy;
            sdView.Source = Source.ToString();

            // RowId is read after Write, so the returned id is whatever value the row holds once
            // it has been written.
            sdView.Write(db);
            return sdView.RowId;
        }

        /// <summary>
        /// Fetches the row that Write stored, using the RowId that Write returned.
        /// </summary>
        public static SdView Lookup(Db db, long rowId)
        {
            var where = new SqlWhere();
            where.And<long>(SdViewTbl.RowId, SqlWhere.Operator.Equal, rowId);

            return Lookup(db, where);
        }

    }


    /// <summary>
    /// The RowId column uses FieldType.RowId; it is the id that Write hands back and Lookup filters
    /// on.
    /// </summary>
    public class SdViewTbl : Table
    {
        private const string _tableName = "SdViewTbl";
        public static new string ToString() { return _tableName; }
        public Fields Columns { get; private set; }

        public static Field RowId { get { return new Field(_tableName, Fields.RowId); } }
        public static Field DisplayedBy { get { return new Field(_tableName, Fields.DisplayedBy); } }
        public static Field XmlObject { get { return new Field(_tableName, Fields.XmlObject); } }
        public static Field XmlType { get { return new Field(_tableName, Fields.XmlType); } }
        public static Field XmlAssembly { get { return new Field(_tableName, Fields.XmlAssembly); } }
        public static Field Source { get { return new Field(_tableName, Fields.Source); } }
       
        public enum Fields
        {
            [FieldEnum(FieldType.RowId)] RowId,
            [FieldEnum(FieldType.String)] DisplayedBy,
            [FieldEnum(FieldType.String)] XmlObject,
            [FieldEnum(FieldType.String)] XmlType,
            [FieldEnum(FieldType.String)] XmlAssembly,
            [FieldEnum(FieldType.String)] Source,
        }
    }

    /// <summary>
    /// Declares only two Int64 columns, which link a view row id with a command id.
    /// </summary>
    public class SdViewErrorTbl : Table
    {
        private const string _tableName = "SdViewErrorTbl";
        public static new string ToString() { return _tableName; }
        public Fields Columns { get; private set; }

        public static Field ViewRowIdFK { get { return new Field(_tableName, Fields.ViewRowIdFK); } }
        public static Field CmdIdFK { get { return new Field(_tableName, Fields.CmdIdFK); } }

        public enum Fields
        {
            [FieldEnum(FieldType.Int64)] ViewRowIdFK,
            [FieldEnum(FieldType.Int64)] CmdIdFK,
        }
    }

}
