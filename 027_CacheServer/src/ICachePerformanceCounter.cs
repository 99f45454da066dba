namespace CacheServer
{
    /// <summary>
    /// One counter of CachePerformance, installed or in memory.
    /// </summary>
    public interface ICachePerformanceCounter
    {
        long Value { get; set; }

        long Increment();

        long Decrement();
    }
}
