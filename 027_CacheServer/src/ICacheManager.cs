namespace CacheServer
{
    /// <summary>
    /// The hash cache that CacheServer votes into and looks up.
    /// </summary>
    public interface ICacheManager
    {
        bool AddVote(string hash, DefinitionVersion rev, CacheEntry.IClient client);

        bool FindEntry(string hash, DefinitionVersion rev);

        int CleanCache();
    }
}
