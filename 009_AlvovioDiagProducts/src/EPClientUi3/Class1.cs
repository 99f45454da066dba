/*
 * Declares an empty public class with only a parameterless constructor and no other members.
 */
namespace EPClientUi3
{
    public class Class1
    {
        public Class1()
        {
        }
    }
}
