// ReSharper disable InconsistentNaming
#pragma warning disable 1591
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
  public class LangVarTbl : Table
  {
    private const string _tableName = "LangVarTbl";

    /// <summary>
    /// Static and hiding the inherited ToString, so the table name is available without an
    /// instance.
    /// </summary>
    public static new String ToString()
    {
      return _tableName;
    }

    public enum Fields
    {
      /// <summary>
      /// Name has a Unique index, so one Name can appear in only one row, while Value and Source
      /// have no index.
      /// </summary>
      [FieldEnum(FieldType.ddLCString, FieldIndex.Unique)] Name = 0,
      [FieldEnum(FieldType.ddLCString)] Value = 1,
      [FieldEnum(FieldType.ddLCString)] Source = 2
    }
    public Fields Columns { get; private set; }

    /// <summary>
    /// Each getter builds a fresh Field for this table and column.
    /// </summary>
    public static Field Name { get { return new Field(_tableName, Fields.Name); } }
    public static Field Value { get { return new Field(_tableName, Fields.Value); } }
    public static Field Source { get { return new Field(_tableName, Fields.Source); } }

  }
}
# pragma warning restore 1591
// ReSharper restore InconsistentNaming
