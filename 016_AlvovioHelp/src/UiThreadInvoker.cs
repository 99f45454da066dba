/*
 * Declares SdAction, a parameterless void delegate, and the invoker contract that takes one to
 * run.
 */
using Alvovio.Help.Factory;

namespace Alvovio.Help
{
    public delegate void SdAction();
}
namespace Alvovio.Help.Factory
{
    public interface TUiThreadInvoker
    {
        #region Methods

        void Invoke(SdAction fn);

        #endregion
    }
}
