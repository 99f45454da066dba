/*
 * Builds the data behind the Exchange mailbox policy view. LoadData counts the policy entries
 * whose potype is '9'. For each one it creates a MainSection with its general key/value list and
 * up to five subsections (Options, HeadTail, Offline, Adv, AppCache), each added only when its
 * lookup returns entries. The constructor runs LoadData, then UpdateIsoText, then raises the
 * change notice for ExchMbxPolicies.
 */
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
    public class ExchMbxPolicyViewVM : UserControlViewModel<ExchMbxPolicyView>
    {

        #region Public Methods

        /// <summary>
        /// The setter raises no change notice, so code that replaces the list must raise it, as the
        /// constructor does.
        /// </summary>
        [LocalizeFromCollected]
        public List<MainSection> ExchMbxPolicies { get { return _exchMbxPolicies; } set { _exchMbxPolicies = value; }
        }


        #endregion

        #region Private Members

        private List<MainSection> _exchMbxPolicies = new List<MainSection>();
        #endregion

        #region Init Methods
        public ExchMbxPolicyViewVM(ExchMbxPolicyView view)
            : base(view)
        {
            LoadData();
            UpdateIsoText();
            OnPropertyChanged("ExchMbxPolicies");
        }

        private void LoadData()
        {
            // The list is reset first, so a repeated load starts from nothing.
            ExchMbxPolicies = new List<MainSection>();

            using (Db db = App.Current.Sdb.OpenDb())
            {
                // Only the count is read. Entries are then addressed by position, from 0 up to
                // count minus 1, and a count of zero builds nothing.
                int policyNum = Sql.ExecuteScalar<int>(db, "Select count(*) from dbo_PolicyEntry where potype = '9' ");

                if (policyNum > 0)
                {

                    ICollection<SdKeyValueLT> values = new List<SdKeyValueLT>();

                    for (int i = 0; i < policyNum; i++)
                    {
                        int policyId = 0;
                        policyId = i + 1;

                        // Header numbers are one-based. A count of 2 gives headers 1 and 2, built
                        // from lookups at indices 0 and 1.
                        MainSection main = new MainSection { MainSectionHeader = LtString.Format("ExchMbxPolicyIndexed_LT", policyId) };

                        // The general entries have no emptiness check and always land in the main
                        // section itself.
                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMBXPolicyGen", i);
                        main.MainSectionInfo.AddRange(values);
                        values.Clear();

                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMBXPolicyOptions", i);
                        // A tab becomes a subsection only when its lookup is non-empty, so later
                        // subsections move up when an earlier tab has no data.
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "OptionsTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }

                        // Empties the previous result before the variable is pointed at the next
                        // lookup.
                        values.Clear();
                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMBXPolicyHeadTail", i);
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "HeadTailTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }

                        values.Clear();
                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMBXPolicyOffline", i);
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "OfflineTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }

                        values.Clear();
                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMBXPolicyAdv", i);
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "AdvTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }

                        values.Clear();
                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMBXPolicyAppCache", i);
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "AppCacheTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }

                        // The section is appended only after all five tab lookups have run.
                        ExchMbxPolicies.Add(main);
                    }

                }

            }
        }
        #endregion

    }
}
