/*
 * Collects the product names passed with the Prods command-line option into a set, for use in
 * place of the configured product list. The constructor splits the option on commas, trims each
 * entry, skips blank entries and stores the rest lower-cased under invariant rules. Contains
 * lower-cases its query the same way, so lookups ignore case. If there is no command-line object
 * or no Prods option, the set stays empty and Count is zero.
 */
using Alvovio.Help;
using Alvovio.Help.Globals;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework {

    // allows caller to pass a list of products on the command line instead of 
    // for SD to figure out the list from what's configured (like in HealthCheck).
    public class CmdLineProducts : IEnumerable<string> {

        private Set<string> products = new Set<string>();

        public CmdLineProducts() {
            if (BrileRoProperties.Current != null && BrileRoProperties.Current.CmdLine != null && BrileRoProperties.Current.CmdLine.IsCmdLineOption(CmdLineOption.Prods)) {
                var cmdprodstr = BrileRoProperties.Current.CmdLine.GetCmdOption<string>(CmdLineOption.Prods);
                if (!string.IsNullOrEmpty(cmdprodstr)) {
                    // Example: " Abc, ,Def" yields "abc" and "def", and the blank middle entry is
                    // skipped.
                    foreach (var cmd in cmdprodstr.Split(','))
                    {
                        var trimmed = cmd.Trim();
                        if (trimmed != "")
                        {
                            products.Add(trimmed.ToLowerInvariant());
                        }
                    }
                }
            }
        }

        public bool Contains(string shortname) {
            // shortname must not be null, because it is lower-cased before the lookup.
            return products.Contains(shortname.ToLowerInvariant());
        }

        public int Count {
            get {
                return products.Count;
            }
        }

        public IEnumerator<string> GetEnumerator()
        {
            return products.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return products.GetEnumerator();
        }
    }
}
