/*
 * Reads a group policy's inheritance mode and its object references, and compiles them into one
 * client-group policy. A SoftwareDeploymentPolicy reference is kept only as its id, and every
 * other reference is stored in ObjRefs. Compile either inherits from the parent or builds a policy
 * from the first SemAgentPolicy reference, adding the result to the shared list.
 */
using System.Collections.Generic;
using System.Xml;

using Alvovio.Diag.Framework;
using static Alvovio.Diag.Products.BasicMetadataQuery;

namespace Alvovio.Diag.Products.SemObjects
{
	class SemGroupPolicy : MetadataObject<SemGroupPolicy>
	{
		/// <summary>
		/// If ParseInheritance never runs, this stays Invalid, the enum's zero value.
		/// </summary>
		public Inheritance InheritanceMode { get; set; }
		public string SoftwareDeploymentPolicyId { get; set; }

		#region metadata parse
		private void ParseInheritance(XmlNode element, Dictionary<string, Metadata> sem_objects)
		{
			InheritanceMode = ConvertInheritanceMode(element.GetAttributeValue("Mode"));
			Log("InheritanceMode set to " + InheritanceMode);
		}

		private void ParseObjReference(XmlNode element, Dictionary<string, Metadata> sem_objects)
		{
			string targetType = element.GetAttributeValue("TargetType", "");
			if (targetType == "SoftwareDeploymentPolicy")
			{
				SoftwareDeploymentPolicyId = element.GetAttributeValue("TargetId");
				Log("SoftwareDeploymentPolicyId set to " + SoftwareDeploymentPolicyId);
			}
			else
			{
				AddObjRef(element, sem_objects);
			}
		}
		#endregion

		public enum Inheritance
		{
			Invalid,
			UseParent,
			UseLocal
		}

		private Inheritance ConvertInheritanceMode(string inheritance_value)
		{
			// Matching is exact and case-sensitive, so "use_parent" or a missing attribute gives
			// Invalid.
			switch(inheritance_value)
			{
				case "USE_PARENT":
					return Inheritance.UseParent;
				case "USE_LOCAL":
					return Inheritance.UseLocal;
				default:
					return Inheritance.Invalid;
			}
		}

		public SEPM_ClientGroupPolicy Compile(List<SEPM_ClientGroupPolicy> policies, string domain_id, string group_path, SEPM_ClientGroupPolicy parent_policy)
		{
			// Only UseParent inherits. Both UseLocal and Invalid fall through to the agent-policy
			// lookup.
			if (InheritanceMode == Inheritance.UseParent)
			{
				SEPM_ClientGroupPolicy cgpolicy = new SEPM_ClientGroupPolicy(parent_policy, domain_id, group_path);
				policies.Add(cgpolicy);
				return cgpolicy;
			}

			foreach(MetadataObject obj in ObjRefs)
			{
				// The first SemAgentPolicy among the references is used, and any later ones are
				// ignored.
				SemAgentPolicy sem_ap = obj as SemAgentPolicy;
				if (sem_ap != null)
				{
					SEPM_ClientGroupPolicy cgpolicy = new SEPM_ClientGroupPolicy(domain_id, group_path)
					{
						SoftwareDeploymentPolicyId = SoftwareDeploymentPolicyId,
						AgentPolicy = sem_ap,
					};
					policies.Add(cgpolicy);
					return cgpolicy;
				}
			}

			// Without an agent policy reference, nothing is added to policies and the caller
			// receives null.
			return null;
		}
	}
}
