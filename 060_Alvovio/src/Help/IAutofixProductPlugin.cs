/*
 * Product plug-in that maps an autofix id string to its handler.
 */
namespace Alvovio.Help
{
    public interface IAutofixProductPlugin : IProductPlugin
    {
        IAutofixHandler LookupFix(string id);
    }
}
