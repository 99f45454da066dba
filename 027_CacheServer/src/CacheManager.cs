namespace CacheServer
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using log4net;

    /// <summary>
    /// Holds one CacheEntry per hash and evicts the oldest entries when NeedToClean reports a limit
    /// is exceeded. Its methods are called concurrently from many service threads.
    /// </summary>
    public class CacheManager : ICacheManager
    {
        private const int MaxNumTriesToClean = 5;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private int cleaning;

        public CacheManager(ICacheConfiguration configuration)
        {
            Log.Debug("Creating new CacheManager");
            // The counters are shared by the whole process, so zeroing them here makes them count
            // only this manager's entries.
            CachePerformance.Counters.Items.Value = 0;
            CachePerformance.Counters.CleanItems.Value = 0;
            CachePerformance.Counters.Requests.Value = 0;
            CachePerformance.Counters.Submits.Value = 0;
            HashDictionary = new ConcurrentDictionary<Key, CacheEntry>((int)configuration.ConcurrencyLevel, (int)configuration.InitialCapacity);
            Configuration = configuration;
        }

        private ConcurrentDictionary<Key, CacheEntry> HashDictionary { get; set; }

        private ICacheConfiguration Configuration { get; set; }

        public bool AddVote(string hash, DefinitionVersion rev, CacheEntry.IClient client)
        {
            Key key = new Key(hash);
            CacheEntry addedItem = null;
            // GetOrAdd may run the factory on several racing threads but stores only one result.
            // addedItem records what this thread built, so it can tell whether its own entry was
            // stored.
            CacheEntry entry = HashDictionary.GetOrAdd(key, delegate(Key k)
            {
                Log.DebugFormat("Creating Entry: hash = {0} / def = {1} / id = {2}", hash, rev, client);
                return addedItem = new CacheEntry(Configuration, rev, client);
            });

            // Either the key already existed or another thread's entry was stored. A losing entry
            // was already counted by its constructor, so disposing it takes that count back before
            // voting on the stored entry.
            if (!ReferenceEquals(addedItem, entry))
            {
                if (addedItem != null)
                {
                    Log.DebugFormat("Unused Entry: hash = {0} / def = {1} / id = {2}", hash, rev, client);
                    addedItem.Dispose();
                }
                Log.DebugFormat("Voting Entry: hash = {0} / def = {1} / id = {2}", hash, rev, client);
                return entry.Vote(rev, client);
            }
            Log.DebugFormat("Added Entry: hash = {0} / def = {1} / id = {2}", hash, rev, client);
            // The new entry already holds this client's vote, so Vote is not called.
            return true;
        }

        public bool FindEntry(string hash, DefinitionVersion rev)
        {
            Log.DebugFormat("Finding Entry: hash = {0} / def = {1}", hash, rev);
            CacheEntry entry = null;
            if (HashDictionary.TryGetValue(new Key(hash), out entry))
            {
                // There is the possibility the item has been deleted here.
                // But if two are submitting at the same time then the item should
                // Be cleaned.
                if (entry.HasBeenVotedClean(rev))
                {
                    Log.Debug("The definition version has been voted clean.");
                    return true;
                }
                Log.Debug("The definition version has NOT been voted clean.");
                return false;
            }
            Log.Debug("Item is NOT in the dictionary.");
            return false;
        }

        public int CleanCache()
        {
            // Returns -1 while another timer tick is still cleaning, so two evictions never run at
            // the same time.
            if (AlreadyCleaning())
            {
                Log.Debug("Cache clean already in progress.");
                return -1;
            }

            int totalKeysRemovedThisSession = 0;
            try
            {
                Log.Debug("Checking if cache needs cleaning.");
                // The first round checks memory without forcing a collection. Later rounds force
                // one, so a full collection happens only after at least one eviction. The loop
                // stops after MaxNumTriesToClean rounds even if a limit is still exceeded.
                for (int tries = 0; tries < MaxNumTriesToClean && NeedToClean(0 != tries); tries++)
                {
                    int totalKeys = HashDictionary.Count;
                    // This is a percentage of the current count, rounded down: 12345 entries at 10
                    // percent gives 1234. Below 10 entries at 10 percent it is 0, and nothing is
                    // removed.
                    int keysToRemove = totalKeys * (int)Configuration.CacheReductionAmount / 100;

                    Log.DebugFormat("Cache contains {0} entries", totalKeys);

                    if (keysToRemove > 0)
                    {
                        Log.InfoFormat("Starting cache clean of {0} items", keysToRemove);

                        // Oldest TimeStamp first. Hits and clean votes refresh the timestamp, so
                        // those entries sort later and stay longer.
                        var keysToRemoveSorted = from key in HashDictionary orderby key.Value.TimeStamp select key;

                        var top = keysToRemoveSorted.Take(keysToRemove);

                        foreach (var pair in top)
                        {
                            CacheEntry entry;
                            // Only the thread whose TryRemove succeeds disposes the entry, so its
                            // counters are decremented once.
                            if (HashDictionary.TryRemove(pair.Key, out entry))
                            {
                                entry.Dispose();
                            }
                            entry = null;
                        }

                        Log.Info("Completed cache clean");
                    }
                    // Adds the number planned for this round, not the number of successful
                    // removals.
                    totalKeysRemovedThisSession += keysToRemove;
                }
            }
            finally
            {
                Log.DebugFormat("Cache now contains {0} entries", HashDictionary.Count);
                // This runs even if eviction throws. Without it the flag would stay set and every
                // later clean would return -1.
                DoneCleaning();
            }

            return totalKeysRemovedThisSession;
        }

        /// <summary>
        /// A non-zero MaximumCacheEntries decides alone, and memory is not checked. clean is true
        /// from the second round on; it makes a memory overshoot be rechecked after a forced
        /// collection before true is returned.
        /// </summary>
        public bool NeedToClean(bool clean)
        {
            if (Configuration.MaximumCacheEntries != 0)
            {
                Log.DebugFormat("Total cache entries: {0}", HashDictionary.Count);
                // With a limit of 1000, 1001 entries returns true and exactly 1000 returns false.
                return (ulong)HashDictionary.Count > Configuration.MaximumCacheEntries;
            }

            long memory = GC.GetTotalMemory(false);
            Log.DebugFormat("Total memory: {0}", memory);

            if ((ulong)memory > Configuration.MaximumMemoryUsage)
            {
                if (!clean)
                {
                    return true;
                }

                Log.Debug("Over the maximum memory usage, forcing garbage collection and checking again.");

                if ((ulong)GC.GetTotalMemory(true) > Configuration.MaximumMemoryUsage)
                {
                    Log.Debug("Finished garbage collection, still over the maximum memory usage.");
                    return true;
                }
            }

            return false;
        }

        private bool AlreadyCleaning()
        {
            // Sets the flag and returns the old value in one atomic step, so exactly one caller
            // sees 0 and goes ahead.
            return 1 == Interlocked.Exchange(ref cleaning, 1);
        }

        private void DoneCleaning()
        {
            Interlocked.Exchange(ref cleaning, 0);
        }

        /// <summary>
        /// Dictionary key that holds the hash as bytes. Two keys are equal when the cached hash
        /// code, the length and every byte match.
        /// </summary>
        public class Key 
        {
            private static readonly int[] HexValues = new int[] { 
                0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 0, 0, 0, 0, 0, 0, 0, 0xa, 0xb, 0xc, 0xd, 0xe, 0xf 
            };
            
            private static readonly Regex NotHexPattern = new Regex("[^a-fA-F0-9]");
            private const string HexDigits = "0123456789ABCDEF";

            public readonly int HashCode;
            public readonly byte[] Bytes;

            public Key(string hash)
            {
                ValidateHash(hash);
                // Upper-casing before hashing gives "ab" and "AB" the same hash code, matching
                // their identical bytes.
                hash = hash.ToUpper();

                HashCode = hash.GetHashCode();
                // Each pair of hex characters becomes one byte, so a 64-character hash gives 32
                // bytes.
                Bytes = new byte[hash.Length / 2];
                
                for (int i = 0, j = 0; j < hash.Length; j += 2)
                {
                    Bytes[i] = (byte)((HexValues[hash[j] - '0'] << 4) | HexValues[hash[j + 1] - '0']);
                    ++i;
                }
            }

            public static bool operator ==(Key left, Key right)
            {
                if (left.HashCode != right.HashCode || left.Bytes.Length != right.Bytes.Length)
                {
                    return false;
                }

                for (int j = 0; j < left.Bytes.Length; ++j)
                {
                    if (left.Bytes[j] != right.Bytes[j])
                    {
                        return false;
                    }
                }

                return true;
            }

            public static bool operator !=(Key left, Key right)
            {
                return !(left == right);
            }
            
            public override string ToString()
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in Bytes)
                {
                    hex.Append(HexDigits[b >> 4]);
                    hex.Append(HexDigits[b & 15]);
                }
                return hex.ToString();
            }

            public override bool Equals(object obj)
            {
                return obj != null && GetType() == obj.GetType() && this == (Key)obj;
            }

            public override int GetHashCode()
            {
                return HashCode;
            }

            private static void ValidateHash(string hash)
            {
                // Only these lengths pass, and all are even, so the pair loop in the constructor
                // never reads past the end. Any other length, or any non-hex character, throws
                // HashParseException.
                if (hash.Length == 32 || hash.Length == 40 || hash.Length == 56 || hash.Length == 64 || hash.Length == 96 || hash.Length == 128)
                {
                    if (!NotHexPattern.IsMatch(hash))
                    {
                        return;
                    }
                }

                Log.WarnFormat("The hash \"{0}\" is invalid.", hash);
                throw new HashParseException("The hash \"" + hash + "'\" is invalid.");
            }
        }
    }
}
