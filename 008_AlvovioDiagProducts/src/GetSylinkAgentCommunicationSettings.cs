/*
 * Reads the agent communication mode from the "Sylink" script file, parsed as XML, and records it
 * together with timing values. In PULL mode it stores the current UTC time, the pull heartbeat and
 * the number of seconds since the last attempted connection. That last value comes from the
 * epoch-seconds variable "EPClient.Comm.LastAttemptedConnSeconds". Any other mode writes a
 * not-applicable marker to the time-related variables instead.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using static Alvovio.Diag.Tables.TextFileTransform;
using System.IO;
using System.Xml.XPath;
using Framework = Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    class GetSylinkAgentCommunicationSettings : DataFormatter
    {
        public override SdCmdTbl.Status Run()
        {
            try
            {
                ScriptItem si;
                // The lookup result is not checked; a missing "Sylink" item leaves si null, the
                // next line throws, and Run returns Exception.
                this.ScriptItemList.TryGetValue("Sylink", out si);
                String xml = TextFileCollector.GetFile(Db, (si as ScTextFile).FileUID, Framework.FormatType.Utf8WithoutBOM, Transform.Xml);

                StringReader strReader = new StringReader(xml);
                XPathDocument xPathDoc = new XPathDocument(strReader);
                XPathNavigator nav = xPathDoc.CreateNavigator();

                XPathNodeIterator linkNodes = nav.Select("/ServerSettings/CommConf/AgentCommunicationSetting");
                // Only the first AgentCommunicationSetting node is read.
                linkNodes.MoveNext();
                string commModeAttVal = linkNodes.Current.GetAttribute("CommunicationMode", string.Empty);
                // "PULL" and "PUSH" are mapped to "Pull_LT" and "Push_LT"; any other text is
                // stored unchanged.
                if (commModeAttVal.Equals("PULL"))
                    new DbVar(Db).Set<string>("EPClient.Sylink.CommunicationMode", "Pull_LT", Source);
                else if (commModeAttVal.Equals("PUSH"))
                    new DbVar(Db).Set<string>("EPClient.Sylink.CommunicationMode", "Push_LT", Source);
                else
                    new DbVar(Db).Set<string>("EPClient.Sylink.CommunicationMode", commModeAttVal, Source);
                if (commModeAttVal.Equals("PULL"))
                {
                    DateTime currentUTCTime = DateTime.UtcNow;
                    // "hh" with "tt" gives a 12-hour clock with an AM/PM marker.
                    new DbVar(Db).Set<string>("EPClient.Sylink.CurrentTime", currentUTCTime.ToString("MM/dd/yyyy hh:mm:ss tt"), Source);

                    new DbVar(Db).Set<string>("EPClient.Sylink.PullHeartbeatSeconds", linkNodes.Current.GetAttribute("PullHeartbeatSeconds", string.Empty), Source);

                    //to calculate next run time.
                    string LastAttemptedConnSeconds = DbVar.Get<string>(Db, "EPClient.Comm.LastAttemptedConnSeconds");
                    double LastAttemptedConnSeconds_double = Convert.ToDouble(LastAttemptedConnSeconds);
                    DateTime epoch = new DateTime(1970, 1, 1);
                    DateTime dateTimeFromLastAttemptedConnSeconds = epoch.AddSeconds(LastAttemptedConnSeconds_double);
                    // Example: last attempt 1000 seconds after the epoch and now 1600.4 seconds
                    // after it gives 600. DateTime subtraction ignores Kind, so the unspecified
                    // epoch lines up with UtcNow.
                    double TimeSinceLastAttemptedPULL = Math.Round((currentUTCTime - dateTimeFromLastAttemptedConnSeconds).TotalSeconds);
                    new DbVar(Db).Set<string>("EPClient.Comm.TimeSinceLastAttemptedPULL", TimeSinceLastAttemptedPULL.ToString(),Source);
                }
                else
                {
                    // In every mode other than PULL, including unrecognised ones, all three values
                    // get the same not-applicable marker.
                    new DbVar(Db).Set<string>("EPClient.Sylink.CurrentTime", "EPClientINFO_NotApplicablePUSHMode_LT", Source);
                    new DbVar(Db).Set<string>("EPClient.Sylink.PushHeartbeatSeconds", "EPClientINFO_NotApplicablePUSHMode_LT", Source);
                    new DbVar(Db).Set<string>("EPClient.Comm.TimeSinceLastAttemptedPULL", "EPClientINFO_NotApplicablePUSHMode_LT", Source);
                }

                return SdCmdTbl.Status.Success;
            }
            catch (Exception)
            {
                return SdCmdTbl.Status.Exception;
            }
        }
    }
}
