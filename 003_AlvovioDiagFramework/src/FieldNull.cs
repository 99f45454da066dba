namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// None means NULL stats are ignored, which is not the same as Null.
    /// </summary>
    public enum FieldNull
    {
        None,	// Ignore NULL stats
        Null,	// Can Be Null		NULL
        NotNull		// Cannot Be Null	NOT NULL
    }
}
