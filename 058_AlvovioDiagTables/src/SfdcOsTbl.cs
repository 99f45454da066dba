/*
 * Describes a table of operating-system entries. SfdcOs holds one entry's platform ID, OS type,
 * architecture, version text, edition and service-pack number. SfdcOsTbl supplies the table name,
 * the column enum and a static Field builder per column. Each enum-typed property is stored in a
 * single Int column, with no text copy beside it.
 */
namespace Alvovio.Diag.Tables {
  using Alvovio.Diag.Framework;

  public class SfdcOs : TableRow<SfdcOs, SfdcOsTbl> {
    /// <summary>
    /// This is System.PlatformID, so the stored integer is that enum's number, e.g. Win32NT is
    /// stored as 2.
    /// </summary>
    [FieldProperty(typeof(SfdcOsTbl), SfdcOsTbl.Fields.PlatformId)]
    public System.PlatformID PlatformId { get; set; }

    [FieldProperty(typeof(SfdcOsTbl), SfdcOsTbl.Fields.OsType)]
    public SdOs.OsType OsType { get; set; }

    [FieldProperty(typeof(SfdcOsTbl), SfdcOsTbl.Fields.OsArch)]
    public SdOs.OsArchitecture OsArch { get; set; }

    [FieldProperty(typeof(SfdcOsTbl), SfdcOsTbl.Fields.Version)]
    public string Version { get; set; }

    [FieldProperty(typeof(SfdcOsTbl), SfdcOsTbl.Fields.Edition)]
    public SdOs.EditionType Edition { get; set; }

    [FieldProperty(typeof(SfdcOsTbl), SfdcOsTbl.Fields.ServicePack)]
    public int ServicePack { get; set; }
  }

  public class SfdcOsTbl : Table {
    private const string _tableName = "SfdcOsTbl";
    
    public static new string ToString() {
      return _tableName;
    }

    /// <summary>
    /// No member carries FieldIndex.PK, so this table declares no key columns.
    /// </summary>
    public enum Fields {
      [FieldEnum(FieldType.Int)]
        PlatformId,
      [FieldEnum(FieldType.Int)]
        OsType,
      [FieldEnum(FieldType.Int)]
        OsArch,
      [FieldEnum(FieldType.VarChar)]
        Version,
      [FieldEnum(FieldType.Int)]
        Edition,
      [FieldEnum(FieldType.Int)]
        ServicePack,
    };

    public new Fields Columns { get; private set; }
    public static Field PlatformId { get { return new Field(_tableName, Fields.PlatformId); } }
    public static Field OsType { get { return new Field(_tableName, Fields.OsType); } }
    public static Field OsArch { get { return new Field(_tableName, Fields.OsArch); } }
    public static Field Version { get { return new Field(_tableName, Fields.Version); } }
    public static Field Edition { get { return new Field(_tableName, Fields.Edition); } }
    public static Field ServicePack { get { return new Field(_tableName, Fields.ServicePack); } }
  }
}
