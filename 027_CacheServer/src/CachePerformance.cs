namespace CacheServer
{
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;

    using log4net;

    /// <summary>
    /// Opens the installed counter as writable (readOnly is false). The category must already
    /// exist.
    /// </summary>
    public class InstalledPerformanceCounter : ICachePerformanceCounter
    {
        private PerformanceCounter performanceCounter;

        public InstalledPerformanceCounter(string categoryName, string counterName)
        {
            performanceCounter = new PerformanceCounter(categoryName, counterName, false);
        }

        public long Value
        {
            get
            {
                return performanceCounter.RawValue;
            }

            set
            {
                // Setting RawValue replaces the value outright; the CacheManager constructor uses
                // this to zero the counters.
                performanceCounter.RawValue = value;
            }
        }

        public long Increment()
        {
            return performanceCounter.Increment();
        }

        public long Decrement()
        {
            return performanceCounter.Decrement();
        }
    }

    /// <summary>
    /// Used when the category is not installed. Interlocked keeps updates atomic across service
    /// threads, and the values live only in process memory.
    /// </summary>
    public class MemoryPerformanceCounter : ICachePerformanceCounter
    {
        long performanceCounter;

        public long Value
        {
            get
            {
                return Interlocked.Read(ref performanceCounter);
            }
            set
            {
                Interlocked.Exchange(ref performanceCounter, value);
            }
        }

        public long Increment()
        {
            return Interlocked.Increment(ref performanceCounter);
        }

        public long Decrement()
        {
            return Interlocked.Decrement(ref performanceCounter);
        }
    }

    /// <summary>
    /// A single instance is created once per process. The category check runs only then, so
    /// counters installed later are not picked up until a restart.
    /// </summary>
    public sealed class CachePerformance
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        public const string CategoryName = "Shared Insight Cache";
        public const string SubmitCounterName = "# of Submit Requests";
        public const string RequestCounterName = "# of Cache Requests";
        public const string ItemCounterName = "# of items in the cache";
        public const string CleanItemCounterName = "# of clean items in the cache";

        private static CachePerformance singleCachePerformance = new CachePerformance();

        private CachePerformance()
        {
            // Either all four counters are installed ones, or all four are in memory.
            if (PerformanceCounterCategory.Exists(CategoryName))
            {
                this.Submits = new InstalledPerformanceCounter(CategoryName, SubmitCounterName);
                this.Requests = new InstalledPerformanceCounter(CategoryName, RequestCounterName);
                this.Items = new InstalledPerformanceCounter(CategoryName, ItemCounterName);
                this.CleanItems = new InstalledPerformanceCounter(CategoryName, CleanItemCounterName);
            }
            else
            {
                Log.Error("The performance counters are not installed");

                this.Submits = new MemoryPerformanceCounter();
                this.Requests = new MemoryPerformanceCounter();
                this.Items = new MemoryPerformanceCounter();
                this.CleanItems = new MemoryPerformanceCounter();
            }
        }

        public static CachePerformance Counters
        {
            get
            {
                return singleCachePerformance;
            }
        }

        public ICachePerformanceCounter Submits { get; private set; }

        public ICachePerformanceCounter Requests { get; private set; }

        public ICachePerformanceCounter Items { get; private set; }

        public ICachePerformanceCounter CleanItems { get; private set; }
    }
}
