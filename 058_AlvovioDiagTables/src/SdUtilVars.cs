/*
 * Stores any object as XML in an SdVarClassTbl row and rebuilds it later. The constructor
 * serializes the object with XmlSerializer and records its full type name and assembly file.
 * GetObject first checks SdVarClassesMoved to see whether the type now lives in a different
 * assembly. It then loads that assembly from exeDir, creates an instance only to obtain the Type,
 * and deserializes the stored XML. Every public Lookup, by Source name or by RowId, goes through
 * the private Lookup that calls GetObject. Update rewrites only the XML column.
 */
namespace Alvovio.Diag.Tables
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Remoting;
    using System.Text;
    using System.Xml.Serialization;
    using Alvovio.Diag.Framework;

    #region SdVarClassesMoved

    /// <summary>
    /// Maps full type names to the assembly file to load in place of the one stored in the row,
    /// keyed by the XmlType string.
    /// </summary>
    static class SdVarClassesMoved
    {
        static readonly Dictionary<string, string> _ClassesMoved = new Dictionary<string, string>();
        /// <summary>
        /// Runs once before first use. Dictionary.Add throws on a duplicate key, so listing a name
        /// twice would make the type fail to initialize.
        /// </summary>
        static SdVarClassesMoved()
        {
            _ClassesMoved.Add("Alvovio.Diag.Os.CurrentCulture", "ValreFen.dll");
            _ClassesMoved.Add("Alvovio.Diag.Os.DotNet", "ValreFen.dll");
            _ClassesMoved.Add("Alvovio.Diag.Os.PageFile", "ValreFen.dll");
            _ClassesMoved.Add("Alvovio.Diag.Os.SystemInformation", "ValreFen.dll");
            _ClassesMoved.Add("Alvovio.Diag.Os.Memory", "ValreFen.dll");
        }

        /// <summary>
        /// For example, "Alvovio.Diag.Os.Memory" returns "ValreFen.dll" whatever was stored, and an
        /// unlisted name returns the assembly passed in. The match is case-sensitive, and a null
        /// className throws.
        /// </summary>
        internal static string CurrentAssembly(string className, string assembly)
        {
            string assem;
            return _ClassesMoved.TryGetValue(className, out assem) ? assem : assembly;
        }
    }

    #endregion

    public class SdVarClass : TableRow<SdVarClass, SdVarClassTbl>
    {
        [FieldProperty(typeof(SdVarClassTbl), SdVarClassTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldProperty(typeof(SdVarClassTbl), SdVarClassTbl.Fields.XmlObject)]
        public string XmlObjectStr { get; set; }

        [FieldProperty(typeof(SdVarClassTbl), SdVarClassTbl.Fields.XmlType)]
        public string XmlTypeStr { get; set; }

        [FieldProperty(typeof(SdVarClassTbl), SdVarClassTbl.Fields.XmlAssembly)]
        public string XmlAssembly { get; set; }

        [FieldProperty(typeof(SdVarClassTbl), SdVarClassTbl.Fields.Source)]
        public ObjectName Source { get; set; }

        #region Class SdVarClass

        public SdVarClass()
        {
        }

        /// <summary>
        /// A null object gives an empty XML string and an empty type string. Otherwise
        /// Type.ToString supplies the full type name that SdVarClassesMoved keys on.
        /// </summary>
        public SdVarClass(string assemblyName, object objectToSerialize, ObjectName source)
        {
            this.XmlAssembly = assemblyName;
            this.XmlObjectStr = ObjectToXml(objectToSerialize);
            this.XmlTypeStr = objectToSerialize == null ? string.Empty : objectToSerialize.GetType().ToString();
            this.Source = source;
        }

        /// <summary>
        /// Serializes using the object's runtime type, not the declared type, so a derived object
        /// is written with its own members.
        /// </summary>
        private string ObjectToXml(object xmlObject)
        {
            if (xmlObject == null)
            {
                return string.Empty;
            }

            StringBuilder xml = new StringBuilder();

            XmlSerializer serializer = new XmlSerializer(xmlObject.GetType());
            using (StringWriter writer = new StringWriter(xml))
            {
                serializer.Serialize(writer, xmlObject);
            }

            return xml.ToString(); ;
        }

        /// <summary>
        /// Constructs the stored object from its xml.
        /// </summary>
        /// <returns>the deserialized object, or an exception is thrown if there is a problem.</returns>
        public object GetObject(string exeDir)
        {
            // The redirect is applied before the path is built, so a moved class is loaded from
            // the new file, which must sit in exeDir.
            var assem = SdVarClassesMoved.CurrentAssembly(this.XmlTypeStr, this.XmlAssembly);
            var assemFullPath = Path.Combine(exeDir, assem);

            // Loads the assembly from the path and runs the type's public parameterless
            // constructor. The instance is used only to get its Type. An empty type string, from a
            // stored null object, makes this call throw.
            ObjectHandle handle = Activator.CreateInstanceFrom(assemFullPath, this.XmlTypeStr);
            var instance = handle.Unwrap();

            return this.DeserializeFromXml(instance.GetType(), this.XmlObjectStr);
        }

        private T DeserializeFromXml<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// The path GetObject uses: serializer built for a runtime Type, reading the XML string.
        /// </summary>
        private object DeserializeFromXml(Type objType, string xml)
        {
            XmlSerializer serializer = new XmlSerializer(objType);
            using (StringReader reader = new StringReader(xml))
            {
                return serializer.Deserialize(reader);
            }
        }
        #endregion

        #region Lookup, Delete, Update
        /// <summary>
        /// Filters on source.Name, whereas SdRpt.Lookup uses source.ToString(). A T that doesn't
        /// match the stored type throws InvalidCastException.
        /// </summary>
        public static T Lookup<T>(Db db, ObjectName source, string exeDir)
        {
            SqlWhere sqlWhere = new SqlWhere();
            sqlWhere.And<string>(SdVarClassTbl.Source, SqlWhere.Operator.EQ, source.Name);

            return (T)Lookup(db, sqlWhere, exeDir);
        }

        public static T Lookup<T>(Db db, long rowId, string exeDir)
        {
            return (T)SdVarClass.Lookup(db, rowId, exeDir);
        }

        public static object Lookup(Db db, ObjectName source, string exeDir)
        {
            SqlWhere sqlWhere = new SqlWhere();
            sqlWhere.And<string>(SdVarClassTbl.Source, SqlWhere.Operator.EQ, source.Name);

            return Lookup(db, sqlWhere, exeDir);
        }

        public static object Lookup(Db db, long rowId, string exeDir)
        {
            SqlWhere sqlWhere = new SqlWhere();
            sqlWhere.And<long>(SdVarClassTbl.RowId, SqlWhere.Operator.EQ, rowId);

            return Lookup(db, sqlWhere, exeDir);
        }

        private static object Lookup(Db db, SqlWhere sqlWhere, string exeDir)
        {
            SdVarClass sdVarClass = SdVarClass.Lookup(db, sqlWhere);
            return sdVarClass.GetObject(exeDir);
        }

        /// <summary>
        /// Removes one row by RowId. SdRpt.Delete calls this for each variable row of a report.
        /// </summary>
        public static void Delete(Db db, long rowId)
        {
            Sql<SdVarClassTbl> deleteStmt = new Sql<SdVarClassTbl>(db);
            deleteStmt.Where.And<long>(SdVarClassTbl.RowId, SqlWhere.Operator.EQ, rowId);
            deleteStmt.Delete();
        }

        #endregion

        /// <summary>
        /// Writes only the XmlObject column, and does so for every row whose XmlAssembly and
        /// XmlType match this object's. Neither RowId nor Source is in the filter, so all such rows
        /// receive the same XML.
        /// </summary>
        public void Update(Db db)
        {
            SqlWhere w = new SqlWhere().And<string>(SdVarClassTbl.XmlAssembly, SqlWhere.Operator.EQ, this.XmlAssembly).
                And<string>(SdVarClassTbl.XmlType, SqlWhere.Operator.EQ, this.XmlTypeStr);

            base.Update(db, new List<Field> { SdVarClassTbl.XmlObject }, w);
        }

    }
}
