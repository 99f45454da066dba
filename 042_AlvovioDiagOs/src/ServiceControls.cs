/*
 * Queries, stops, starts and waits on Windows services through ServiceController. Public methods
 * open a controller by name and act on its current status, calling Stop, Start or Continue when
 * needed. They then pass it to private loops that poll in 250 ms steps, check the BackgroundWorker
 * for cancellation and report an easing progress percentage. Errors from the public stop, start
 * and wait methods are sent through ReportTo, and all but StartService also store them in the
 * static Exception field.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.ComponentModel;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using System.Management;

namespace Alvovio.Diag.Os
{
    public static class ServiceControls
    {
        /// <summary>
        /// Holds the last exception caught by WaitForServiceStop, WaitForServiceStart or
        /// StopService; it is shared by every caller and never cleared, so an old value can remain
        /// after later successful calls.
        /// </summary>
        public static Exception Exception;

        /// <summary>
        /// Reads Status only to test for an exception: any exception, such as for a name with no
        /// installed service, returns false.
        /// </summary>
        public static bool IsInstalled(string sService)
        {
            using (ServiceController Controller = new ServiceController(sService))
            {
                try
                {
                    ServiceControllerStatus status = Controller.Status;
                    return true;
                }
                catch
                {
                }

            }
            return false;
        }

        /// <summary>
        /// Has no catch, so a missing service throws to the caller; the Stopped initial value is
        /// always replaced.
        /// </summary>
        public static ServiceControllerStatus GetCurrentStatus(string sService)
        {
            ServiceControllerStatus retval = ServiceControllerStatus.Stopped;

            using (ServiceController Controller = new ServiceController(sService))
            {
                retval = Controller.Status;
            }

            return retval;
        }

        /// <summary>
        /// Maps a poll count n to a percent that rises fast, then flattens and never reaches 100,
        /// using 1 - 1/((n-1)/40 + 1). For n = 41 the divisor is 2, giving 50; n = 121 gives 4, so
        /// 75; n = 1 uses 1.1, giving 0.25, truncated to 0; n of 0 or below gives 0.
        /// </summary>
        private static int PercentFromQuarterSecond(int Position)
        {
            double percentProgress = 0;

            int PositionGuess = 40;

            if (PositionGuess <= 0 || Position <= 0)
            {
                percentProgress = 0;
            }
            else
            {
                // Position 1 is nudged to 1.1, so the first counted poll gives a value just above
                // zero before truncation rather than exactly zero.
                double positionOffset = Position == 1 ? 1.1 : Position;
                percentProgress = 1 - (1 / ((positionOffset - 1) / PositionGuess + 1));
            }

            int RetVal = Math.Min(
                100,
                Math.Max(
                0, (int)(percentProgress * 100)));

            return RetVal;
        }

        /// <summary>
        /// Only waits when the service is already stopping; a running or paused service returns
        /// false at once without being stopped.
        /// </summary>
        public static bool WaitForServiceStop(string serviceName, BackgroundWorker bw)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    switch (service.Status)
                    {
                        case ServiceControllerStatus.Stopped:
                            {
                                return true;      //Service is stopped, no need to wait for anything.
                            }
                        case ServiceControllerStatus.StopPending:
                            {
                                return WaitForServiceStop(service, bw);
                            }
                        default:
                            {
                                return false;
                            }
                    }
                }
            }
            catch(Exception ex) 
            {
                Exception = ex;
                ex.ReportTo(ReportException.To.All);
                return false;
            }
        }
        /// <summary>
        /// Polls until Stopped with no overall limit, so the loop ends only on Stopped, a thrown
        /// exception or an OperationCanceledException, the last returning false; bw may be null
        /// here.
        /// </summary>
        private static bool WaitForServiceStop(ServiceController service, BackgroundWorker bw)
        {
            try
            {
                int NextPositionToSet = 0;

                while (service.Status != ServiceControllerStatus.Stopped)
                {
                    if (bw != null)
                    {
                        bw.CheckForCancel();
                    }

                    try
                    {
                        // Each wait is capped at 250 ms, so cancellation and progress are checked
                        // about four times a second; the timeout exception is swallowed.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(250));
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        //Items could be locked by other processes
                        //so we need to time out the wait in case the other
                        //process fails to unlock the target.
                    }

                    if (bw != null && bw.WorkerReportsProgress)
                    {
                        bw.ReportProgress(PercentFromQuarterSecond(NextPositionToSet));
                    }
                    // Incremented after each report, so the first poll reports position 0 and the
                    // 42nd, about ten seconds in, reports 41, which is 50%.
                    NextPositionToSet++;
                }
                
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }            
        }

        /// <summary>
        /// Paused or pause-pending services are sent Continue before waiting; stopped or
        /// stop-pending ones return false without a start. On an exception it also shows a message
        /// box with the stack trace.
        /// </summary>
        public static bool WaitForServiceStart(string serviceName, BackgroundWorker bw)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    switch (service.Status)
                    {
                        case ServiceControllerStatus.Running:
                            return true;      //Service is Running, no need to wait for anything.
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.ContinuePending:
                            return WaitForServiceStart(service, bw);
                        case ServiceControllerStatus.Paused:
                        case ServiceControllerStatus.PausePending:
                            service.Continue();
                            return WaitForServiceStart(service, bw);
                        default:
                            return false;
                    }
                }
            }
            catch (Exception e)
            {
                SdMessageBox.Show("service.Status = exception: " + e.Message + " : " + e.StackTrace);
                Exception = e;
                e.ReportTo(ReportException.To.All);
                return false;
            }
        }

        /// <summary>
        /// bw must be non-null here, unlike in the stop loop; besides cancellation, reaching
        /// Stopped or Paused ends the wait with false.
        /// </summary>
        private static bool WaitForServiceStart(ServiceController service, BackgroundWorker bw)
        {
            try
            {
                int NextPositionToSet = 0;

                while (service.Status != ServiceControllerStatus.Running)
                {
                    bw.CheckForCancel();

                    try
                    {
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(250));
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        //Items could be locked by other processes
                        //so we need to time out the wait in case the other
                        //process fails to unlock the target.
                    }

                    if(bw.WorkerReportsProgress)
                    {
                        bw.ReportProgress(PercentFromQuarterSecond(NextPositionToSet));
                    } 
                    NextPositionToSet++;
                    ServiceControllerStatus Status = service.Status;
                    // Reaching Stopped or Paused means the start will not complete, so the loop
                    // gives up instead of polling forever.
                    if (Status == ServiceControllerStatus.Stopped || Status == ServiceControllerStatus.Paused)
                    {
                        return false;
                    }
                }
                
                return true;                
            }
            catch (OperationCanceledException)
            {
                return false;
            }            
        }

        /// <summary>
        /// Reports the stopping message at 0% when the worker reports progress; for any status but
        /// Stopped or StopPending it calls Stop and then waits.
        /// </summary>
        public static bool StopService( string service_name, BackgroundWorker bw)
        {
            try
            {
                using (ServiceController service = new ServiceController(service_name))
                {
                    if (bw != null && bw.WorkerReportsProgress)
                    {
                        bw.ReportProgress(0, LtString.Format("StoppingServiceX_LT", service_name));
                    }
                    switch (service.Status)
                    {
                        case ServiceControllerStatus.Stopped:
                            {
                                return true;      //Service is stopped, no need to wait for anything.
                            }
                        case ServiceControllerStatus.StopPending:
                            {
                                return WaitForServiceStop(service, bw);
                            }
                        default:
                            {
                                // Stop throws InvalidOperationException when the service cannot be
                                // stopped, which the catch below turns into false.
                                service.Stop();
                                return WaitForServiceStop(service, bw);
                            }
                    }
                }
            }
            catch (Exception e)
            {
                Exception = e;
                e.ReportTo(ReportException.To.All);
                return false;
            }
        }

        /// <summary>
        /// Requires a non-null bw. Unlike the other entry points, an exception here is reported but
        /// not stored in Exception.
        /// </summary>
        internal static bool StartService(string service_name, BackgroundWorker bw)
        {
            try
            {
                using (ServiceController service = new ServiceController(service_name))
                {
                    if (bw.WorkerReportsProgress)
                    {
                        bw.ReportProgress(0, LtString.Format("StartingServiceX_LT", service_name));
                    }
                    switch (service.Status)
                    {
                        case ServiceControllerStatus.Running:
                        {
                            return true;//Service is running, no need to wait for anything.
                        }
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.ContinuePending:
                        {
                            return WaitForServiceStart(service, bw);
                        }
                        case ServiceControllerStatus.Paused:
                        case ServiceControllerStatus.PausePending:
                        {
                            service.Continue();
                            return WaitForServiceStart(service, bw);
                        }
                        default:
                        {
                            // Reached for Stopped and the other remaining states; Start on a state
                            // that cannot start throws and returns false through the catch.
                            service.Start();
                            return WaitForServiceStart(service, bw);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.All);
                
                return false;
            }
        }
    }
}
