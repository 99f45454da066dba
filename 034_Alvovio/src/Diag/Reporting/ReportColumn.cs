using System;

namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// Describes the reporting-database column that a ping property (or, on a class, an extra
    /// column) is stored in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
    public class ReportColumn : Attribute
    {
        public enum DataType { Auto, Int, Date, DateTime, String, Text }
        public enum DefaultType { None, Null }
        public enum KeyType { None, Key }
        public enum LookupType { None, Lang }

        public ReportColumn(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        /// <summary>
        /// Auto takes the type from the property.
        /// </summary>
        public DataType Type { get; set; }
        public int Size { get; set; }
        public DefaultType Default { get; set; }
        public KeyType Key { get; set; }
        public LookupType Lookup { get; set; }
        public string NormalizeColumnName { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// Names the reporting-database table a ping class is stored in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ReportTable : Attribute
    {
        [Flags]
        public enum OptionsType { None = 0, PingColumns = 1, InheritProperties = 2 }

        [Flags]
        public enum DatabaseType { None = 0, Luna = 1 }

        public ReportTable(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool IsForLuna { get; set; }
        public OptionsType Options { get; set; }
        public string Comment { get; set; }

        public bool IsOption(OptionsType option)
        {
            return (Options & option) == option;
        }
    }
}
