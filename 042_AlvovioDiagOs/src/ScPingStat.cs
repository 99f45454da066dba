/*
 * Pings two fixed host names once each and writes one PingStat row per host. Each row holds the
 * host name, replying address, round-trip time and a Success or Failure status. All rows are
 * written inside a single transaction.
 */
using System;
using System.Text;

using System.Net.NetworkInformation;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    public class ScPingStat : Collector
    {
        public override SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);

            CollectnPingStatistics();

            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.Success;
        }

        private void CollectnPingStatistics()
        {
            PingStat pingStatTbl = new PingStat();
            Ping pingSender = new Ping();
            // Use the default Ttl value which is 128,
            // but change the fragmentation behavior.
            PingOptions options = new PingOptions();
            // With DontFragment set, a payload that would need fragmenting fails instead of being
            // split.
            options.DontFragment = true;

            // 32 ASCII characters, giving a 32-byte payload.
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            string[] computersNames = { "www.yahoo.com", "liveupdate.alvovio.com" };
            byte[] buffer = Encoding.ASCII.GetBytes(data);

            // Ping.Send takes its timeout in milliseconds, so a reply slower than 120 ms is not
            // counted as Success.
            int timeout = 120;

            foreach (string s in computersNames)
            {
                PingStat pStat = new PingStat();
                pStat.Name = s;
                PingReply reply = null;

                try
                {
                    // Send throws on errors such as an unresolvable name. The exception is
                    // swallowed, reply stays null, and the host is recorded as Failure.
                    reply = pingSender.Send(s, timeout, buffer, options);
                }
                catch (Exception)
                {
                    
                }

                if (reply == null)
                {
                    pStat.Status = "Failure";
                }
                else
                {
                    // The reply address can be null, so Address is set only when one is present.
                    if (reply.Address != null) pStat.Address = reply.Address.ToString();
                    if (reply.Status == IPStatus.Success)
                    {
                        // TripTime is filled only on success. Failed replies leave it unset.
                        pStat.TripTime = reply.RoundtripTime.ToString();
                        pStat.Status = "Success";
                    }
                    else
                    {
                        pStat.Status = "Failure";
                    }
                }
                // A row is written for every host whatever the outcome, so both hosts always
                // appear in the table.
                pStat.Write(Db);
            }



        }

    }
}
