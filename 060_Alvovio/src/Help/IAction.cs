namespace Alvovio.Help
{
    /// <summary>
    /// A step run for an item, such as the menu entry that was clicked.
    /// </summary>
    public interface IAction<T>
    {
        void Run(T item);
    }
}
