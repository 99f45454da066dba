using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace CacheServerShared {
	/// <summary>
	/// Cache server contract, served over HTTP on the templates in <see cref="Constants"/>
	/// </summary>
	[ServiceContract]
	public interface ICacheServer {
		/// <summary>
		/// Votes the hash clean for the definitions revision.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = Constants.SubmitMethod, UriTemplate = Constants.SubmitUriTemplate, ResponseFormat = WebMessageFormat.Json)]
		bool Submit(String clientid, String revision, String length, String hash);

		/// <summary>
		/// Tells whether the hash has been voted clean for the definitions revision.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = Constants.RequestUriTemplate, ResponseFormat = WebMessageFormat.Json)]
		bool Request(String revision, String length, String hash);

		/// <summary>
		/// Requests and submissions in one call; one result per hash, requests first.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = Constants.BulkMethod, UriTemplate = Constants.BulkUriTemplate, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		bool[] Bulk(String clientid, String revision, String length, BulkRequest bulkRequest);
	}
}
