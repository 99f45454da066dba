namespace Alvovio.Help
{
    /// <summary>
    /// A product's advanced debug options panel, made by IProductPlugin.CreateAdvancedDebugOptionsUi:
    /// it is loaded with a product's debug settings, says which products it serves, and gives back
    /// the settings the user chose.
    /// </summary>
    public interface IAdvancedDebugOptionsUi
    {
        void LoadFrom(DebugModel model);
        bool IsForProduct(string prod);
        DebugModel DebugSettings { get; }
    }
}
