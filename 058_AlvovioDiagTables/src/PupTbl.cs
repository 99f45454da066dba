/*
 * Defines the PupTbl schema: a name constant, a Fields enum that gives each column's type and
 * index, and a static property per column that builds a Field from the table name and that member.
 */
using System;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables {
  public class PupTbl : Table {
    private const string _tableName = "PupTbl";

    /// <summary>
    /// Called on the type, this returns the name that every Field below also carries; new marks
    /// that it hides the inherited ToString.
    /// </summary>
    new public static string ToString() {
      return _tableName;
    }
    public enum Fields {
      /// <summary>
      /// UUID_LTH is the only indexed column, and every column is Varchar except the Bool
      /// Found_LTH, so InstallDate_LTH is kept as text rather than as a DateTime.
      /// </summary>
      [FieldEnum(FieldType.Varchar, FieldIndex.Index)]       UUID_LTH,
      [FieldEnum(FieldType.Varchar)]                         ProductName_LTH,
      [FieldEnum(FieldType.Varchar)]                         DisplayVersion_LTH,
      [FieldEnum(FieldType.Varchar)]                         Kblink_LTH,
      [FieldEnum(FieldType.Varchar)]                         InstallDate_LTH,
      [FieldEnum(FieldType.Varchar)]                         InstallLocation_LTH,
      [FieldEnum(FieldType.Varchar)]                         InstallSource_LTH,
      [FieldEnum(FieldType.Varchar)]                         Publisher_LTH,
      [FieldEnum(FieldType.Varchar)]                         UninstallString_LTH,
      [FieldEnum(FieldType.Bool)]                            Found_LTH

    }
    public PupTbl.Fields Columns { get; private set; }

    /// <summary>
    /// Each read builds a new Field; nothing is cached.
    /// </summary>
    public static Field UUID_LTH { get { return new Field(_tableName, Fields.UUID_LTH); } }
    public static Field ProductName_LTH { get { return new Field(_tableName, Fields.ProductName_LTH); } }
    public static Field DisplayVersion_LTH { get { return new Field(_tableName, Fields.DisplayVersion_LTH); } }
    public static Field Kblink_LTH { get { return new Field(_tableName, Fields.Kblink_LTH); } }
    public static Field InstallDate_LTH { get { return new Field(_tableName, Fields.InstallDate_LTH); } }
    public static Field InstallLocation_LTH { get { return new Field(_tableName, Fields.InstallLocation_LTH); } }
    public static Field InstallSource_LTH { get { return new Field(_tableName, Fields.InstallSource_LTH); } }
    public static Field Publisher_LTH { get { return new Field(_tableName, Fields.Publisher_LTH); } }
    public static Field UninstallString_LTH { get { return new Field(_tableName, Fields.UninstallString_LTH); } }
    public static Field Found_LTH { get { return new Field(_tableName, Fields.Found_LTH); } }
  }
}
