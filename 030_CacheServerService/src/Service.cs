/*
 * Hosts the cache server as a web endpoint, plus a separate status endpoint, inside a Windows
 * service driven by control events. Start and continue both go through StartServices, which
 * creates the cache and its status wrapper only if they are absent, then opens new hosts for each.
 * Pause closes the hosts but keeps the cache objects, so continuing reuses the same cached data.
 * Stop and shutdown also drop the cache objects, so the next start builds new ones. If any start
 * step fails, everything is torn down and the error is rethrown.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.ServiceModel.Web;
using CacheServer;

namespace CacheServerService
{
    /// <summary>
    /// The service itself.
    /// </summary>
    public class Service : ServiceBase
    {
        public Service()
        {
            ServiceName         = "Shared Insight Cache";
            // Service events are written to the standard Application event log.
            EventLog.Log        = CacheServerEventLog;
            CanHandlePowerEvent  = false;
            CanHandleSessionChangeEvent = false;
            CanPauseAndContinue = true;
            CanShutdown         = true;
            CanStop             = true;
        }

        protected override void OnStart(string[] args)
        {
            Log.Info("Starting service...");

            StartServices();

            base.OnStart(args);

            Log.Info("Started service");
        }

        protected override void OnStop()
        {
            Log.Info("Stopping service...");

            ShutdownCache();

            base.OnStop();

            Log.Info("Stopped service");
        }

        protected override void OnPause()
        {
            Log.Info("Pausing service...");

            StopServices();

            base.OnPause();

            Log.Info("Paused service");
        }

        protected override void OnContinue()
        {
            Log.Info("Continuing service...");

            StartServices();

            base.OnContinue();

            Log.Info("Continued service");
        }

        protected override void OnShutdown()
        {
            Log.Info("Shutting down service...");

            ShutdownCache();

            base.OnShutdown();

            Log.Info("Shut down service");
        }

        private void StartServices()
        {
            try
            {
                // Created lazily so that a pause and continue cycle keeps the same cache instance;
                // only ShutdownCache clears it.
                if (cacheServer == null)
                {
                    cacheServer = new CacheServer.CacheServer();
                }

                if (cacheStatusServer == null)
                {
                    cacheStatusServer = new CacheStatusServer(cacheServer);
                }

                // Hosts are created anew on every start because a closed host cannot be reopened.
                // The status host wraps the same cache, so it reports on the instance being
                // served.
                service = new WebServiceHost(cacheServer);
                serviceStatus = new ServiceHost(cacheStatusServer);

                service.Open();
                serviceStatus.Open();
            }
            catch (Exception e)
            {
                Log.Fatal("Unable to start the service", e);

                // Clears any partly opened hosts and the cache objects, so a later start begins
                // from scratch.
                ShutdownCache();

                throw e;
            }
        }

        private void StopServices()
        {
            if (service != null)
            {
                try
                {
                    service.Close();
                }
                catch (Exception e)
                {
                    Log.Warn("Unable to stop the service", e);
                }

                // The reference is dropped even when Close throws, so the next start never reuses
                // a failed host.
                service = null;
            }

            if (serviceStatus != null)
            {
                try
                {
                    serviceStatus.Close();
                }
                catch (Exception e)
                {
                    Log.Warn("Unable to stop the status service", e);
                }

                serviceStatus = null;
            }
        }

        private void ShutdownCache()
        {
            StopServices();
            cacheServer = null;
            cacheStatusServer = null;
        }

        public const string CacheServerEventLog = "Application";

        private ServiceHost             service;
        private CacheServer.CacheServer cacheServer;
        private CacheStatusServer       cacheStatusServer;
        private ServiceHost             serviceStatus;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
