/*
 * Defines a one-method command contract that takes any object as input and returns any object as
 * its result.
 */
namespace Alvovio.Diag.Framework
{
    public interface IScriptCmd
    {
        object Run(object obj);
    }
}
