/*
 * A flow-document section that, on first load, adds a ParagraphRegKey heading for each path in
 * Keys and, for each key present and read without error, a TableRegValues table of its values.
 * When SubKeys is set and Values is empty, Keys is first replaced by an expanded list holding
 * every subkey path depth-first after its parent. When Values is not empty it limits the values
 * shown, and subkey handling passes to the table instead. Subclasses change the table by
 * overriding AddRegValues.
 */
using System.Collections.Generic;
using System.Windows;
using Alvovio.Diag.Os;
using System.Windows.Documents;

namespace Alvovio.Diag.Framework
{
    public class RegKeyList : Section
    {
        public List<string> Keys { get; set; }
        public List<string> Values { get; set; }
        public bool SubKeys { get; set; }
        public SystemView View { get; set; }

        public RegKeyList()
        {
            this.Keys = new List<string>();
            this.Values = new List<string>();
            View = SystemView.Default;
            this.Loaded += new RoutedEventHandler(RegKeyList_Loaded);
        }

        private void AddSubkeys()
        {
            List<string> keys = new List<string>();

            using (Db db = App.Current.Sdb.OpenDb())
            {
                foreach (string key in this.Keys)
                {
                    // Each listed key stays ahead of its subkeys, e.g. A, A\B, A\B\C, A\D.
                    keys.Add(key);
                    // A failed lookup or traversal keeps the key itself but adds none of its
                    // subkeys.
                    try
                    {
                        StRegKey regKey = StRegKey.LookupByPath(db, key, View);
                        AddSubkeys(db, keys, regKey);
                    }
                    catch
                    {
                    }
                }
            }

            // Replaces Keys so the display loop sees every subkey as its own entry.
            this.Keys = keys;
        }

        /**
        * Recursivly add the subkeys to the string list dest
        */
        private void AddSubkeys(Db db, List<string> dest, StRegKey key)
        {
            try
            {

                foreach (StRegKey subkey in key.GetSubkeys(View))
                {
                    // Path is the hive's full name and the traversed key path joined by a
                    // backslash, so it can be looked up again by path.
                    dest.Add(Win.StRegEnum.GetFullName(subkey.Hive) + "\\" + subkey.TraversedPath.KeyPath);
                    AddSubkeys(db, dest, subkey);
                }
            }
            catch
            {
            }
        }


        void RegKeyList_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached so the expansion and blocks are added only once.
            this.Loaded -= new RoutedEventHandler(RegKeyList_Loaded);


            bool noValues = this.Values.Count == 0;
            bool addSubkeys = SubKeys && noValues;

            if (addSubkeys)
            {
                AddSubkeys();
            }

            using (Db db = App.Current.Sdb.OpenDb())
            {
                foreach (string key in this.Keys)
                {
                    StRegKey regKey = DisplayRegKey(db, key);
                    // Keys that are absent or failed keep only their heading paragraph.
                    if (StRegKey.IsPresent(regKey) && regKey.Error == Win.WinError.Success)
                    {
                        AddRegValues(regKey);
                    }
                }
            }

        }

        protected StRegKey DisplayRegKey(Db db, string key)
        {
            ParagraphRegKey para = new ParagraphRegKey(db, key, View);
            this.Blocks.Add(para);
            return para.RegKey;
        }

        protected virtual void AddRegValues(StRegKey regKey)
        {
            bool noValues = this.Values.Count == 0;
            // SubKeys reaches the table only when a value filter is given, since without a filter
            // subkeys were already listed as separate keys; null means no filter.
            bool addSubkeys = this.SubKeys && !noValues;
            this.Blocks.Add(new TableRegValues(regKey, addSubkeys, noValues ? null : this.Values));
        }

    }
}
