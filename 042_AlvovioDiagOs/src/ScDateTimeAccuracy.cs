using System;
using System.Linq;

using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Estimates how far the system clock is off by comparing it with two internet sources, and
    /// stores the offset of smaller magnitude as TimeOffBySeconds.
    /// </summary>
    public class ScDateTimeAccuracy : Collector
    {
        public override SdCmdTbl.Status Run()
        {
            ResetProgress(ProgressModeType.Unknown, "ComparingSystemClock_LT", null, 1);
            TimeSpan alvovioCloudOffset = TimeSpan.Zero;
            TimeSpan webOffset = TimeSpan.Zero;

            try
            {


                // First we get the offset from Alvovio cloud counters
                // Nothing to change congiguration related to Alvovio Cloud Counters
                // Numbers are converted to universal numbers to support different time zones
                EnttTelemetry counter = new EnttTelemetry(App.Current.Product, App.Current.Version, "", null, null, null);

                string alvovioCloudCounter = counter.GetResponseTimestampUTC();
                // Offset is remote minus local, so positive means the local clock is behind:
                // remote 12:00:05 against local 12:00:00 UTC gives +5 seconds.
                alvovioCloudOffset = DateTime.Parse(alvovioCloudCounter).ToUniversalTime() - DateTime.UtcNow; ;

                // Secondly use the web server (we need use the first option if we are running behind a firewall or you should not trust the Response Date from your own company)

                using (SdWebResponse response = Alvovio.Help.SdWebRequest.GetHttpResponse("http://www.alvovio.com",
                                                                                            request =>
                                                                                            {
                                                                                                // just to workaround
                                                                                                // to make sure that we don't get a 301 permanent redirect
                                                                                                // result from Alvovio.com, and add one more unusable execution
                                                                                                request.AllowAutoRedirect = false;
                                                                                            }))
                {
                    // The HTTP Date header is in GMT; Parse returns it as local time, so
                    // ToUniversalTime brings it back to UTC before subtracting.
                    string webCounter = response.GetResponseHeader("Date");
                    webOffset = DateTime.Parse(webCounter).ToUniversalTime() - DateTime.UtcNow;
                }

                // Here we compare the offset

                if(Math.Abs(alvovioCloudOffset.TotalSeconds - webOffset.TotalSeconds) > 60)
                {
                    // we are reporting a low priority message to report that the offset is different depending on the server
                    (new SdCmdLog(new ObjectName(), SdCmdLogTbl.EntryType.CmdInfo, "Internet clocks do not agree")).Write(Db);
                }

                // We only get the offset to the more exact (the lower offset) of both
                // that can be the difference bettwen the machine running the customer and Alvovio servers

                double smallestOffset;
                
                // Keeps the offset closer to zero with its sign: -3 and +40 give -3. On a tie the
                // web offset is used.
                if (Math.Abs(alvovioCloudOffset.TotalSeconds) < Math.Abs(webOffset.TotalSeconds))
                {
                    smallestOffset = alvovioCloudOffset.TotalSeconds;
                }
                else
                {
                    smallestOffset = webOffset.TotalSeconds;
                }


                // we record the smallest offset

                DbVar.Set(Db, "TimeOffBySeconds", smallestOffset, new ObjectName());
                // We do a ping for historical and trends
                TestStatus.SendPing(SdRptTbl.StatusType.Ping_Function, "MsftOs", // Capture only information but don't trace it as a product functionality
                                                                       "SystemDateTimeAccuracy",
                                                                       smallestOffset.ToString().Replace(',', '.'));

                // Reached only when both sources answered and parsed; otherwise nothing is stored
                // and the catch below logs a warning.
                return SdCmdTbl.Status.Success;

            }
            catch(Exception e)
            {

                (new SdCmdLog(new ObjectName(), SdCmdLogTbl.EntryType.CmdInfo, e.Message)).Write(Db);
                // Any failure from either source ends up here, so one unreachable source fails the
                // whole check.
                return SdCmdTbl.Status.Failed;
            }
        }

    }

}
