namespace CacheServer
{
    using System.ServiceModel;

    /// <summary>
    /// Reports the status of the cache server it is given.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CacheStatusServer : ICacheStatusServer
    {
        private readonly CacheServer cacheServer;

        public CacheStatusServer(CacheServer cacheServer)
        {
            this.cacheServer = cacheServer;
        }

        public CacheStatus Status()
        {
            CachePerformance counters = CachePerformance.Counters;
            return new CacheStatus
            {
                Items = counters.Items.Value,
                CleanItems = counters.CleanItems.Value,
                Submits = counters.Submits.Value,
                Requests = counters.Requests.Value,
                VotesNeeded = cacheServer.Configuration.MinimumVotesNeeded
            };
        }
    }
}
