namespace Alvovio.Help
{
    /// <summary>
    /// A product's advanced debug options panel, made by IProductPlugin.CreateAdvancedDebugOptionsUi.
    /// </summary>
    public interface IAdvancedDebugOptionsUi
    {
    }
}
