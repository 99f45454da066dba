namespace CacheServer
{
    /// <summary>
    /// Cache settings; AppCacheConfigurationSection reads them from the "cache.server" section.
    /// </summary>
    public interface ICacheConfiguration
    {
        byte MinimumVotesNeeded { get; }

        double CacheCleanupTimerInterval { get; }

        ulong MaximumMemoryUsage { get; }

        ulong MaximumCacheEntries { get; }

        uint CacheReductionAmount { get; }

        uint ConcurrencyLevel { get; }

        uint InitialCapacity { get; }
    }
}
