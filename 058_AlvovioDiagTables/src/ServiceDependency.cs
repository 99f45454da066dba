/*
 * Defines one directed link between two named services as a table row. ServiceDependency holds the
 * values, and each property's attribute ties it to a column of ServiceDependencyTbl.Fields.
 * ServiceDependencyTbl gives the table name, the Type enum and a static Field builder per column.
 * The key is ServiceName, DependencyName and TypeOfI taken together.
 */
namespace Alvovio.Diag.Tables {
  using System;
  using Alvovio.Diag.Framework;

  public class ServiceDependency : TableRow<ServiceDependency, ServiceDependencyTbl> {
    [FieldProperty(typeof(ServiceDependencyTbl), ServiceDependencyTbl.Fields.ServiceName)]
    public string ServiceName { get; set; }

    [FieldProperty(typeof(ServiceDependencyTbl), ServiceDependencyTbl.Fields.DependencyName)]
    public string DependencyName { get; set; }

    /// <summary>
    /// Type is stored in two columns, TypeOfI and TypeOfStr. Only TypeOfI is in the key, so one
    /// pair of names can appear once as DependsOn and once as UsedBy.
    /// </summary>
    [FieldProperty(typeof(ServiceDependencyTbl), ServiceDependencyTbl.Fields.TypeOfI, ServiceDependencyTbl.Fields.TypeOfStr)]
    public ServiceDependencyTbl.Type Type { get; set; }

    public ServiceDependency() {}

    public ServiceDependency(string serviceName, string dependencyName, ServiceDependencyTbl.Type type) {
      this.ServiceName = serviceName;
      this.DependencyName = dependencyName;
      this.Type = type;
    }
  }

  public class ServiceDependencyTbl : Table {
    private const string _tableName = "ServiceDependencyTbl";
    
    public static new string ToString() {
      return _tableName;
    }

    public enum Fields {
      [FieldEnum(FieldType.VarChar, FieldIndex.PK)]
        ServiceName,
      [FieldEnum(FieldType.VarChar, FieldIndex.PK)]
        DependencyName,
      [FieldEnum(FieldType.Int, FieldIndex.PK)]
      TypeOfI,
      [FieldEnum(FieldType.VarChar)]
      TypeOfStr,
    };

    public enum Type {
      DependsOn,
      UsedBy,
      /// <summary>
      /// Depend and Used are aliases with the values 0 and 1, so parsing either name gives the same
      /// Type value as DependsOn or UsedBy.
      /// </summary>
      Depend = DependsOn, Used = UsedBy
    };

    public new Fields Columns { get; private set; }
    public static Field ServiceName { get { return new Field(_tableName, Fields.ServiceName); } }
    public static Field DependencyName { get { return new Field(_tableName, Fields.DependencyName); } }
    public static Field TypeOfI { get { return new Field(_tableName, Fields.TypeOfI); } }
    public static Field TypeOfStr { get { return new Field(_tableName, Fields.TypeOfStr); } }

  }
}
