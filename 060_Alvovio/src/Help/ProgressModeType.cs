namespace Alvovio.Help
{
    /// <summary>
    /// Picks how progress is shown, whether counted by items, by each item's progress, by
    /// kilobytes, or as a spinner with no measure.
    /// </summary>
    public enum ProgressModeType
    {
        ItemCount,
        ItemProgress, 
        KilobyteProgress,
        Spinner
    }
}
