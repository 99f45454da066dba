/*
 * Builds the data behind the SharePoint policy view from the policy entries whose potype is '2'.
 * LoadData reads both their count and their rows. Each policy gets a MainSection with its general
 * key/value list, then optional Targets, Pruning and Shortcuts subsections, then one Rules
 * subsection for each enabled rule with entries in ranking order, then optional Permissions and
 * Drafts. The constructor then calls UpdateIsoText and raises the change notice for
 * SharepointPolicies.
 */
using System; 
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Products
{
    [Localize]
   public  class SharepointPolicyViewVM : UserControlViewModel<SharepointPolicyView>
    {

        #region Public Methods

        [LocalizeFromCollected]
        public List<MainSection> SharepointPolicies { get { return _sharePointPolicies; }    set   { _sharePointPolicies = value; }
      }

        
        #endregion

        #region Private Members

       private List<MainSection> _sharePointPolicies = new List<MainSection>();
        #endregion

        #region Init Methods
        public SharepointPolicyViewVM(SharepointPolicyView view)
            : base(view)
        {
            LoadData();
            
            UpdateIsoText();
            OnPropertyChanged("SharepointPolicies");


        }

        private void LoadData()
        {
            // A fresh list is made per load, so sections never accumulate across calls.
            SharepointPolicies = new List<MainSection>();

            using (Db db = App.Current.Sdb.OpenDb())
            {
                // The count sets the loop bound. The rows read next supply each policy's id by the
                // same position.
                int policyNum = Sql.ExecuteScalar<int>(db, "Select count(*) from dbo_PolicyEntry where potype = '2'");

                if (policyNum > 0)
                {
                    // Row i is paired with lookup index i, so the order this query returns decides
                    // which rules are attached to which policy.
                    DataTable dt = Sql.ExecuteRows(db, "Select * from dbo_PolicyEntry where potype = '2' ");

                    // If the query gives no table or no rows, no sections are built even though
                    // the count was positive.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        ICollection<SdKeyValueLT> values = new List<SdKeyValueLT>();

                        for (int i = 0; i < policyNum; i++)
                        {
                    
                            int polciyId = 0;
                            polciyId  = i + 1;
  
                            // The header shows i + 1, so with two policies the headers are
                            // numbered 1 and 2 while the lookups use 0 and 1.
                            MainSection main = new MainSection{MainSectionHeader = LtString.Format("SPPolicyIndexed_LT", polciyId)};

                            values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "SPPolicyGen", i);
                            main.MainSectionInfo.AddRange(values);
                            values.Clear();

                            values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "SPPolicyTargets", i);
                            // Targets, Pruning and Shortcuts each become a subsection only when
                            // their lookup returns entries.
                            if (values.Count > 0)
                            {
                                SubSection ss = new SubSection();
                                ss.SubSectionHeader = "TargetsTab_LT";
                                ss.SubSectionInfo.AddRange(values);
                                main.SubSections.Add(ss);
                            }
                            values.Clear();

                            values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "SPPolicyPruning", i);
                            if (values.Count > 0)
                            {
                                SubSection ss = new SubSection();
                                ss.SubSectionHeader = "PruningTab_LT";
                                ss.SubSectionInfo.AddRange(values);
                                main.SubSections.Add(ss);
                            }
                            values.Clear();


                            values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "SPPolicyShortcuts", i);
                            if (values.Count > 0)
                            {
                                SubSection ss = new SubSection();
                                ss.SubSectionHeader = "ShortcutsTab_LT";
                                ss.SubSectionInfo.AddRange(values);
                                main.SubSections.Add(ss);
                            }

                            // The first column of the policy row is taken as its id.
                            var policyEntryId = dt.Rows[i][0].ToString();
                            // Only rules with ruEnabled = '1' are read, sorted by ruRanking. rowid
                            // is selected so each rule's key/value lookup can be addressed by it.
                            // Single quotes in the id are doubled so the value stays inside the
                            // quoted literal, for example a'b becomes a''b.
                            string sqlCmd = string.Format(
                                "SELECT rowid, * from dbo_SpPolicyRulesEntry where poPolicyEntryId = '{0}'  and ruEnabled = '1' order by ruRanking ",
                                policyEntryId.Replace("'", "''"));
                            DataTable dtRules = Sql.ExecuteRows(db, sqlCmd);
                            if (dtRules != null && dtRules.Rows.Count > 0)
                            {
                                foreach (DataRow row in dtRules.Rows)
                                {
                                // Rule lookups combine a per-policy key with the rule's rowid. For
                                // policy index 0 and a rule whose rowid is 7, the call uses key
                                // "SPPolicyRules0_" and index 7.
                                string fn = "SPPolicyRules" + i + "_";

                                values.Clear();
                                values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", fn, Convert.ToInt32(row["rowid"]));

                                    // Each enabled rule with entries gets its own subsection, so a
                                    // policy with three such rules shows three subsections, all
                                    // headed RulesTab_LT.
                                    if (values.Count > 0)
                                {
                                    SubSection ss = new SubSection();
                                    ss.SubSectionHeader = "RulesTab_LT";
                                    ss.SubSectionInfo.AddRange(values);
                                    main.SubSections.Add(ss);
                                }
                                                             
                                }
  
                            }
                            values.Clear();

                            // Permissions and then Drafts follow the rules. Each is added only
                            // when its lookup returns entries.
                            values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "SPPolicyPermissions", i);
                        {
                            if (values.Count > 0)
                            {
                                SubSection ss = new SubSection();
                                ss.SubSectionHeader = "PermissionsTab_LT";
                                ss.SubSectionInfo.AddRange(values);
                                main.SubSections.Add(ss);
                            }

                            values.Clear();
                            values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "SPPolicyDrafts", i);
                        {
                            if (values.Count > 0)
                            {
                                SubSection ss = new SubSection();
                                ss.SubSectionHeader = "DraftsTab_LT";
                                ss.SubSectionInfo.AddRange(values);
                                main.SubSections.Add(ss);
                            }
                                // This runs once per pass of the loop, after every subsection of
                                // the policy has been added, so the list gets whole policies only.
                                SharepointPolicies.Add(main);
                        }
                                
                        }
                                
                        }


                    }
                }
            }
        }

        #endregion

    }
}
