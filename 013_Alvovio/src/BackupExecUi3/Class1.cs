/*
 * Declares an empty public class with no members in its own namespace.
 */
namespace BackupExecUi3
{
    public class Class1
    {
    }
}
