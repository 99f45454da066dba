/*
 * Declares an empty internal class with no members in the LibWin2 namespace.
 */
namespace LibWin2
{
    class Win2LibraryPlaceholder
    {
    }
}
