namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// What to do with a file larger than the size limit.
	/// </summary>
	public enum SizeExceededAction
	{
		NoLimit,
		/// <summary>Store the first bytes, up to the limit.</summary>
		Head,
		StoreHead = Head,
		Truncate = Head,
		/// <summary>Store the first bytes and mark the contents as cropped.</summary>
		Crop,
		/// <summary>Store the beginning and the end of the file.</summary>
		StoreHeadTail,
		/// <summary>Store no contents.</summary>
		Skip,
		DoNotStore = Skip,
		/// <summary>Leave the file out of the collection.</summary>
		Exclude,
		/// <summary>Store no contents and log a warning.</summary>
		Warning
	}
}
