/*
 * Describes LangStrTbl: five columns with their storage types, and static Field accessors that
 * pair the table name with each column for building queries.
 */
using System;
using System.Data.Common;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
  public class LangStrTbl : Table
  {
    private const string _tableName = "LangStrTbl";

    public static new String ToString()
    {
      return _tableName;
    }

    public enum Fields
    {
      /// <summary>
      /// Name, Iso and Copy are indexed but not unique, so several rows may share one Name.
      /// </summary>
      [FieldEnum(FieldType.ddLCString, FieldIndex.Index)] Name = 0,
      [FieldEnum(FieldType.ddLCString, FieldIndex.Index)] Iso = 1,
      [FieldEnum(FieldType.ddLCString)] Text = 2,
      [FieldEnum(FieldType.ddBool, FieldIndex.Index)] Copy = 3,
      [FieldEnum(FieldType.ddLCString)] Source = 4
    }
    public Fields Columns { get; private set; }

    /// <summary>
    /// Each getter returns a new Field on every call.
    /// </summary>
    public static Field Name { get { return new Field(_tableName, Fields.Name); } }
    public static Field Iso { get { return new Field(_tableName, Fields.Iso); } }
    public static Field Text { get { return new Field(_tableName, Fields.Text); } }
    public static Field Copy { get { return new Field(_tableName, Fields.Copy); } }
    public static Field Source { get { return new Field(_tableName, Fields.Source); } }
  }
}
