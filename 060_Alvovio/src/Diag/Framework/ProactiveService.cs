using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// What a proactive-service collector stored in the session database: the document's elements
	/// and styles, the jobs it ran, and where its tab, flow document and Word template are.
	/// </summary>
	[Serializable]
	public class ProactiveService : DbVarClass<ProactiveService>
	{
		public ProactiveService()
		{
			PsElements = new List<PsElement>();
			PsSqls = new List<PsSql>();
			PsStyles = new PsStyles();
		}

		public string Product { get; set; }
		public List<PsElement> PsElements { get; set; }
		public List<PsSql> PsSqls { get; set; }
		public PsStyles PsStyles { get; set; }
		/// <summary>
		/// Null or empty: the service has no tab of its own.
		/// </summary>
		public string UiTabTitle { get; set; }
		public string FlowDocName { get; set; }
		[XmlIgnore]
		public ObjectName SourceCollector { get; set; }
		/// <summary>
		/// The collector that stored it; the key the pages look it up by.
		/// </summary>
		public string SourceClassName { get; set; }
		/// <summary>
		/// The File row of the collected Word template.
		/// </summary>
		public long WordDocTemplateUid { get; set; }

		public static List<ProactiveService> Lookup(Db db)
		{
			return LookupList(db, Alvovio.Help.Globals.BrileRoProperties.Current.ExecutionDir);
		}

		/// <summary>
		/// The service stored by the named collector, or null.
		/// </summary>
		public static ProactiveService Lookup(Db db, string sourceClassName)
		{
			return Lookup(db).Find(ps => ps.SourceClassName == sourceClassName);
		}
	}
}
