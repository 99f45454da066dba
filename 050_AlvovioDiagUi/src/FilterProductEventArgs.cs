using System;
using System.Collections.Generic;
using Alvovio.Help;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// The products a page shows in the product list (AppUi.FilterProductList), and the page's
    /// mode.
    /// </summary>
    public class FilterProductEventArgs : EventArgs
    {
        public enum ModeType
        {
            Home,
            Home2Ui,
        }

        public FilterProductEventArgs(ModeType mode, List<Product> filterList)
        {
            Mode = mode;
            FilterList = filterList;
        }

        public ModeType Mode { get; private set; }
        public List<Product> FilterList { get; private set; }
    }
}
