/*
 * Maps one IISPropertyTbl row onto a C# object. Each property's FieldProperty attribute names its
 * column, and ValueType names two columns, one numeric and one string. LookupByName filters on
 * Name equality and copies the matching rows into a new list. GetValues and GetIntValue treat
 * Value as a semicolon-separated list and drop empty entries.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
  public class IISProperty : TableRow<IISProperty, IISPropertyTbl>
  {
    [FieldProperty(typeof(IISPropertyTbl), IISPropertyTbl.Fields.ParentIdFK)]
    public long ParentId { get; set; }

    [FieldProperty(typeof (IISPropertyTbl), IISPropertyTbl.Fields.Name)]
    public string Name { get; set; }

    [FieldProperty(typeof (IISPropertyTbl), IISPropertyTbl.Fields.Value)]
    public string Value { get; set; }

    [FieldProperty(typeof(IISPropertyTbl),
                   IISPropertyTbl.Fields.ValueTypeI,
                   IISPropertyTbl.Fields.ValueTypeStr)]
    public IISPropertyTbl.ValueType ValueType { get; set; }

    public IISProperty()
    {
      // The strings start empty rather than null, so GetValues and GetIntValue can split Value on
      // a default-built row.
      ParentId = 0;
      Name = string.Empty;
      ValueType = IISPropertyTbl.ValueType.VtUnknown;
      Value = string.Empty;
    }

    public IISProperty(long parentId, string name, IISPropertyTbl.ValueType valueType, string valueStr)
    {
      ParentId = parentId;
      Name = name;
      ValueType = valueType;
      Value = valueStr;
    }

    public static List<IISProperty> LookupByName(Db db, string name)
    {
      var where = new SqlWhere();
      where.And(IISPropertyTbl.Name, SqlWhere.Operator.OpEquals, name);
      // LookupList returns the rows matching the filter; wrapping them in a new List gives the
      // caller a list it owns and can change.
      return new List<IISProperty>(LookupList(db, where));
    }

    public string[] GetValues()
    {
      return Value.Split(new[] {';'}, System.StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Usually there is a single value, but in some cases 
    /// multiple semicolon delimited values.
    /// In this case, return the first one.
    /// </summary>
    public int GetIntValue()
    {
      var values = Value.Split(new[] {';'}, System.StringSplitOptions.RemoveEmptyEntries);
      // "80;443" gives 80. An empty or all-semicolon Value leaves values empty, so values[0]
      // throws, and a non-numeric first entry makes int.Parse throw.
      return int.Parse(values[0]);
    }
  }

}
