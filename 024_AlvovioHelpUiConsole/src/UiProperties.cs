/*
 * A static constructor builds the single instance, and its constructor also publishes it as the
 * base class's Current, so both accessors return one object.
 */
namespace Alvovio.Help.UiConsole
{
    class UiProperties: Help.UiProperties
    {
        private static readonly UiProperties _Instance;

        static UiProperties()
        {
            _Instance = new UiProperties();
        }

        internal UiProperties()
        {
            Help.UiProperties.Current = this;
        }

        public static UiProperties Current
        {
            get { return _Instance; }
        }

        public void Create()
        {
        }
    }
}
