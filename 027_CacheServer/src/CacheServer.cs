namespace CacheServer
{
    using System;
    using System.Configuration;
    using System.Linq;
    using System.Reflection;
    using System.ServiceModel;
    using System.Timers;
    using CacheServerShared;
    using log4net;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// One instance serves every call and calls run concurrently, so all clients share the cache,
    /// the counters and the timer.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CacheServer : ICacheServer 
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Timer cacheCleanupTimer;

        public CacheServer() : this(null)
        {
        }

        public CacheServer(ICacheConfiguration config = null)
        {
            Log.Debug("Creating new CacheServer");
            Configuration = config;

            // Without an injected configuration, settings come from the "cache.server" section of
            // the executable's config file.
            if (Configuration == null)
            {
                // Get the application configuration file.
                System.Configuration.Configuration appConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                AppCacheConfigurationSection ackSettings = (AppCacheConfigurationSection)appConfig.GetSection(AppCacheConfigurationSection.ConfigurationSection);
                Configuration = ackSettings.Configuration;
            }

            Cache = new CacheManager(Configuration);
            // Elapsed is raised on thread-pool threads and AutoReset defaults to true, so ticks
            // can overlap; CleanCache returns -1 for an overlapping tick.
            cacheCleanupTimer = new Timer();
            cacheCleanupTimer.Elapsed += this.OnCacheCleanupTimer;
            cacheCleanupTimer.Interval = Configuration.CacheCleanupTimerInterval;
            cacheCleanupTimer.Start();
        }

        ~CacheServer()
        {
            cacheCleanupTimer.Stop();
        }

        public ICacheManager Cache { get; private set; }

        public ICacheConfiguration Configuration { get; private set; }

        /// <summary>
        /// The reported length is checked first, then the client id, then the version, so a length
        /// mismatch throws HashParseException before the ids are parsed.
        /// </summary>
        public bool Submit(string clientid, string revision, string length, string hash)
        {
            Log.DebugFormat("Submitting cache entry rev = {0} / length = {1} / hash = {2} / id = {3}", revision, length, hash, clientid);
            ValidateReportedHashLength(length, hash);
            return this.Submit(new CacheEntry.Client(clientid), new DefinitionVersion(revision), hash);
        }

        public bool Request(string revision, string length, string hash)
        {
            Log.DebugFormat("Requesting cache entry rev = {0} / length = {1} / hash = {2}", revision, length, hash);
            ValidateReportedHashLength(length, hash);
            return this.Request(new DefinitionVersion(revision), hash);
        }

        public bool Submit(CacheEntry.IClient clientid, DefinitionVersion def, string hash)
        {
            Log.DebugFormat("Submitting cache entry rev = {0} / hash = {1} / id = {2}", def, hash, clientid);
            bool vote = Cache.AddVote(hash, def, clientid);
            // Counted only after AddVote returns, so a submission that throws is not counted.
            CachePerformance.Counters.Submits.Increment();
            return vote;
        }

        public bool Request(DefinitionVersion revision, string hash)
        {
            Log.DebugFormat("Requesting cache entry rev = {0} / hash = {1}", revision, hash);
            bool found = Cache.FindEntry(hash, revision);
            
            CachePerformance.Counters.Requests.Increment();
            return found;
        }

        public bool[] Bulk(string clientid, string revision, string length, BulkRequest bulkRequest)
        {
            CacheEntry.Client client = new CacheEntry.Client(clientid);
            DefinitionVersion definitionVersion = new DefinitionVersion(revision);
            ushort hashLength;

            // We only want this one at a time, on the chance the client sends
            // both a request count that is less than a submission length and a
            // hash length that is shorter.
            ParseHashLength(length, out hashLength);

            // The client and version are parsed before this check, so malformed ids throw even for
            // a null batch.
            if (bulkRequest == null)
            {
                Log.DebugFormat("Received null bulk request from client = {0} / rev = {1}", clientid, revision);
                return new bool[0];
            }

            int requestCount = 0;
            int submissionCount = 0;

            if (bulkRequest.Requests != null)
            {
                requestCount = bulkRequest.Requests.Length;
            }

            if (bulkRequest.Submissions != null)
            {
                submissionCount = bulkRequest.Submissions.Length;
            }

            Log.DebugFormat("Bulk request client = {0} / rev = {1} / requests = {2} / submissions {3}", clientid, revision, requestCount, submissionCount);

            int index = 0;
            // Requests fill results first, then submissions, each in array order: 2 requests and 3
            // submissions use indexes 0-1 and 2-4.
            bool[] results = new Boolean[requestCount + submissionCount];
            ProcessBulkRequestArray(client, definitionVersion, hashLength, bulkRequest.Requests, results, ref index, false);
            ProcessBulkRequestArray(client, definitionVersion, hashLength, bulkRequest.Submissions, results, ref index, true);

            return results;
        }

        private void ProcessBulkRequestArray(CacheEntry.IClient client, DefinitionVersion definitionVersion, ushort hashLength, string[] requests, bool[] results, ref int index, bool submit)
        {
            if (requests != null)
            {
                foreach (string request in requests)
                {
                    bool result = false;
                    try
                    {
                        ValidateReportedHashLength(hashLength, request);
                        if (submit)
                        {
                            result = this.Submit(client, definitionVersion, request);
                        }
                        else
                        {
                            result = this.Request(definitionVersion, request);
                        }
                    }
                    catch (HashParseException e)
                    {
                        Log.DebugFormat("Bulk {0} HashParseException: {1}", submit ? "submit" : "request", e.Message);
                    }
                    // index advances for every element, including failed ones, so each result
                    // lines up with its input.
                    results[index++] = result;
                }
            }
        }

        private void OnCacheCleanupTimer(object source, ElapsedEventArgs e)
        {
            Cache.CleanCache();
        }

        private void ParseHashLength(string length, out ushort hashLength)
        {
            if (!ushort.TryParse(length, out hashLength))
            {
                Log.WarnFormat("The hash length '{0}' is invalid.", length);
                throw new HashParseException("The hash length is invalid.");
            }
        }

        private void ValidateReportedHashLength(string length, string hash)
        {
            ushort hashLength;
            this.ParseHashLength(length, out hashLength);
            ValidateReportedHashLength(hashLength, hash);
        }

        /// <summary>
        /// Compares against the string's character count, not its byte count.
        /// </summary>
        private void ValidateReportedHashLength(int length, string hash)
        {
            if (length != hash.Length)
            {
                Log.WarnFormat("The length:{0} reported for hash:{1} is not correct.", length, hash);
                throw new HashParseException("The reported hash length does not match the length of the hash.");
            }
        }
    }
}
