/*
 * Builds the data behind the Exchange desktop policy view. LoadData counts the policy entries
 * whose potype is '12'. For each one it creates a MainSection with its general key/value list and
 * up to seven subsections, one for each tab lookup that returns entries. The constructor runs
 * LoadData, then UpdateIsoText, then raises the change notice for ExchDesktopPolicies, whose
 * setter raises none.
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
    public class ExchDesktopPolicyViewVM : UserControlViewModel<ExchDesktopPolicyView>
    {

        #region Public Methods

        [LocalizeFromCollected]
        public List<MainSection> ExchDesktopPolicies { get { return _exchDesktopPolicies; } set { _exchDesktopPolicies = value; }
        }


        #endregion

        #region Private Members

        private List<MainSection> _exchDesktopPolicies = new List<MainSection>();
        #endregion

        #region Init Methods
        public ExchDesktopPolicyViewVM(ExchDesktopPolicyView view)
            : base(view)
        {
            LoadData();
            UpdateIsoText();
            OnPropertyChanged("ExchDesktopPolicies");


        }
        private void LoadData()
        {

            // A new list is made on every load, so sections never pile up across calls.
            ExchDesktopPolicies = new List<MainSection>();

            // The using block disposes the Db once every policy is built, and also when a lookup
            // throws partway through.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                // A count of zero or less skips the whole block and leaves the list empty.
                int policyNum = Sql.ExecuteScalar<int>(db, "Select count(*) from dbo_PolicyEntry where potype = '12' ");

                if (policyNum > 0)
                {
                
                    // The first lookup discards this empty list. The variable is only reused to
                    // hold each tab's result in turn.
                    ICollection<SdKeyValueLT> values = new List<SdKeyValueLT>();

                    for (int i = 0; i < policyNum; i++)
                    {
                        int policyId = 0;
                        // This one-based number is used only in the header, while the lookups take
                        // the zero-based i. For the third entry, i is 2 and the header shows 3.
                        policyId = i + 1;

                        MainSection main = new MainSection { MainSectionHeader = LtString.Format("ExchDesktopPolicyIndexed_LT", policyId) };

                        // The general entries go straight into the main section, with no emptiness
                        // check.
                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchDeskPolicyGen", i);
                        main.MainSectionInfo.AddRange(values);
                        values.Clear();

                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchDeskPolicyOptions", i);
                        // An empty lookup adds no subsection. The tabs keep the fixed order
                        // Options, WebApps, VaultCache, AdvOutlook, AdvOWA, AdvVC, AdvVirVault,
                        // and missing ones leave no gap.
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "OptionsTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }

                        // Clear empties the previous lookup's list before the variable is pointed
                        // at the next result. The same step repeats between the later tabs.
                        values.Clear();
                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchDeskPolicyWebApps", i);
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "WebAppsTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }
                        values.Clear();

                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchDeskPolicyVaultCache", i);
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "VaultCacheTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }

                        values.Clear();
                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchDeskPolicyAdvOutlook", i);
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "AdvOutlookTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }
                        values.Clear();

                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchDeskPolicyAdvOWA", i);
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "AdvOWATab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }
                        values.Clear();

                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchDeskPolicyAdvVC", i);
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "AdvVaultCacheTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }
                        values.Clear();

                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchDeskPolicyAdvVirVault", i);
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "AdvVirVaultTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }

                        // The section is appended only after all its subsections exist, so the
                        // list never holds a partly built policy.
                        ExchDesktopPolicies.Add(main);
                        
                    }

                }

            }

        }

        #endregion

    }
}
