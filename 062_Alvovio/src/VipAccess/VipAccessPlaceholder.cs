/*
 * Declares an empty public class with no members.
 */
namespace VipAccess
{
    public class VipAccessPlaceholder
    {
    }
}
