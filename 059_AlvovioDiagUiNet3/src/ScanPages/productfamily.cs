/*
 * Groups products that share a family name into one named, checkable tree node. Entries sort by
 * display name, case-insensitively in the current culture. The product count adds up the members'
 * counts, so a family of three items reports 3.
 */
using System;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    [Localize]
    public class ProductFamily : CheckableCollection<ProductItem>, IProductListEntry
    {
        public LtString Name { get; set; }
        public bool IsInitiallyExpanded { get; set; }

        public string ShortName { get { return ""; } }

        public int CompareTo(IProductListEntry that)
        {
            return String.Compare(this.Name.Text, that.Name.Text, StringComparison.CurrentCultureIgnoreCase);
        }

        public int ProductCount
        {
            get
            {
                int count = 0;
                foreach (var item in this)
                {
                    count += item.ProductCount;
                }
                return count;
            }
        }
    }
}
