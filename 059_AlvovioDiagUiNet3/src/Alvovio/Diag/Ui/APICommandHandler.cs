using System;
using System.Collections.Generic;
using System.Threading;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// Acts on one command of the API listener: the command is the handler's class name without
    /// "ApiCmd"; the answer goes back through the listener.
    /// </summary>
    public abstract class APICommandHandler
    {
        public string Command { get { return GetType().Name.Substring("ApiCmd".Length); } }

        protected abstract string Answer();

        public bool Handle(string command)
        {
            if (!string.Equals(command, Command, StringComparison.OrdinalIgnoreCase))
                return false;
            AppUi.Current.APIListener.Reply(Answer());
            return true;
        }
    }

    public static class APICommandHandlers
    {
        /// <summary>The first handler that takes the command answers it; false when none does.</summary>
        public static bool HandleCommand(this IEnumerable<APICommandHandler> handlers, string command)
        {
            foreach (var handler in handlers)
            {
                if (handler.Handle(command))
                    return true;
            }
            return false;
        }
    }

    /// <summary>Whether start-up has collected its first data (or reopened the session).</summary>
    public class ApiCmdIsReady : APICommandHandler
    {
        protected override string Answer()
        {
            bool ready = false;
            BrileRoUi3.Current.Startup.InitialDataCollectionCompleted.Subscribe((s, e) => ready = true);
            return ready.ToString();
        }
    }

    /// <summary>Answers once start-up has collected its first data.</summary>
    public class ApiCmdWaitForReady : APICommandHandler
    {
        protected override string Answer()
        {
            var ready = new ManualResetEvent(false);
            BrileRoUi3.Current.Startup.InitialDataCollectionCompleted.Subscribe((s, e) => ready.Set());
            ready.WaitOne();
            return true.ToString();
        }
    }

    /// <summary>The session database file: the saved one, else the working copy.</summary>
    public class ApiCmdGetFilePath : APICommandHandler
    {
        protected override string Answer()
        {
            var sdb = App.Current.Sdb;
            if (sdb == null) return string.Empty;
            return string.IsNullOrEmpty(sdb.FileNameOriginal) ? sdb.FileNameInTemp : sdb.FileNameOriginal;
        }
    }
}
