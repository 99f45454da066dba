// ReSharper disable InconsistentNaming
#pragma warning disable 1591
using System;
using System.Data.Common;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
  public class IISPropertyTbl : Table
  {
    private const string _tableName = "IISPropertyTbl";

    /// <summary>
    /// Hides the inherited ToString with a static one, so IISPropertyTbl.ToString() gives the table
    /// name with no instance.
    /// </summary>
    public static new String ToString()
    {
      return _tableName;
    }

    /// <summary>
    /// The enum values fix the column positions 0 to 4, and FieldEnum gives each column's storage
    /// type; only ParentIdFK carries an index.
    /// </summary>
    public enum Fields
    {
      [FieldEnum(FieldType.ddInteger, FieldIndex.Index)] ParentIdFK = 0,
      [FieldEnum(FieldType.ddLCString)] Name = 1,
      [FieldEnum(FieldType.ddLCString)] Value = 2,
      [FieldEnum(FieldType.ddByte)] ValueTypeI = 3,
      [FieldEnum(FieldType.ddLCString)] ValueTypeStr = 4,
    }
    public Fields Columns { get; private set; }

    /// <summary>
    /// Each getter builds a new Field that pairs the table name with one column, for use in
    /// SqlWhere filters such as the one in LookupByName.
    /// </summary>
    public static Field ParentIdFK { get { return new Field(_tableName, Fields.ParentIdFK); } }
    public static Field Name { get { return new Field(_tableName, Fields.Name); } }
    public static Field Value { get { return new Field(_tableName, Fields.Value); } }
    public static Field ValueTypeI { get { return new Field(_tableName, Fields.ValueTypeI); } }
    public static Field ValueTypeStr { get { return new Field(_tableName, Fields.ValueTypeStr); } }

    public enum ValueType
    {
      VtUnknown,
      VtInt32,
      VtBool,
      VtString,
      // the IIS collectors' names (042)
      Unknown = VtUnknown, SZ = VtString
    }; 

    public static ValueType GetValueType(Object value)
    {
      // Matches the exact runtime type: 5 gives VtInt32 and "x" gives VtString, but long or short
      // fall through to VtUnknown, and a null value throws here.
      var type = value.GetType();
      if (type.Equals(typeof(int)))
        return IISPropertyTbl.ValueType.VtInt32;
      if (type.Equals(typeof(string)))
        return IISPropertyTbl.ValueType.VtString;
      if (type.Equals(typeof(bool)))
        return IISPropertyTbl.ValueType.VtBool;
      return IISPropertyTbl.ValueType.VtUnknown;
    }
  }
}
# pragma warning restore 1591
// ReSharper restore InconsistentNaming
