/*
 * Runs the process as a Windows service by handing one Service instance to the service control
 * manager.
 */
using System.ServiceProcess;

namespace CacheServerService
{
    public static class Program
    {
        public static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[]
                {
                    new Service()
                };

            ServiceBase.Run(ServicesToRun);
        }
    }
}
