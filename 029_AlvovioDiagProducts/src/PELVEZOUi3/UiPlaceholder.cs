/*
 * Declares an empty class with no members or behavior.
 */
namespace PELVEZOUi3
{
    public class UiPlaceholder
    {
    }
}
