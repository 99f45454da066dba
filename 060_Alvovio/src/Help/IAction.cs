namespace Alvovio.Help
{
    /// <summary>
    /// An action a product makes by name from a UI assembly (ObjectFactory.CreateFromFile) and runs.
    /// </summary>
    public interface IAction
    {
        void Run();
    }
}
