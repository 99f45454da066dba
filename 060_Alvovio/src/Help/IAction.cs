namespace Alvovio.Help
{
    /// <summary>
    /// An action a product makes by name from a UI assembly (ObjectFactory.CreateFromFile) and runs.
    /// </summary>
    public interface IAction
    {
        void Run();
    }

    /// <summary>
    /// An action run for one item, such as the menu entry that was clicked (Ui3MenuItem).
    /// </summary>
    public interface IAction<T>
    {
        void Run(T item);
    }
}
