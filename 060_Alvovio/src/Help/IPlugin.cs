/*
 * Plug-in lifecycle with separate init, load and reload steps, each given the source object name.
 */
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Help
{
    public interface IPlugin
    {
        void Init(ObjectName source);
        void Load(ObjectName source);
        void Reload(ObjectName source);
    }
}
