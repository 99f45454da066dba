/*
 * Pairs an OsType value, stored as an Int, with a platform name stored as a VarChar.
 * SfdcPlatformTbl supplies the table name and a Field builder for each of the two columns. Each
 * read of a builder returns a new Field, and no column is marked as a key.
 */
namespace Alvovio.Diag.Tables {
  using Alvovio.Diag.Framework;

  public class SfdcPlatform : TableRow<SfdcPlatform, SfdcPlatformTbl> {
    [FieldProperty(typeof(SfdcPlatformTbl), SfdcPlatformTbl.Fields.OsType)]
    public SdOs.OsType OsType { get; set; }

    [FieldProperty(typeof(SfdcPlatformTbl), SfdcPlatformTbl.Fields.Platform)]
    public string Platform { get; set; }
  }

  public class SfdcPlatformTbl : Table {
    private const string _tableName = "SfdcPlatformTbl";
    
    public static new string ToString() {
      return _tableName;
    }

    public enum Fields {
      [FieldEnum(FieldType.Int)]
        OsType,
      [FieldEnum(FieldType.VarChar)]
        Platform,
    };

    public new Fields Columns { get; private set; }
    public static Field OsType { get { return new Field(_tableName, Fields.OsType); } }
    public static Field Platform { get { return new Field(_tableName, Fields.Platform); } }

  }
}
