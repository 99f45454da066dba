using System;
using System.Runtime.Serialization;

namespace CacheServerShared {
	/// <summary>
	/// Bulk request information
	/// </summary>
	[DataContract]
	public class BulkRequest {
		/// <summary>
		/// Gets or sets the requests.
		/// </summary>
		/// <value>
		/// The requests.
		/// </value>
		[DataMember]
		public String[] Requests { get; set; }

		/// <summary>
		/// Gets or sets the submissions.
		/// </summary>
		/// <value>
		/// The submissions.
		/// </value>
		[DataMember]
		public String[] Submissions { get; set; }
	}
}
