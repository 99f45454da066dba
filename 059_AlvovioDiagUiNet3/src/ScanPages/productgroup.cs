/*
 * Top-level checkable group of list entries that is always expanded. Its product count adds up its
 * entries, so a family of three plus one single product gives 4.
 */
using System;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    public class ProductGroup : CheckableCollection<IProductListEntry>
    {
        public String Name { get; set; }
        public bool IsInitiallyExpanded { get { return true; } }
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
