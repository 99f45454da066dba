/*
 * Builds the data behind the FSA folder policy view from the policy entries whose potype is '1'.
 * Each entry becomes a MainSection numbered from 1, holding its general key/value list and, when
 * that lookup has entries, a Targets subsection. The constructor fills the list, calls
 * UpdateIsoText and then raises the change notice for FSAFolderPolicies.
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
    public class FSAFolderPolicyViewVM : UserControlViewModel<FSAFolderPolicyView>
    {

        #region Public Methods

        [LocalizeFromCollected]
        public List<MainSection> FSAFolderPolicies { get { return _fsaFolderPolicies; } set { _fsaFolderPolicies = value; }
        }


        #endregion

        #region Private Members

        private List<MainSection> _fsaFolderPolicies = new List<MainSection>();
        #endregion

        #region Init Methods
        public FSAFolderPolicyViewVM(FSAFolderPolicyView view)
            : base(view)
        {
            LoadData();
            UpdateIsoText();
            OnPropertyChanged("FSAFolderPolicies");


        }


        private void LoadData()
        {
            // The list is replaced rather than cleared, so a reference taken earlier still shows
            // the old contents.
            FSAFolderPolicies = new List<MainSection>();

            using (Db db = App.Current.Sdb.OpenDb())
            {
                // With a count of zero or less the loop never runs and the list stays empty.
                int policyNum = Sql.ExecuteScalar<int>(db, "Select count(*) from dbo_PolicyEntry where potype = '1'");

                if (policyNum > 0)
                {

                    ICollection<SdKeyValueLT> values = new List<SdKeyValueLT>();

                    for (int i = 0; i < policyNum; i++)
                    {

                        int policyId = 0;
                        policyId  = i + 1;

                        // Policy i is shown as number i + 1, so the lookup at index 0 appears as
                        // policy 1.
                        MainSection main = new MainSection{MainSectionHeader = LtString.Format("FSAFolderPolicyIndexed_LT", policyId)};

                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "FSAFolderPolicyGen", i);
                        main.MainSectionInfo.AddRange(values);
                        values.Clear();

                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "FSAFolderPolicyTargets", i);
                        // The Targets tab is left out entirely when its lookup returns nothing.
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "TargetsTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }

                        FSAFolderPolicies.Add(main);

                    }

                }

            }
        }
        #endregion

    }
}
