namespace Alvovio.Help
{
    /// <summary>
    /// A product's advanced scan options panel, made by IProductPlugin.CreateAdvancedScanOptionsUi.
    /// </summary>
    public interface IAdvancedScanOptionsUi
    {
    }
}
