/*
 * Boxes one T in a settable Item, default(T) unless given.
 */
namespace Alvovio.Help
{
    public class Wrapper<T>
    {
        public Wrapper()
        { }

        public Wrapper(T item)
        {
            Item = item;
        }

        public T Item { get; set; }
    }
}
