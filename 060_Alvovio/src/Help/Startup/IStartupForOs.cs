using System.Diagnostics.CodeAnalysis;

namespace Alvovio.Help.Startup
{
    /// <summary>
    /// Common methods which are use by the application at startup. These 
    /// functions need to be implemented in every OS.
    /// </summary>
    public interface IStartupForOs
    {
        /// <summary>
        /// Startup work for the OS that runs in the background.
        /// </summary>
        void BackgroundInit();
    }
}
