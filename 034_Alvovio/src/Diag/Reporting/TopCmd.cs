/*
 * Describes one top_cmd report row that holds a name of up to 200 characters and a long seconds
 * count, both declared with null column defaults.
 */
namespace Alvovio.Diag.Reporting
{
    [ReportTable("top_cmd", IsForLuna = true, Options = (ReportTable.OptionsType.PingColumns | ReportTable.OptionsType.InheritProperties), 
        Comment="Information about the users OS")]
    public class TopCmd : JsonPingVersion
    {
        private long _secs;
        private string _name;

        /// <summary>
        /// Overrides the JsonPingVersion base to report a fixed JSON version of 0.
        /// </summary>
        public override int CurrentJsonVersion { get { return 0; } }

        [ReportColumn("secs", Default=ReportColumn.DefaultType.Null)]
        public long Secs
        {
            get { return _secs; }
            set { _secs = value; }
        }

        [ReportColumn("name", Size=200, Default=ReportColumn.DefaultType.Null)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
