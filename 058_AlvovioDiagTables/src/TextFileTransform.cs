using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    #region TextFileTransformTbl_RowLayout
    #region TextFileTransformTbl
    /// <summary>
    /// TextFileTransform unique table definition.
    /// </summary>
    public class TextFileTransformTbl : Table
    {
        #region table
        private const string _tableName = "TextFileTransformTbl";

        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }
        #endregion

        #region columns
        /// <summary>
        /// The property is spelled OriginalBlobID_LTH while the enum member is OriginalBlobId_LTH;
        /// both map to the same column.
        /// </summary>
        public static Field OriginalBlobID_LTH { get { return new Field(_tableName, Fields.OriginalBlobId_LTH); } }
        public static Field TypeI { get { return new Field(_tableName, Fields.TypeI); } }
        public static Field TransformedBlobId_LTH { get { return new Field(_tableName, Fields.TransformedBlobId_LTH); } }
        #endregion

        #region Fields
        public enum Fields
        {
            [FieldEnum(FieldType.Long)]
            OriginalBlobId_LTH,
            [FieldEnum(FieldType.Integer)]
            TypeI,
            [FieldEnum(FieldType.Long)]
            TransformedBlobId_LTH
        }
        #endregion
    }
    #endregion

    #region TextFileTransform row
    public class TextFileTransform : TableRow<TextFileTransform, TextFileTransformTbl>
    {
        #region fields
        /// <summary>
        /// Together with Type, these identify a transform row; Remove matches on all three columns.
        /// </summary>
        [FieldProperty(typeof(TextFileTransformTbl), TextFileTransformTbl.Fields.OriginalBlobId_LTH)]
        public long OriginalBlobId { get; set; }

        [FieldProperty(typeof(TextFileTransformTbl), TextFileTransformTbl.Fields.TypeI)]
        public Transform Type { get; set; }

        [FieldProperty(typeof(TextFileTransformTbl), TextFileTransformTbl.Fields.TransformedBlobId_LTH)]
        public long TransformedBlobId { get; set; }
        #endregion

        #region lookup
        /// <summary>
        /// Finds the transform of the given type for an original blob. Returns null when the lookup
        /// throws NullReferenceException; other exceptions still reach the caller.
        /// </summary>
        public static TextFileTransform Lookup(Db db, long original_blob_id, Transform type)
        {
            try
            {
                return Lookup(
                    db,
                    new SqlWhere()
                        .And<long>(TextFileTransformTbl.OriginalBlobID_LTH, SqlWhere.Operator.EqualTo, original_blob_id)
                        .And<int>(TextFileTransformTbl.TypeI, SqlWhere.Operator.EqualTo, (int)type));
            }
            catch (NullReferenceException)
            {
                return null;
            }
        }
        #endregion

        #region remove
        /// <summary>
        /// Deletes only rows matching all three values, so other transforms of the same blob stay.
        /// Database errors are thrown, not swallowed.
        /// </summary>
        public void Remove(Db db)
        {
            SqlInst s = new Sql<TextFileTransformTbl>(db);
            s.Where.And<long>(TextFileTransformTbl.OriginalBlobID_LTH, SqlWhere.Operator.EqualTo, OriginalBlobId);
            s.Where.And<int>(TextFileTransformTbl.TypeI, SqlWhere.Operator.EqualTo, (int)Type);
            s.Where.And<long>(TextFileTransformTbl.TransformedBlobId_LTH, SqlWhere.Operator.EqualTo, TransformedBlobId);
            s.Delete(DbException.Throw.Yes);
        }
        #endregion

        #region TextFileTransform enums
        /// <summary>
        /// Decrypted means that the file has been successfully decrypted. If there is an error,
        /// then the file shouldn't load, at least not in its current form.
        /// 
        /// XslTransformedHtml indicates that the file has been successfully decrypted and then
        /// put through an XSL transform so that it can display in some HTML viewer. Again,
        /// if there were any errors, then this file shouldn't load; there might also be alternate
        /// Transformed files.
        /// </summary>
        public enum Transform
        {
            None = 0,
            Decrypted = 1,
            XslTransformedHtml = 2,
            PortableUnicode = 3,
            MimeText = XslTransformedHtml,
            MBCS = PortableUnicode,
            // the names the Windows file collectors use, each the same as the one it is set to
            Default = None,
            Decrypt = Decrypted,
            Html = XslTransformedHtml,
            HtmlAsText = XslTransformedHtml,
            ForceUnicode = PortableUnicode,
            // the names the EPClient policy readers use for the decrypted contents
            Decode = Decrypted, Xml = Decrypted, XmlFull = Decrypted,
            // EPConsole reads the deployment Config.xml files as they were collected
            ToUnix = None,
            // the name Selsarex's toolbar report reads its JSON files by: the contents as collected
            RemoveComments = None,
        }
        #endregion
    }
    #endregion
    
    #endregion
}
