/*
 * Builds a tree of client groups from metadata XML and turns it into client-group policies.
 * Compile walks the groups depth first, starting from the roots with no path and no parent policy.
 * Each group extends the path text, resolves its own policy through any SemGroupPolicy it
 * references, and passes that policy down to its children as their parent. The shared policies
 * list collects whatever the referenced group policies add.
 */
using System.Collections.Generic;
using System.Xml;

using Alvovio.Diag.Framework;
using static Alvovio.Diag.Products.BasicMetadataQuery;

namespace Alvovio.Diag.Products.SemObjects
{
	class SemClientGroupTree : MetadataObject<SemClientGroupTree>
	{
		// IsReferencedByDomain:
		// By default, SemClientGroupTree.Parse does NOT set IsReferencedByDomain,
		// it has to be set explicitly.

		public bool IsReferencedByDomain { get; set; }

		public List<SemClientGroup> Groups
		{
			get { return _Groups; }
		}

		private List<SemClientGroup> _Groups = new List<SemClientGroup>();

		private void ParseSemClientGroup(XmlNode element, Dictionary<string, Metadata> sem_objects)
		{
			Groups.Add(new SemClientGroup().Parse(element, sem_objects));
		}

		public void Compile(List<SEPM_ClientGroupPolicy> policies, string domain_id)
		{
			// Root groups get a null path and a null parent. Group.Compile treats the null path as
			// "no prefix".
			Groups.ForEach(group => group.Compile(policies, domain_id, null, null));
		}

		public class SemClientGroup : SEPM_XmlObject<SemClientGroup>
		{
			public string Name { get; set; }

			public List<SemClientGroup> Groups
			{
				get { return _Groups; }
			}

			private List<SemClientGroup> _Groups = new List<SemClientGroup>();

			/// <summary>
			/// Set only by Compile, and null before Compile runs.
			/// </summary>
			public SEPM_ClientGroupPolicy MyPolicy { get; set; }

			protected override void DoParseRootElement(XmlNode element, Dictionary<string, Metadata> sem_objects)
			{
				Name = element.GetAttributeValue("Name");
			}

			private void ParseSemClientGroup(XmlNode element, Dictionary<string, Metadata> sem_objects)
			{
				Groups.Add(new SemClientGroup().Parse(element, sem_objects));
			}
			private void ParseObjReference(XmlNode element, Dictionary<string, Metadata> sem_objects)
			{
				AddObjRef(element, sem_objects);
			}

			public void Compile(List<SEPM_ClientGroupPolicy> policies, string domain_id, string group_path, SEPM_ClientGroupPolicy parent_policy)
			{
				// Paths join names with "->". For example, a root "Default" with child "Servers"
				// yields "Default->Servers", and a null name appears as "(null)".
				string _group_path = Name ?? "(null)";
				if (!string.IsNullOrEmpty(group_path))
				{
					_group_path = group_path + "->" + _group_path;
				}

				// This placeholder inherits from the parent but is not added to policies. It
				// survives only when no SemGroupPolicy reference follows.
				MyPolicy = new SEPM_ClientGroupPolicy(parent_policy, domain_id, _group_path);

				foreach(MetadataObject obj in ObjRefs)
				{
					SemGroupPolicy sem_policy = obj as SemGroupPolicy;
					if (sem_policy != null)
					{
						// Each referenced SemGroupPolicy replaces MyPolicy, so the last one wins.
						// It receives parent_policy, not the placeholder, and a null result leaves
						// MyPolicy null for the children.
						MyPolicy = sem_policy.Compile(policies, domain_id, _group_path, parent_policy);
					}
				}

				foreach(SemClientGroup group in Groups)
				{
					group.Compile(policies, domain_id, _group_path, MyPolicy);
				}
			}
		}
	}
}
