using Alvovio.Help;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// This interface represents the testing mechanism provided to users to applying
    /// debug settings.  If there are multiple modes such as verbose and normal settings, then use 
    /// the wizard that uses this interface.  If there is only one debug setting to perform,
    /// then use the interface <see>ICheckDebug</see>.
    /// </summary>
    public interface IDebugUi
    {
        /// <summary>
        /// The single debug setting the testing interface applies.
        /// </summary>
        DebugModel DebugConfig { get; set; }
    }
}
