/*
 * Records the ids of the policies that a location applies, taken from the ObjReference children of
 * the applied-policy array. Each id is sorted into a property by its TargetType string.
 */
using System.Collections.Generic;
using System.Xml;

using Alvovio.Diag.Framework;
using static Alvovio.Diag.Products.BasicMetadataQuery;

namespace Alvovio.Diag.Products.SemObjects
{
	class SemLocationConfig : MetadataObject<SemLocationConfig>
	{
		public string AVPolicyID { get; set; }
		public string LUPolicyId { get; set; }
		public string PolicyOverrideId { get; set; }
		public string FirewallPolicyId { get; set; }
		public string OpAppProtectionPolicyId { get; set; }
		public string IDSPolicyId { get; set; }

		#region metadata parse
		private void ParseAppliedPolicyArray(XmlNode element, Dictionary<string, Metadata> sem_objects)
		{
			// Only direct ObjReference children are read. A repeated target type overwrites the
			// earlier id, so the last one wins.
			foreach(XmlNode node in element.SelectNodes("ObjReference"))
			{
				string id = node.GetAttributeValue("TargetId");
				string targetType = node.GetAttributeValue("TargetType", "");

				switch (targetType)
				{
					case "AvPolicy":
						AVPolicyID = id;
						break;
					case "FwFirewallPolicy":
						FirewallPolicyId = id;
						break;
					case "OpAppProtectionPolicy":
						OpAppProtectionPolicyId = id;
						break;
					case "LuPolicy":
						LUPolicyId = id;
						break;
					case "IdsPolicy":
						IDSPolicyId = id;
						break;
					case "PolicyOverride":
						PolicyOverrideId = id;
						break;
					// Unknown target types, and references without a TargetType (read as ""), are
					// skipped.
					default:
						break;
				}
			}
		}
		#endregion
	}
}
