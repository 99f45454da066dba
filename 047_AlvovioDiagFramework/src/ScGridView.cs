/*
 * A view that shows a SQL query's results as a grid. The query is serialized through
 * SqlSelectSerialize and tagged with Db.dll as its XML assembly.
 */
using System.Windows.Markup;

using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class ScGridView : SdvView
    {
        /// <summary>
        /// Set to the grid display by default; only the four-argument constructor replaces it.
        /// </summary>
        private string _DisplayedBy = "SdvData.Grid";

		public virtual Sql Sql { get; set; }

		public ScGridView (Sql sql, ObjectName source, string path) :
			base (source, path)
		{
			this.Sql = sql;
		}

        public ScGridView (Sql sql, ObjectName source, string path, string displayedBy) :
            this(sql, source, path)
        {
            _DisplayedBy = displayedBy;
        }

		public override string DisplayedBy 
		{
			get { return _DisplayedBy; }
		}

		public override object XmlObject 
		{
			get { return new SqlSelectSerialize (this.Sql); }
		}

		public override string XmlAssembly 
		{
			get { return "Db.dll"; }
		}
    }
}
