using System.Collections.Generic;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Products
{

    /// <summary>
    /// Tree of mailbox policies shown one top-level node per policy, each with optional child nodes
    /// for the settings tabs that hold data.
    /// </summary>
    [Localize]
    public class ExchMbxPolicyViewVM : UserControlViewModel<ExchMbxPolicyView>
    {
        #region Local Declarations
        [LocalizeFromCollected]
        public List<MainSection> ExchMbxPolicies
        {
            get { return _exchMbxPolicies; }
            set { _exchMbxPolicies = value; }
        }
        private List<MainSection> _exchMbxPolicies = new List<MainSection>();
        #endregion

        #region Constructor

        public ExchMbxPolicyViewVM(ExchMbxPolicyView view)
            : base(view)
        {
            //Load Tree Node Items
            LoadData();

            //Complete Tree Item Loading
            UpdateIsoText();

            OnPropertyChanged("ExchMbxPolicies");
        }

        #endregion

        #region LoadData
        /// <summary>
        /// Rebuilds the whole list on each call, so repeat calls replace rather than append earlier
        /// results.
        /// </summary>
        public void LoadData()
        {
            ExchMbxPolicies = new List<MainSection>();
            using (Db db = App.Current.Sdb.OpenDb())
            {
                //**Gets the number of mailbox policies.
                int exchMbxPolicyCount = Sql.ExecuteScalar<int>(db, "Select count(*) from dbo_PolicyEntry where potype = '3' ");
                // With no policies the method returns from inside the using block, so the trailing
                // UpdateIsoText and property-changed notification are skipped and the view keeps
                // the empty list assigned above.
                if (exchMbxPolicyCount <= 0) return;

                ICollection<SdKeyValueLT> sdKeyValueLTs = new List<SdKeyValueLT>();

                // The loop index is passed as the zero-based policy index to every lookup, while
                // the header shows it one-based, so policy 0 is titled with 1.
                for (int mailbox = 0; mailbox < exchMbxPolicyCount; mailbox++)
                {
                    int indNum = 0;
                    indNum = mailbox + 1;
                    // The header is a localizable format key; the number is filled in when iso
                    // text is applied.
                    MainSection section = new MainSection { MainSectionHeader = LtString.Format("ExchMbxPolicyIndexed_LT", indNum) };

                    // Each lookup reassigns the variable to a fresh list, so the Clear calls
                    // between steps only empty a list whose items were already copied by AddRange.
                    sdKeyValueLTs = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMbxPolicyGen", mailbox);
                    //**Adds the General Section Information
                    section.MainSectionInfo.AddRange(sdKeyValueLTs);
                    sdKeyValueLTs.Clear();

                    #region Shortcut Content Tab
                    //**If the Object type 1 (ShortcutContent) contains data, add a new sub section for the tree view item
                    sdKeyValueLTs = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMbxPolicyShortcut", mailbox);
                    // Tabs with no collected values get no sub node, so a policy can show anywhere
                    // from zero to five tab nodes.
                    if (sdKeyValueLTs.Count > 0)
                    {
                        SubSection subsection = new SubSection();
                        subsection.SubSectionHeader = "ShortcutContent_LT";
                        subsection.SubSectionInfo.AddRange(sdKeyValueLTs);
                        section.SubSections.Add(subsection);
                    }
                    sdKeyValueLTs.Clear();

                    //**If the Object type 2 (ArchiveRule) contains data, add a new sub section to the previously created tree view item.
                    sdKeyValueLTs = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMbxPolicyArchiveRule", mailbox);
                    if (sdKeyValueLTs.Count > 0)
                    {
                        SubSection subsection = new SubSection();
                        subsection.SubSectionHeader = "ArchiveRule_LT";
                        subsection.SubSectionInfo.AddRange(sdKeyValueLTs);
                        section.SubSections.Add(subsection);
                    }
                    sdKeyValueLTs.Clear();

                    //**If the Object type 3 (ArchiveActions) contains data, add a new sub section to the previously created tree view item.
                    sdKeyValueLTs = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMbxPolicyArchiveAction", mailbox);
                    if (sdKeyValueLTs.Count > 0)
                    {
                        SubSection subsection = new SubSection();
                        subsection.SubSectionHeader = "ArchivActions_LT";
                        subsection.SubSectionInfo.AddRange(sdKeyValueLTs);
                        section.SubSections.Add(subsection);
                    }
                    sdKeyValueLTs.Clear();

                    //**If the Object type 4 (ShortcutDelete) contains data, add a new sub section to the previously created tree view item.
                    sdKeyValueLTs = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMbxPolicyShortcutDelete", mailbox);
                    if (sdKeyValueLTs.Count > 0)
                    {
                        SubSection subsection = new SubSection();
                        subsection.SubSectionHeader = "ShortcutDelete_LT";
                        subsection.SubSectionInfo.AddRange(sdKeyValueLTs);
                        section.SubSections.Add(subsection);
                    }
                    sdKeyValueLTs.Clear();

                    //**If the Object type 5 (ExchMbxPolicyMovedItems) contains data, add a new sub section to the previously created tree view item.
                    sdKeyValueLTs = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMbxPolicyMovedItems", mailbox);
                    if (sdKeyValueLTs.Count > 0)
                    {
                        SubSection subsection = new SubSection();
                        subsection.SubSectionHeader = "MovedItems_LT";
                        subsection.SubSectionInfo.AddRange(sdKeyValueLTs);
                        section.SubSections.Add(subsection);
                    }
                    sdKeyValueLTs.Clear();

                    //**If the Object type 6 (ExchMbxPolicyAdv) contains data, add a new sub section to the previously created tree view item.
                    sdKeyValueLTs = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "ExchMbxPolicyAdv", mailbox);
                    if (sdKeyValueLTs.Count > 0)
                    {
                        SubSection subsection = new SubSection();
                        subsection.SubSectionHeader = "AdvancedSettings_LT";
                        subsection.SubSectionInfo.AddRange(sdKeyValueLTs);
                        section.SubSections.Add(subsection);
                    }

                    // Only the last tab lookup is not cleared, which is harmless since the next
                    // iteration reassigns the variable.
                    ExchMbxPolicies.Add(section);

                    #endregion
                }
            }
            //**Complete the Tree Item Loading
            UpdateIsoText();

            // Raised again after loading so a view bound before this call picks up the replaced
            // list.
            OnPropertyChanged("ExchMbxPolicies");
        }

        #endregion
    }
}
