/*
 * Builds the Domino desktop policy tree as one localized MainSection for each policy entry of type
 * '13' in the diagnostics database. Each section holds a general key/value list and up to three
 * optional sub sections (advanced, options, vault cache). The constructor loads the data first,
 * then calls UpdateIsoText, then raises a change notification so the bound view picks up the new
 * list. LoadData keeps one Db open for the whole loop and queries SdKeyValuesTree once per policy
 * index for each of the four key names.
 */
using System.Collections.Generic;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Products
{

    [Localize]
    public class DominoDesktopPolicyViewVM : UserControlViewModel<DominoDesktopPolicyView>
    {
        #region Local Declarations
        [LocalizeFromCollected]
        public List<MainSection> DominoDesktopPolicies
        {
            // LoadData assigns a new list through this setter. The setter raises no notification,
            // so the constructor announces the change itself.
            get { return _dominoDesktopPolicies; }
            set { _dominoDesktopPolicies = value; }
        }
        private List<MainSection> _dominoDesktopPolicies = new List<MainSection>();
        #endregion

        #region Constructor

        public DominoDesktopPolicyViewVM(DominoDesktopPolicyView view) : base(view)
        {
            //Load Tree Node Items
            LoadData();

            //Complete Tree Item Loading
            UpdateIsoText();

            // This notification is needed because the setter used by LoadData stays silent, so
            // without it the view would not see the new list.
            OnPropertyChanged("DominoDesktopPolicies");
        }

        #endregion

        #region LoadData
        private void LoadData()
        {
            // The list is replaced before the count query, so an early return still leaves an
            // empty list for the view.
            DominoDesktopPolicies = new List<MainSection>();
            using (Db db = App.Current.Sdb.OpenDb())
            {
                //**Gets the number of desktop policies.
                int archiveShortcutsCount = Sql.ExecuteScalar<int>(db, "Select count(*) from dbo_PolicyEntry where potype = '13'");

                // A zero count ends the load with no sections, and the constructor still goes on
                // to UpdateIsoText and the notification.
                if (archiveShortcutsCount <= 0) return;

                ICollection<SdKeyValueLT> sdKeyValueLTs = new List<SdKeyValueLT>();

                // The index vaults is zero-based and is passed to each key/value query, while the
                // header shows vaults+1. With a count of 3, the queries use 0, 1 and 2 and the
                // headers read 1, 2 and 3.
                for (int vaults = 0; vaults < archiveShortcutsCount; vaults++)
                {
					int indNum = 0;
					indNum = vaults+1;
                    MainSection section = new MainSection { MainSectionHeader = LtString.Format("DominoDesktopPolicyIndexed_LT",indNum) };
                    // General settings for policy index vaults; these rows go straight into the
                    // section, with no emptiness check.
                    sdKeyValueLTs = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "DominoDeskPolicyGen",vaults);
                    //**Adds the General Section Information
                    section.MainSectionInfo.AddRange(sdKeyValueLTs);
                    sdKeyValueLTs.Clear();

                    #region Advanced Tab
                    //**If the Object type 1 (Advanced Tab) contains data, add a new sub section for the tree view item
                    sdKeyValueLTs = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "DomDeskPolicyAdv",vaults);
                    // A sub section is added only when its query returned rows, so tabs with no
                    // data do not appear under the policy node.
                    if (sdKeyValueLTs.Count > 0)
                    {
                        SubSection subsection = new SubSection();
                        subsection.SubSectionHeader = "AdvTab_LT";
                        subsection.SubSectionInfo.AddRange(sdKeyValueLTs);
                        section.SubSections.Add(subsection);
                    }
                    sdKeyValueLTs.Clear();					
                    #endregion

                    #region Options Tab
                    //**If the Object type 2 (Options Tab) contains data, add a new sub section for the tree view item
                    sdKeyValueLTs = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "DomDeskPolicyOptions",vaults);
                    if (sdKeyValueLTs.Count > 0)
                    {
                        SubSection subsection = new SubSection();
                        subsection.SubSectionHeader = "OptionsTab_LT";
                        subsection.SubSectionInfo.AddRange(sdKeyValueLTs);
                        section.SubSections.Add(subsection);
                    }
                    sdKeyValueLTs.Clear();
                    #endregion

                    #region Vaultcahce Tab
                    //**If the Object type 3 (Vaultcache Tab) contains data, add a new sub section for the tree view item
                    sdKeyValueLTs = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "DomDeskPolicyVaultCache", vaults);
                    // There is no Clear after this block; the variable is reassigned by the first
                    // query of the next iteration.
                    if (sdKeyValueLTs.Count > 0)
                    {
                        SubSection subsection = new SubSection();
                        subsection.SubSectionHeader = "VaultCacheTab_LT";
                        subsection.SubSectionInfo.AddRange(sdKeyValueLTs);
                        section.SubSections.Add(subsection);
                    }
                    #endregion

                    // The section is added after all three sub section checks, so the tree order
                    // follows the database index order.
                    DominoDesktopPolicies.Add(section);
                }
            }
        }
        #endregion
    }
}
