namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// Which part of a file its stored contents hold; kept as a number in the file table.
	/// </summary>
	public enum ContentPart
	{
		None,
		All,
		Entire = All,
		EntireFile = All,
		/// <summary>The first bytes, up to the limit.</summary>
		Partial,
		StoreHead = Partial,
		/// <summary>The file was cropped to the limit.</summary>
		Cropped,
		/// <summary>The beginning and the end of the file.</summary>
		StoreHeadTail
	}

	/// <summary>
	/// How newly read contents compare with those already stored for a file.
	/// </summary>
	public enum ContentPartComparison
	{
		Same,
		NoChange = Same,
		/// <summary>The new contents are larger: they replace the stored ones.</summary>
		NewContents,
		Replace = NewContents,
		/// <summary>The new contents are smaller: the stored ones stay.</summary>
		DataLengthChanged,
		DoNothing = DataLengthChanged,
		/// <summary>The parts differ and the whole file is small enough to read again.</summary>
		CannotCompare,
		Upgrade = CannotCompare,
		/// <summary>The parts differ and the file is too large to read whole.</summary>
		Incompatible,
		Merge = Incompatible
	}
}
