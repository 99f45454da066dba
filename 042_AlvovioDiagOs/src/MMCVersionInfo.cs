using Alvovio.Diag.Framework;
namespace Alvovio.Diag.Os
{
    //Provides the MMC version.
    public class MMCVersionInfo
    {
        private Framework.WinApi.WindowsFirewall.IMMCVersionInfo m_manager;
        //constructor
        public MMCVersionInfo()
        {
            //m_manager initialized with unique instance
            m_manager = Framework.WinApi.WindowsFirewall.MMCVersionInfo.GetInstance();
        }
        //method to get the MMC version
        public void GetMMCVersion(out long Major, out long Minor)
        {
            // Callers get 0.0 when no manager instance is available, rather than an error.
            Major = 0;
            Minor = 0;
            if (m_manager != null)
            {
                m_manager.GetMMCVersion(out Major, out Minor);
            }
        }
    }
}
