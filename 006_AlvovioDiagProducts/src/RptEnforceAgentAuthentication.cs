/*
 * Three log conditions judge DLP agent authentication from parsed agent status rows. Each one
 * takes the newest connection_active row, whose Value names the agent, and the newest auth_failure
 * row. The result is Green unless the failure is newer than the last active connection, in which
 * case it is Red with the failure row's text. The three conditions share this logic and differ
 * only in the text of the final Green case.
 */
using System;
using Alvovio.Diag.Framework.SReporter;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{

    class AgentAuthenticationLC : SdLogCondition
    {
        public override void Execute(System.Data.DataTable dt)
        {
            string agent = "";
            // With no connection_active row, the agent name stays empty and active_time stays
            // MinValue, so any auth_failure row is later and the result is Red.
            DateTime active_time = DateTime.MinValue;
            string filter = "Category = 'connection_status' and Subcategory = 'connection_active'";
            // Sorting by DateStamp descending puts the newest matching row at index 0.
            var rows = dt.Select(filter, "DateStamp DESC");
            if (rows.Length > 0)
            {
                agent = (string)rows[0]["Value"];
                active_time = (DateTime)rows[0]["DateStamp"];
            }
            filter = "Category = 'connection_status' and Subcategory = 'auth_failure'";
            rows = dt.Select(filter, "DateStamp DESC");
            if (rows.Length <= 0)
            {
                // no auth_failure, good
                ResultCode = Code.Green;
                ResultText = LtString.Format("AgentAuthenticatedWith_LT", agent);
                return;
            }
            // The failure counts only when it is later than the last connection_active.
            DateTime auth_time = (DateTime)rows[0]["DateStamp"];
            // A failure at exactly the same time as the last active row compares as 0 and so
            // counts as Green. For example, active at 10:05 with a failure at 10:00 gives Green; a
            // failure at 10:07 gives Red.
            if (DateTime.Compare(auth_time, active_time) > 0)
            {
                // most recent message is from auth_failure
                ResultCode = Code.Red;
                // The failure row's own Value becomes the result text, not a localized string.
                ResultText = (string)rows[0]["Value"];
                return;
            }
            // most resent message is from active_time, it will be good
            ResultCode = Code.Green;
            string baseStr = LtString.Format("AgentAuthenticatedWith_LT", agent);
            ResultText =baseStr;
            ResultText = baseStr;
            return;
        }
    }

    /// <summary>
    /// Makes the same decision as AgentAuthenticationLC; only the text of the final Green case
    /// differs.
    /// </summary>
    class AgentUpdateTimeoutLC : SdLogCondition
    {
        public override void Execute(System.Data.DataTable dt)
        {
            string agent = "";
            DateTime active_time = DateTime.MinValue;
            string filter = "Category = 'connection_status' and Subcategory = 'connection_active'";
            var rows = dt.Select(filter, "DateStamp DESC");
            if (rows.Length > 0)
            {
                agent = (string)rows[0]["Value"];
                active_time = (DateTime)rows[0]["DateStamp"];
            }
            filter = "Category = 'connection_status' and Subcategory = 'auth_failure'";
            rows = dt.Select(filter, "DateStamp DESC");
            if (rows.Length <= 0)
            {
                // no auth_failure, good
                ResultCode = Code.Green;
                ResultText = LtString.Format("AgentAuthenticatedWith_LT", agent);
                return;
            }
            DateTime auth_time = (DateTime)rows[0]["DateStamp"];
            if (DateTime.Compare(auth_time, active_time) > 0)
            {
                // most recent message is from auth_failure
                ResultCode = Code.Red;
                ResultText = (string)rows[0]["Value"];
                return;
            }
            // most resent message is from active_time, it will be good
            ResultCode = Code.Green;
            // When an older auth_failure exists, the Green text also carries the
            // AuthenticationFailed_LT string after the agent text.
            ResultText = LtString.Format("AgentAuthenticatedWith_LT", agent)
                + " " + LtString.Format("AuthenticationFailed_LT");
        }
    }

    /// <summary>
    /// Runs the same checks as AgentAuthenticationLC, ending with the plain agent text in every
    /// Green case.
    /// </summary>
    class AgentIncompatibleLC : SdLogCondition
    {
        public override void Execute(System.Data.DataTable dt)
        {
            string agent = "";
            DateTime active_time = DateTime.MinValue;
            string filter = "Category = 'connection_status' and Subcategory = 'connection_active'";
            var rows = dt.Select(filter, "DateStamp DESC");
            if (rows.Length > 0)
            {
                agent = (string)rows[0]["Value"];
                active_time = (DateTime)rows[0]["DateStamp"];
            }
            filter = "Category = 'connection_status' and Subcategory = 'auth_failure'";
            rows = dt.Select(filter, "DateStamp DESC");
            if (rows.Length <= 0)
            {
                // no auth_failure, good
                ResultCode = Code.Green;
                ResultText = LtString.Format("AgentAuthenticatedWith_LT", agent);
                return;
            }
            DateTime auth_time = (DateTime)rows[0]["DateStamp"];
            if (DateTime.Compare(auth_time, active_time) > 0)
            {
                // most recent message is from auth_failure
                ResultCode = Code.Red;
                ResultText = (string)rows[0]["Value"];
                return;
            }
            // most resent message is from active_time, it will be good
            ResultCode = Code.Green;
            ResultText = LtString.Format("AgentAuthenticatedWith_LT", agent);
        }
    }
}
