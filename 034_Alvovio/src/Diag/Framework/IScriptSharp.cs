/*
 * Obsolete contract: Run takes any arguments and returns an object.
 */
using System;

namespace Alvovio.Diag.Framework
{
    [Obsolete("use ScriptSharpEx()")]
    public interface IScriptSharp
    {
        object Run(params object[] list);

    }
}
