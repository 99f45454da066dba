namespace CacheServer
{
    using System.ServiceModel;
    using System.ServiceModel.Web;

    /// <summary>
    /// Status contract of the cache service.
    /// </summary>
    [ServiceContract]
    public interface ICacheStatusServer
    {
        [OperationContract]
        [WebGet(UriTemplate = "", ResponseFormat = WebMessageFormat.Json)]
        CacheStatus Status();
    }
}
