/*
 * Builds the data behind the Domino mailbox policy view. The constructor runs LoadData, which
 * makes one MainSection for each policy entry whose potype is '8', then calls UpdateIsoText and
 * raises the change notice for DominoMbxPolicies. Each section holds its general key/value list,
 * an advanced subsection when that lookup returns entries, and three header-only subsections.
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
    public class DominoMbxPolicyViewVM : UserControlViewModel<DominoMbxPolicyView>
    {

        #region Public Methods

        /// <summary>
        /// The setter raises no change notice, so the constructor raises it itself once LoadData
        /// has replaced the list.
        /// </summary>
        [LocalizeFromCollected]
        public List<MainSection> DominoMbxPolicies { get { return _dominombxPolicies; } set { _dominombxPolicies = value; }
        }


        #endregion

        #region Private Members

        private List<MainSection> _dominombxPolicies = new List<MainSection>();
        #endregion

        #region Init Methods
        public DominoMbxPolicyViewVM(DominoMbxPolicyView view)
            : base(view)
        {
            LoadData();
            UpdateIsoText();
            OnPropertyChanged("DominoMbxPolicies");


        }
        private void LoadData()
        {

            // A fresh list is made on every load, so a repeated call never appends to earlier
            // sections.
            DominoMbxPolicies = new List<MainSection>();

            using (Db db = App.Current.Sdb.OpenDb())
            {
                // Only the count is read. Policy n is then looked up by its zero-based position i,
                // not by a stored id.
                int policyNum = Sql.ExecuteScalar<int>(db, "Select count(*) from dbo_PolicyEntry where potype = '8'");

                if (policyNum > 0)
                {

                    ICollection<SdKeyValueLT> values = new List<SdKeyValueLT>();

                    for (int i = 0; i < policyNum; i++)
                    {
                        int polciyId = 0;
                        polciyId = i + 1;

                        // The header number is one-based. With a count of 3, the headers are
                        // numbered 1, 2 and 3 while the lookups below use 0, 1 and 2.
                        MainSection main = new MainSection { MainSectionHeader = LtString.Format("DominoMbxPolicyIndexed_LT", polciyId) };

                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "DomMbxPolicyGen", i);
                        main.MainSectionInfo.AddRange(values);
                        values.Clear();

                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "DomMbxPolicyAdv", i);
                        // The advanced subsection is added only when its lookup returns entries.
                        // The three subsections after it are added for every policy, with a header
                        // and no entries.
                        if (values.Count > 0)
                        {
                            SubSection ss = new SubSection();
                            ss.SubSectionHeader = "AdvTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }
                        SubSection sArchive = new SubSection();
                        sArchive.SubSectionHeader = "ArchiveRule_LT";
                        main.SubSections.Add(sArchive);

                        SubSection sEvents = new SubSection();
                        // Unlike the two neighbouring headers, which keep the raw key, this one is
                        // resolved through LtString.GetText before it is stored.
                        sEvents.SubSectionHeader = LtString.GetText("ArchivActions_LT");
                        main.SubSections.Add(sEvents);

                        SubSection sContent = new SubSection();
                        sContent.SubSectionHeader = "ShortcutContent_LT";
                        main.SubSections.Add(sContent);

                        DominoMbxPolicies.Add(main);
                    }

                }

            }

        }

        #endregion

    }
}
