/*
 * Builds the data behind the FSA volume policy view from the policy entries whose potype is '0'.
 * Each entry becomes a MainSection numbered from 1, holding its general key/value list and, when
 * that lookup has entries, a Targets subsection. The constructor fills the list, calls
 * UpdateIsoText and then raises the change notice for FSAVolumePolicies.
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
    public class FSAVolumePolicyViewVM : UserControlViewModel<FSAVolumePolicyView>
    {

        #region Public Methods

        [LocalizeFromCollected]
        public List<MainSection> FSAVolumePolicies { get { return _fsaVolumePolicies; } set { _fsaVolumePolicies = value; }
        }


        #endregion

        #region Private Members

        private List<MainSection> _fsaVolumePolicies = new List<MainSection>();
        #endregion

        #region Init Methods
        public FSAVolumePolicyViewVM(FSAVolumePolicyView view)
            : base(view)
        {
            LoadData();
            UpdateIsoText();
            OnPropertyChanged("FSAVolumePolicies");


        }


        private void LoadData()
        {
            // A new list is made per load, so earlier sections are not carried over.
            FSAVolumePolicies = new List<MainSection>();

            using (Db db = App.Current.Sdb.OpenDb())
            {
                // A count of zero or less skips the loop and leaves the view with no sections.
                int policyNum = Sql.ExecuteScalar<int>(db, "Select count(*) from dbo_PolicyEntry where potype = '0'");

                if (policyNum > 0)
                {            

                    ICollection<SdKeyValueLT> values = new List<SdKeyValueLT>();

                    for (int i = 0; i < policyNum; i++)
                    {
                        
                        int polciyId = 0;
                        polciyId = i + 1;

                        // The header key and lookup keys are spelled FSAVolumn, unlike the class
                        // and property names. Changing that spelling here changes which keys are
                        // looked up.
                        MainSection main = new MainSection { MainSectionHeader = LtString.Format("FSAVolumnPolicyIndexed_LT", polciyId) };

                        // The lookups take the zero-based i while the header shows i + 1. The
                        // second policy is read at index 1 and titled 2.
                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "FSAVolumnPolicyGen", i);
                        main.MainSectionInfo.AddRange(values);

                        values.Clear();
                        // targets
                        values = SdKeyValuesTree.GetSdKeyValueLTList(db, "EV", "FSAVolumnPolicyTargets", i);
                        // A Targets subsection is added only when its lookup returns entries.
                        if (values.Count > 0)
                        {
                            SubSection  ss = new SubSection();
                            ss.SubSectionHeader = "TargetsTab_LT";
                            ss.SubSectionInfo.AddRange(values);
                            main.SubSections.Add(ss);
                        }
                      
                        // Each policy is appended only once its Targets check is done.
                        FSAVolumePolicies.Add(main);
                    }
                }

            }
        }

        #endregion

    }
}
