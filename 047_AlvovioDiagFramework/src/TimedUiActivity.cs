/*
 * Times a UI activity with a stopwatch and, on Stop, sends a JSON ping with the elapsed whole
 * seconds. When product short names are given, Start hands a shared list to
 * ScriptEngine.Current.ProductScans. Stop then detaches that list, stops each entry and copies its
 * time onto the matching product before sending the products ping. Start must come before Stop.
 * Start returns the instance so that construction and start can be chained.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Reporting;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Alvovio.Help.Pings;
using System.Diagnostics;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Records the amount of time spent on a UI activity.
    /// </summary>
    public class TimedUiActivity
    {
        /// <summary>
        /// Shared with ScriptEngine between Start and Stop; only entries placed in it get timed.
        /// </summary>
        private readonly List<ProductScanTime> _ProductScanTimes = new List<ProductScanTime>();
        private readonly Stopwatch _Stopwatch = new Stopwatch();
        /// <summary>
        /// One entry for each short name, all stamped with the session id read once at
        /// construction.
        /// </summary>
        private readonly List<ProductShortNameTimed> _Products = new List<ProductShortNameTimed>();
        private readonly UiActivityType _Activity;
        private readonly UiModeType _UiMode;
        public ProdScan.CategoryType Category { get; set; }

        public TimedUiActivity(UiActivityType activity, UiModeType uiMode)
        {
            _Activity = activity;
            _UiMode = uiMode;
        }

        public TimedUiActivity(UiActivityType activity, UiModeType uiMode, IEnumerable<String> productShortNames)
            : this(activity, uiMode)
        {
            var sessionId = UserSdb.Current.Sdb.Settings.SessionId;
            foreach (var shortName in productShortNames)
            {
                _Products.Add(new ProductShortNameTimed(shortName, sessionId));
            }
        }

        public TimedUiActivity Start()
        {
            // With no products, ProductScans is left as it is on start, yet Stop sets it to null
            // in either case.
            if (_Products.Count > 0)
                ScriptEngine.Current.ProductScans = _ProductScanTimes;
            _Stopwatch.Start();
            return this;
        }

        public void Stop()
        {
            _Stopwatch.Stop();
            ScriptEngine.Current.ProductScans = null;
            foreach (ProductScanTime productScanTime in _ProductScanTimes)
            {
                productScanTime.Stop();
            }
            if (_Products.Count == 0)
            {
                SendUiAction();
                return;
            }
            SendUiActionProducts();
        }

        private void SendUiActionProducts()
        {
            foreach (ProductShortNameTimed product in _Products)
            {
                // Find returns the first match, so duplicate names all get the first time. A
                // product with no recorded scan keeps its existing Seconds.
                ProductScanTime productScanTime = _ProductScanTimes.Find(p => p.Product == product.ShortName);
                if (productScanTime != null)
                    product.Seconds = (int)productScanTime.ScanTime.TotalSeconds;
            }
            // ProductCnt counts all names given, not only those with a recorded scan time.
            var ping = new UiActionProductsTimed
                           {
                               Activity = _Activity,
                               Category = Category,
                               Mode = _UiMode,
                               ProductCnt = _Products.Count,
                               Products = _Products,
                               Seconds = (Int32) _Stopwatch.Elapsed.TotalSeconds
                           };
            JsonPing.Send(ping);
        }

        private void SendUiAction()
        {
            // Without products, the ping reports ProductCnt 0 and only the overall elapsed time.
            var ping = new UiActionTimed
            {
                Activity = _Activity,
                Category = Category,
                Mode = _UiMode,
                ProductCnt = 0,
                Seconds = (Int32)_Stopwatch.Elapsed.TotalSeconds
            };
            JsonPing.Send(ping);
        }
    }
}
