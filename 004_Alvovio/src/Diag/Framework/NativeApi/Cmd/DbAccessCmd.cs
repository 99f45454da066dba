using System;

namespace Alvovio.Diag.Framework.NativeApi.Cmd
{
    /// <summary>
    /// Base of the database commands that can run in this process or in the NativeApi host (where a
    /// database client of the other bitness loads). The connection lives in PersistentState.
    /// </summary>
    public abstract class DbAccessCmd : NativeApiCmd
    {
        /// <summary>Unknown (the default) means the command did not run.</summary>
        public enum Status
        {
            Unknown = 0,
            Success,
            Error,
            Exception,
        }

        public enum Command
        {
            Load,
            ExecuteRows,
            ExecuteScalar,
            ExecuteNonScalar,
        }

        /// <summary>The outcome: the data on success, else an exception or a message.</summary>
        [Serializable]
        public struct Result
        {
            public Result(Status status, object data)
            {
                Status = status;
                Data = data;
            }

            public Status Status;
            public object Data;
        }

        [Serializable]
        public class ConnectionInfo
        {
            public ConnectionInfo() { }

            public ConnectionInfo(string dataSource, string dbName, string user, string password)
            {
                DataSource = dataSource;
                DbName = dbName;
                User = user;
                Password = password;
            }

            public string DataSource { get; set; }
            public string DbName { get; set; }
            public string User { get; set; }
            public string Password { get; set; }
            public string Server { get; set; }
            public int Port { get; set; }
        }

        /// <summary>One command and its argument: a ConnectionInfo for Load, the SQL text otherwise.</summary>
        [Serializable]
        public class CommandInfo
        {
            public CommandInfo(Command command, object data)
            {
                Command = command;
                Data = data;
            }

            public Command Command { get; private set; }
            public object Data { get; private set; }
        }

        public abstract Result LoadAssembly(ConnectionInfo connectionInfo, bool open);
        public abstract Result ExecuteRows(string sql);
        public abstract Result ExecuteScalar(string sql);
        public abstract Result ExecuteNonScalar(string sql);

        /// <summary>Host side: do what the CommandInfo asks.</summary>
        protected override object Execute(object parameter)
        {
            var info = (CommandInfo)parameter;
            switch (info.Command)
            {
                case Command.Load:
                    return LoadAssembly((ConnectionInfo)info.Data, true);
                case Command.ExecuteRows:
                    return ExecuteRows((string)info.Data);
                case Command.ExecuteScalar:
                    return ExecuteScalar((string)info.Data);
                case Command.ExecuteNonScalar:
                    return ExecuteNonScalar((string)info.Data);
                default:
                    return new Result(Status.Error, "Unknown command " + info.Command);
            }
        }
    }
}
