/*
 * Describes the IPRouteTbl schema: the table name, six columns with their storage types, and
 * static Field accessors that build query conditions on those columns.
 */
namespace Alvovio.Diag.Tables
{
  using System;
  using System.Data.Common;
  using Framework;

  public class IPRouteTbl : Table
  {
    private const string _tableName = "IPRouteTbl";

    /// <summary>
    /// Static and hiding the inherited ToString, so IPRouteTbl.ToString() gives the table name
    /// without an instance.
    /// </summary>
    public static new String ToString()
    {
      return _tableName;
    }

    /// <summary>
    /// The enum values set the column order from 0 to 5; none of these columns carries an index.
    /// </summary>
    public enum Fields
    {
      [FieldEnum(FieldType.ddLCString)] Protocol_LTH = 0,
      [FieldEnum(FieldType.ddLCString)] Destination_LTH = 1,
      [FieldEnum(FieldType.ddLCString)] Netmask_LTH = 2,
      [FieldEnum(FieldType.ddLCString)] NextHop_LTH = 3,
      [FieldEnum(FieldType.ddByte)] InterfaceIndex_LTH = 4,
      [FieldEnum(FieldType.ddLCString)] RoutingProtocol_LTH = 5,
    }

    public Fields Columns { get; private set; }

    /// <summary>
    /// Each access builds a new Field from the table name and column.
    /// </summary>
    public static Field Protocol_LTH { get { return new Field(_tableName, Fields.Protocol_LTH); } }
    public static Field Destination_LTH { get { return new Field(_tableName, Fields.Destination_LTH); } }
    public static Field Netmask_LTH { get { return new Field(_tableName, Fields.Netmask_LTH); } }
    public static Field NextHop_LTH { get { return new Field(_tableName, Fields.NextHop_LTH); } }
    public static Field InterfaceIndex_LTH { get { return new Field(_tableName, Fields.InterfaceIndex_LTH); } }
    public static Field RoutingProtocol_LTH { get { return new Field(_tableName, Fields.RoutingProtocol_LTH); } }
  }
}
