using System;

namespace CacheServerShared {
	/// <summary>
	/// Constants
	/// </summary>
	public static class Constants {
		#region Product Name
		/// <summary>
		/// Cache server product name
		/// </summary>
		public const String CacheServerProductName = "PrivaVo Cache";
		#endregion

		#region Argument Names

		/// <summary>
		/// Name used for client id parameter
		/// </summary>
		public const String ClientIdArgument = "clientid";

		/// <summary>
		/// Name used for revision parameter
		/// </summary>
		public const String RevisionArgument = "revision";

		/// <summary>
		/// Name used for length parameter
		/// </summary>
		public const String LengthArgument = "length";

		/// <summary>
		/// Name used for hash parameter
		/// </summary>
		public const String HashArgument = "hash";
		#endregion

		#region Bulk Transfer Templates
		/// <summary>
		/// Bulk transfer method
		/// </summary>
		public const String BulkMethod = "POST";

		/// <summary>
		/// Shared portion of submit and request URIs
		/// </summary>
		public const String BaseSubmitUriTemplate = "{clientid}/{revision}/{length}";

		/// <summary>
		/// Template for bulk transfer
		/// </summary>
		public const String BulkUriTemplate = "bulk/{clientid}/{revision}/{length}";
		#endregion

		#region Submit Templates
		/// <summary>
		/// Submit method
		/// </summary>
		public const String SubmitMethod = "PUT";

		/// <summary>
		/// Template for submission
		/// </summary>
		public const String SubmitUriTemplate = "submit/{clientid}/{revision}/{length}/{hash}";
		#endregion

		#region Request Templates
		/// <summary>
		/// Request method
		/// </summary>
		public const String RequestMethod = "GET";

		/// <summary>
		/// Template for requests
		/// </summary>
		public const String RequestUriTemplate = "request/{revision}/{length}/{hash}";
		#endregion
	}
}
