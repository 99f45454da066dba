namespace CacheServer
{
    using System.Configuration;
    using Microsoft.VisualBasic.Devices;

    /// <summary>
    /// Section read from the application config under "cache.server". Every property is optional
    /// and falls back to its default.
    /// </summary>
    public class AppCacheConfigurationSection : ConfigurationSection
    {
        public const string ConfigurationSection = "cache.server";
        public const string ConfigurationName = "cache.configuration";

        [ConfigurationProperty(ConfigurationName, IsRequired = false)]
        public AppCacheConfiguration Configuration
        {
            get
            {
                return (AppCacheConfiguration)this[ConfigurationName];
            }
            set
            {
                this[ConfigurationName] = value;
            }
        }

        public class AppCacheConfiguration : ConfigurationElement, ICacheConfiguration
        {
            public const string GUIDSetting = "guid";
            public const string GUIDDefault = "00000000-0000-4000-A000-000000000000";
            
            /// <summary>
            /// Accepts only version 4 GUID strings whose fourth group starts with 8, 9, A or B.
            /// </summary>
            [ConfigurationProperty(GUIDSetting, IsRequired = false, DefaultValue = GUIDDefault)]
            [RegexStringValidator("^[a-fA-F0-9]{8}-[a-fA-F0-9]{4}-4[a-fA-F0-9]{3}-[89ABab][a-fA-F0-9]{3}-[a-fA-F0-9]{12}$")]
            public string GUID
            {
                get
                {
                    return (string)this[GUIDSetting];
                }
                set
                {
                    this[GUIDSetting] = value;
                }
            }

            public const string VoteCountSetting = "vote.count";

            public const byte VoteCountDefault = 1;

            public const byte VoteCountMinimum = 1;

            public const byte VoteCountMaximum = 15;

            [ConfigurationProperty(VoteCountSetting, IsRequired = false, DefaultValue = VoteCountDefault)]
            public byte MinimumVotesNeeded
            {
                get
                {
                    // Out-of-range values are not rejected. Anything outside 1..15, including 0,
                    // reads back as 1, which lets a single submission mark an entry clean.
                    byte votes = (byte)this[VoteCountSetting];
                    if (votes > VoteCountMaximum || votes < VoteCountMinimum)
                    {
                        votes = VoteCountMinimum;
                    }
                    return votes;
                }
                set
                {
                    this[VoteCountSetting] = value;
                }
            }

            public const string CleanIntervalSetting = "clean.interval";

            public const double CleanIntervalDefault = 10000;

            [ConfigurationProperty(CleanIntervalSetting, IsRequired = false, DefaultValue = CleanIntervalDefault)]
            public double CacheCleanupTimerInterval
            {
                get
                {
                    // Assigned to System.Timers.Timer.Interval, so the unit is milliseconds; the
                    // default is 10 seconds.
                    return (double)this[CleanIntervalSetting];
                }
                set
                {
                    this[CleanIntervalSetting] = value;
                }
            }

            public ulong MaximumMemoryUsage
            {
                get
                {
                    // Physical memory times the clamped percentage: 16 GiB at 50 percent gives 8
                    // GiB. It is recomputed on every read.
                    ulong percent = this.PercentMemoryUsage;

                    ComputerInfo info = new ComputerInfo();
                    return info.TotalPhysicalMemory * percent / 100;
                }
            }

            public const string PercentMemUsageSetting = "mem.usage";

            public const ulong PercentMemUsageDefault = 50;

            public const ulong PercentMemUsageMinumum = 10;

            public const ulong PercentMemUsageMaximum = 90;

            [ConfigurationProperty(PercentMemUsageSetting, IsRequired = false, DefaultValue = PercentMemUsageDefault)]
            public ulong PercentMemoryUsage
            {
                get
                {
                    ulong percentageCap = (ulong)this[PercentMemUsageSetting];
                    if (percentageCap < PercentMemUsageMinumum || percentageCap > PercentMemUsageMaximum)
                    {
                        // Out-of-range values fall back to the default, not to the nearest bound:
                        // 95 becomes 50.
                        percentageCap = PercentMemUsageDefault;
                    }
                    return percentageCap;
                }
                set
                {
                    this[PercentMemUsageSetting] = value;
                }
            }

            public const string MaximumCacheEntriesSetting = "entries.max";


            /// <summary>
            /// Zero turns off the entry limit and makes NeedToClean use the memory limit instead.
            /// </summary>
            public const ulong MaximumCacheEntriesDefault = 0;

            [ConfigurationProperty(MaximumCacheEntriesSetting, IsRequired = false, DefaultValue = MaximumCacheEntriesDefault)]
            public ulong MaximumCacheEntries
            {
                get
                {
                    return (ulong)this[MaximumCacheEntriesSetting];
                }
                set
                {
                    this[MaximumCacheEntriesSetting] = value;
                }
            }

            public const string PruneSizeSetting = "prune.size";

            public const uint PruneSizeDefault = 10;

            public const uint PruneSizeMinimum = 10;

            public const uint PruneSizeMaximum = 100;

            [ConfigurationProperty(PruneSizeSetting, IsRequired = false, DefaultValue = PruneSizeDefault)]
            public uint CacheReductionAmount
            {
                get
                {
                    uint percent = (uint)this[PruneSizeSetting];
                    if (percent < PruneSizeMinimum || percent > PruneSizeMaximum)
                    {
                        // Out-of-range values fall back to 10, so each cleaning round removes
                        // between 10 and 100 percent of entries.
                        percent = PruneSizeDefault;
                    }
                    return percent;
                }
                set
                {
                    this[PruneSizeSetting] = value;
                }
            }

            public const string ConcurrencyLevelSetting = "concurrency.level";
            
            public const uint ConcurrencyLevelDefault = 16;
            
            [ConfigurationProperty(ConcurrencyLevelSetting, IsRequired = false, DefaultValue = ConcurrencyLevelDefault)]
            public uint ConcurrencyLevel
            {
                get
                {
                    // Cast to int for the ConcurrentDictionary constructor, which throws unless
                    // the result is at least 1.
                    return (uint)this[ConcurrencyLevelSetting];
                }
                set
                {
                    this[ConcurrencyLevelSetting] = value;
                }
            }

            public const string InitialCapacitySetting = "initial.capacity";
            
            public const uint InitialCapacityDefault = 1318699;

            [ConfigurationProperty(InitialCapacitySetting, IsRequired = false, DefaultValue = InitialCapacityDefault)]
            public uint InitialCapacity
            {
                get
                {
                    // Also cast to int; the ConcurrentDictionary constructor throws if the result
                    // is negative.
                    return (uint)this[InitialCapacitySetting];
                }
                set
                {
                    this[InitialCapacitySetting] = value;
                }
            }
        }
    }
}
