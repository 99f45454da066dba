namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// action has info about where user clicked; /ResourceType + /Link
    /// </summary>
    /// <remarks> need an interface so we can check if it's available in Info; but dont want this to be in superinterface</remarks>
    public interface IUiActionResource : IUiActionProducts
    {
        /// <summary>
        /// Reported under the column name Data, not Link.
        /// </summary>
        [ReportingColumn(Rename = "Data")]
        string Link { get; set; }
    }
}
