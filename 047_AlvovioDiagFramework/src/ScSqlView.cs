/*
 * Settings for one SQL-backed grid view: path, source name, table, selected fields, order, filter
 * and join, all read by ScSqlViewsDc.
 */
using System.IO;

namespace Alvovio.Diag.Framework
{
    public class ScSqlView
    {
        public string Path { get; set; }
        public string ViewSource { get; set; }
        public string SqlTable { get; set; }
        public string SqlSelectFields { get; set; }
        public string SqlOrderBy { get; set; }
        public string SqlWhere { get; set; }
        public string SqlJoin { get; set; }
    }
}
