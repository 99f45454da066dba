/*
 * Records UI actions for diagnostics reporting. Timed actions carry a duration and a product
 * count, optionally with per-product timings, and two factories build UiActionProducts2 entries
 * for copy and remove activities under the ProactiveServices category.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Reporting
{
    public class UiActionTimed : UiAction
    {
        int _seconds;
        public int Seconds
        {
            get { return _seconds; }
            set { _seconds = value; }
        }

        int _productCnt;
        public int ProductCnt
        {
            get { return _productCnt; }
            set { _productCnt = value; }
        }
    }

    /// <summary>
    /// Products stays null until assigned.
    /// </summary>
    public class UiActionProductsTimed : UiActionTimed
    {
        List<ProductShortNameTimed> _products;
        public List<ProductShortNameTimed> Products
        {
            get { return _products; }
            set { _products = value; }
        }
    }

    public class UiActionCopy
    {
        /// <summary>
        /// PerRegistration = 3 continues the implicit numbering Lpa = 0, Spe = 1, ThreatScan = 2.
        /// </summary>
        public enum CopyType { Lpa, Spe, ThreatScan,
            PerRegistration = 3,
        }

        /// <summary>
        /// Data holds the enum name, so CopyType.Spe gives "Spe", and Data2 holds the count as
        /// text, so 5 gives "5".
        /// </summary>
        public static UiActionProducts2 Create(CopyType type, int count)
        {
            return new UiActionProducts2()
            {
                Activity = UiActivityType.Copy,
                Category = Alvovio.Diag.Database.ProdScan.CategoryType.ProactiveServices,
                Data = type.ToString(),
                Data2 = count.ToString()
            };
        }
    }

    public class UiActionRemove
    {
        /// <summary>
        /// ThreatScan is 0, so StartRemove = 1 matches its implicit value.
        /// </summary>
        public enum Type { ThreatScan,
            StartRemove = 1,
        }

        /// <summary>
        /// Mirrors the copy factory, except Activity is Remove.
        /// </summary>
        public static UiActionProducts2 Create(Type type, int count)
        {
            return new UiActionProducts2()
            {
                Activity = UiActivityType.Remove,
                Category = Alvovio.Diag.Database.ProdScan.CategoryType.ProactiveServices,
                Data = type.ToString(),
                Data2 = count.ToString()
            };
        }
    }
}
