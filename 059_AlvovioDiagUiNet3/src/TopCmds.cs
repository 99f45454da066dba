using Alvovio.Help.Pings;

namespace Alvovio.Diag.Reporting
{
    /// <summary>Ping of how long the session's commands ran: their total and the slow ones.</summary>
    public class TopCmds
    {
        public long TotalSecs { get; set; }
        public string SecsCmdName { get; set; }

        public void Send()
        {
            JsonPing.Send(this);
        }
    }
}
