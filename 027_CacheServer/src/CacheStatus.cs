namespace CacheServer
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The cache counters and the votes an entry needs to be clean.
    /// </summary>
    [DataContract]
    public class CacheStatus
    {
        [DataMember]
        public long Items { get; set; }

        [DataMember]
        public long CleanItems { get; set; }

        [DataMember]
        public long Submits { get; set; }

        [DataMember]
        public long Requests { get; set; }

        [DataMember]
        public byte VotesNeeded { get; set; }
    }
}
