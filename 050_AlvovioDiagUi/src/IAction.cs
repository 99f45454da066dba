namespace Alvovio.Help
{
    /// <summary>
    /// A step a product's UI extension takes when the product asks it to, such as adding its report
    /// page; the product creates it by name from the extension's assembly.
    /// </summary>
    public interface IAction
    {
        void Run();
    }
}
