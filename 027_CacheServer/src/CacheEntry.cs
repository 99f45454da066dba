namespace CacheServer
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using log4net;

    /// <summary>
    /// Tracks the votes for one hash. votes has three states: null means clean, DISPOSED means
    /// disposed, and any other list holds the distinct clients that voted for the current
    /// definition version.
    /// </summary>
    public class CacheEntry : IDisposable
    {
        public class Client : IClient
        {
            private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            
            private Guid guid;

            public Client()
            {
                this.guid = Guid.NewGuid();
            }

            public Client(string guid)
            {
                try
                {
                    this.guid = new Guid(guid);
                }
                catch (Exception e)
                {
                    Log.WarnFormat("The client GUID is not formatted properly: {0}", guid);
                    throw new ClientIdParseException(string.Format("The client GUID is not formatted properly: {0}", guid), e);
                }
            }

            /// <summary>
            /// Clients are equal when their GUIDs match, so the same client id sent twice counts as
            /// one voter.
            /// </summary>
            public bool Equals(IClient that)
            {
                return that != null && GetType() == that.GetType() && guid == ((Client)that).guid;
            }

            public override string ToString()
            {
                // "N" format gives 32 hex digits without hyphens.
                return guid.ToString("N");
            }
        }

        public interface IClient : IEquatable<IClient>
        {
            string ToString();
        }

        /// <summary>
        /// Shared marker that is only compared by reference and never has clients added.
        /// </summary>
        private static readonly List<IClient> DISPOSED = new List<IClient>(); 

        private DateTime timeStamp;
        private long definitionVersion;
        /// <summary>
        /// Last version at which the entry was clean, or -1 if it never was. It lets older versions
        /// keep answering clean after the version moves on.
        /// </summary>
        private long lastCleanDefinitionVersion;
        private List<IClient> votes;
        private byte minimumVotesNeeded;

        /// <summary>
        /// Builds an entry that is already clean: both version fields hold the given version and
        /// votes stays null.
        /// </summary>
        public CacheEntry(ICacheConfiguration configuration, DefinitionVersion definitionVersion, DateTime timeStamp) : this(configuration, (long)definitionVersion, (long)definitionVersion, timeStamp)
        {
            CachePerformance.Counters.Items.Increment();
            CachePerformance.Counters.CleanItems.Increment();
        }

        public CacheEntry(ICacheConfiguration configuration, DefinitionVersion definitionVersion, IClient client) : this(configuration, (long)definitionVersion, -1, DateTime.UtcNow)
        {
            if (client == null)
            {
                throw new ArgumentNullException("The client reference is NULL!");
            }

            // With a threshold of 1 the submitter's vote is enough, so votes stays null and the
            // entry starts clean.
            if (configuration.MinimumVotesNeeded > 1)
            {
                votes = new List<IClient>();
                votes.Add(client);
            }
            else
            {
                CachePerformance.Counters.CleanItems.Increment();
            }
            
            CachePerformance.Counters.Items.Increment();
        }

        private CacheEntry(ICacheConfiguration configuration, long definitionVersion, long lastCleanDefinitionVersion, DateTime timeStamp)
        {
            this.minimumVotesNeeded = configuration.MinimumVotesNeeded;
            this.definitionVersion = definitionVersion;
            this.lastCleanDefinitionVersion = lastCleanDefinitionVersion;
            this.TimeStamp = timeStamp;
        }

        public DefinitionVersion DefinitionVersion
        {
            get
            {
                // Clean and Disposed take this same lock from inside other locked blocks; Monitor
                // allows re-entry on the same thread.
                lock (this)
                {
                    return (DefinitionVersion)definitionVersion;
                }
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                lock (this)
                {
                    return timeStamp;
                }
            }
            private set
            {
                lock (this)
                {
                    timeStamp = value;
                }
            }
        }

        public bool Clean
        {
            get
            {
                lock (this)
                {
                    return null == votes;
                }
            }
        }

        public bool Disposed
        {
            get
            {
                lock (this)
                {
                    return ReferenceEquals(votes, DISPOSED);
                }
            }
            private set
            {
                lock (this)
                {
                    if (value)
                    {
                        votes = DISPOSED;
                    }
                    else
                    {
                        throw new InvalidOperationException("Disposed cannot be set to false.");
                    }
                }
            }
        }

        public bool Vote(DefinitionVersion definitionVersion, IClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client", "The client reference is NULL.");
            }

            bool alreadyClean;
            lock (this)
            {
                // A thread that fetched this entry before eviction may still reach it. Returning
                // false drops that vote instead of reviving the entry.
                if (Disposed)
                {
                    return false;
                }

                alreadyClean = Clean;

                // If our version is behind the current vote then discard.
                if ((long)definitionVersion < this.definitionVersion)
                {
                    return false;
                }

                if ((long)definitionVersion == this.definitionVersion)
                {
                    // If the item is not clean then attempt to vote for it to be clean.
                    if (!alreadyClean)
                    {
                        // If this client already voted return false.
                        if (votes.Contains(client))
                        {
                            return false;
                        }

                        // Add to the list of unique clients.
                        if (votes.Count + 1 < minimumVotesNeeded)
                        {
                            votes.Add(client);
                        }
                        else  // Otherwise, set this as vote.
                        {
                            // Refreshing the timestamp keeps a newly clean entry from being the
                            // first one evicted.
                            votes = null;
                            TimeStamp = DateTime.UtcNow;

                            // Update the stats saying that this item is now clean.
                            CachePerformance.Counters.CleanItems.Increment();
                        }
                    }
                }
                else // Else we are resetting the definition.
                {
                    // If the item is old and clean we need to back date
                    // to the last clean version.
                    if (alreadyClean)
                    {
                        // Keeps the version that was clean, so requests for it still hit while
                        // voting runs for the newer version.
                        lastCleanDefinitionVersion = this.definitionVersion;
                    }

                    // With a threshold of 1, votes is left as it is.
                    if (minimumVotesNeeded > 1)
                    {
                        if (alreadyClean)
                        {
                            CachePerformance.Counters.CleanItems.Decrement();
                        }

                        votes = new List<IClient>();
                        votes.Add(client);
                    }

                    this.definitionVersion = (long)definitionVersion;
                }
            }

            // Returns true for every accepted vote, including one for an entry that is already
            // clean at the same version.
            return true;
        }
            
        /// <summary>
        /// A version v is clean when it is not newer than the entry and either the entry is clean
        /// or v is at most lastCleanDefinitionVersion and differs from the current version.
        /// Example: clean at 5, then a vote for 7; requests for 5 or lower hit, while 6, 7 and 8
        /// miss.
        /// </summary>
        public bool HasBeenVotedClean(DefinitionVersion definitionVersion)
        {
            lock (this)
            {
                // if the time stamp was bumped then fine.
                if ((long)definitionVersion > this.definitionVersion)
                {
                    return false;
                }

                // If the stamp is older and we are not clean
                // then the item is not clean at this vote.
                if (!Clean)
                {
                    if ((long)definitionVersion == this.definitionVersion)
                    {
                        return false;
                    }

                    if ((long)definitionVersion > lastCleanDefinitionVersion)
                    {
                        return false;
                    }
                }

                // This was a cache hit, update the entry's time stamp.
                TimeStamp = DateTime.UtcNow;
            }

            return true;
        }
        
        /// <summary>
        /// Reverses the constructor's counts: Items always, and CleanItems only if the entry was
        /// clean. Afterwards Clean reads false, because votes is the marker.
        /// </summary>
        public void Dispose()
        {
            CachePerformance.Counters.Items.Decrement();
            lock (this)
            {
                if (Clean)
                {
                    CachePerformance.Counters.CleanItems.Decrement();
                }
                Disposed = true;
            }
        }
    }
}
