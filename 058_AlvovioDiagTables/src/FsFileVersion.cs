using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables {
   /// <summary>
   /// Table schema for version details stored per file. Each row belongs to one file through
   /// FileUIDFK, and the other columns hold the version strings read from that file.
   /// </summary>
   public class FsFileVersion : Table {
      public enum Fields {
         /// <summary>
         /// The key column is declared with a unique index, so a file can have at most one version
         /// row.
         /// </summary>
         [FieldEnum(FieldType.NONUNIQUE_INT, FieldIndex.UNIQUE)]
         FileUIDFK,
         [FieldEnum(FieldType.STRING)]
         FileVersion_LTH,
         [FieldEnum(FieldType.STRING)]
         FileDescription_LTH,
         [FieldEnum(FieldType.STRING)]
         Comments_LTH,
         [FieldEnum(FieldType.STRING)]
         CompanyName_LTH,
         [FieldEnum(FieldType.STRING)]
         ProductName_LTH,
         [FieldEnum(FieldType.STRING)]
         ProductVersion_LTH
      }
      const string _tableName = "FsFileVersion";
      /// <summary>
      /// Hides object.ToString so the static call returns the table name that Sql and Field use to
      /// refer to this table.
      /// </summary>
      public new static string ToString() { return _tableName; }

      public Fields Columns { get; private set; }
      // Static methods, one for each field, to allow access to the Field object.
      // These allow syntax like DX.TableName.FieldName or it's much easier to use an IntelliSense
      // capable editor rather than remembering the fields.
      public static Field FileUIDFK { get { return new Field(_tableName, Fields.FileUIDFK); } }
      /// <summary>
      /// Each getter builds a new Field on every call, so the returned objects can be changed
      /// without affecting each other.
      /// </summary>
      public static Field FileVersion_LTH { get { return new Field(_tableName, Fields.FileVersion_LTH); } }
      public static Field FileDescription_LTH { get { return new Field(_tableName, Fields.FileDescription_LTH); } }
      public static Field Comments_LTH { get { return new Field(_tableName, Fields.Comments_LTH); } }
      public static Field CompanyName_LTH { get { return new Field(_tableName, Fields.CompanyName_LTH); } }
      public static Field ProductName_LTH { get { return new Field(_tableName, Fields.ProductName_LTH); } }
      public static Field ProductVersion_LTH { get { return new Field(_tableName, Fields.ProductVersion_LTH); } }
   }
}
