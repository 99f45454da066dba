/*
 * Reads a domain's name and its reference to a client-group tree, marking that tree as referenced
 * by a domain. Compile hands the domain's own Id to the tree as the domain id.
 */
using System.Collections.Generic;
using System.Xml;

using Alvovio.Diag.Framework;
using static Alvovio.Diag.Products.BasicMetadataQuery;

namespace Alvovio.Diag.Products.SemObjects
{
	class SemDomain : MetadataObject<SemDomain>
	{
		public string Name { get; set; }
		public SemClientGroupTree ClientGroups { get; set; }

		protected override void DoParseRootElement(XmlNode element, Dictionary<string, Metadata> sem_objects)
		{
			Name = element.GetAttributeValue("Name");
		}

		#region metadata parse
		public void ParseObjReference(XmlNode node, Dictionary<string, Metadata> sem_objects)
		{
			// The "as" cast gives null for any other target type. A later reference overwrites an
			// earlier one, even with null.
			ClientGroups = LoadObjRef(node, sem_objects) as SemClientGroupTree;
			if (ClientGroups != null)
			{
				ClientGroups.IsReferencedByDomain = true;
			}
		}
		#endregion

		public void Compile(List<SEPM_ClientGroupPolicy> policies)
		{
			string domain_id = Id;
			// A domain without a tree adds nothing to policies.
			if (ClientGroups != null)
			{
				ClientGroups.Compile(policies, domain_id);
			}
		}
	}
}
