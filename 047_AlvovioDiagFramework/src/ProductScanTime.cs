/*
 * Keeps the total elapsed scan time for each product with a Stopwatch. Start and Stop may be
 * called many times and the time adds up. Find hands back the list entry for a product, creating
 * and appending one if there is none.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    public class ProductScanTime
    {
        private readonly Stopwatch _Stopwatch = new Stopwatch();

        public ProductScanTime(string product)
        {
            Product = product;
        }
        
        public TimeSpan ScanTime { get { return _Stopwatch.Elapsed; } }

        public string Product { get; private set; }

        public void Start()
        {
            _Stopwatch.Start();
        }

        public void Stop()
        {
            _Stopwatch.Stop();
        }

        public static ProductScanTime Find(List<ProductScanTime> list, string product)
        {
            // With no list, a fresh instance is returned and not stored anywhere, so the time it
            // measures is not kept.
            if (list == null) return new ProductScanTime(product);

            var item = list.Find(p=>p.Product == product);
            if (item != null) return item;

            item = new ProductScanTime(product);
            list.Add(item);
            return item;
        }
    }
}
