/*
 * Sends database operations (open, close, row, scalar and non-row queries) to one of two back ends
 * chosen once by the constructor. The first is a local DBAccessCommand object, used when its
 * LoadAssembly(true) call succeeds. Otherwise, if the caller says the system is 64 bit, commands
 * go to NativeApiServer.Current as DBCommandInfo messages handled by Run. Every operation checks
 * the local path first (In32BitMode and a non-null _Command32), then the server. If neither back
 * end exists, Close does nothing and the other methods throw. Failures carried back in DBData
 * become an Exception whose message is Data cast to String, except in ExecuteRows, which returns
 * null.
 */
using System;
using System.Data;
#pragma warning disable 1591
namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// DbAccess is a wrapper class for OleDbConnection classes to automatically switch between 32 Bit Framework and 64 bit Framework version for accessing DB
    /// Write all the new DB Access function in this Common class so that we do not break auto build for PWS 
    /// </summary>
#pragma warning restore 1591
    public class DbAccess
    {

        /// <summary>
        /// To override the 64 Bit detection and force to use 
        /// 32 bit extended process 
        /// </summary>
        public bool In32BitMode { get; set; }

        /// <summary>
        /// Assigned only in the constructor, and only when the local load fails and Is64BitSystem
        /// is true; otherwise it stays null for the life of the object.
        /// </summary>
        private NativeApi.NativeApiServer _ApiServer;
        /// <summary>
        /// Nulled when the local load fails, so setting In32BitMode to true afterwards still cannot
        /// select the local path.
        /// </summary>
        private NativeApi.Cmd.DBAccessCommand _Command32;

        /// <summary>
        /// Initializes DbAccess class and 
        /// detects whether the system is 64 bit
        /// 
        /// If the system is 64 bit and the sub assembly LoadAssembly check fails the NativeApiServer is used 
        /// </summary>
        public DbAccess(bool Is64BitSystem)
        {
            // A fresh command is created and asked to load its assembly; the returned status alone
            // decides which back end this instance uses.
            _Command32 = new NativeApi.Cmd.DBAccessCommand();
            NativeApi.Cmd.DBAccessCommand.DBData dbdata = _Command32.LoadAssembly(true);

            if (dbdata.Status != NativeApi.Cmd.DBAccessCommand.CmdStatus.SUCCESS)
            {
                //Failed to load DBAccess sub assembly in 32 bit. Assume 64 bit system
                In32BitMode = false;
                // Dropping the failed local command keeps every later "In32BitMode && _Command32
                // != null" check false.
                _Command32 = null;

                // If the load failed and Is64BitSystem is false, no back end is set up. The
                // constructor still returns normally, but Open and the Execute methods then throw
                // "not in valid State" and Close does nothing.
                if (Is64BitSystem)
                {
                    // The server's own LOADASSEMBLY must succeed before any other command is sent
                    // to it; dbdata is reused as the ref result of Run, replacing the failed local
                    // status.
                    _ApiServer = NativeApi.NativeApiServer.Current;
                    NativeApi.Cmd.DBAccessCommand.DBCommandInfo info = new NativeApi.Cmd.DBAccessCommand.DBCommandInfo
                    {
                        CmdType = NativeApi.Cmd.DBAccessCommand.DBCommand.LOADASSEMBLY
                    };
                    (new NativeApi.Cmd.DBAccessCommand()).Run(_ApiServer, info, ref dbdata, 30000);

                    if (dbdata.Status != NativeApi.Cmd.DBAccessCommand.CmdStatus.SUCCESS)
                    {
                        // The message is Data cast to String, so a non-string Data would raise
                        // InvalidCastException instead.
                        throw new Exception((String)dbdata.Data);
                    }

                }
            }
            else
            {
                // In32BitMode is public and settable; setting it to false here leaves _ApiServer
                // null, so later calls throw rather than switching back ends.
                In32BitMode = true;
            }

        }


        /// <summary>
        /// Opens specified DataBase
        /// </summary>
        /// <param name="Datasource"></param>
        /// <param name="DBName"></param>
        /// <param name="User"></param>
        /// <param name="Password"></param>
        /// <returns>
        /// -true is successful
        /// Else throws an exception with the error message in O32 data
        /// </returns>
        public bool Open(String Datasource, String DBName, String User, WinApi.SdSecureString Password)
        {

            // The local path is tried first; both conditions are needed because In32BitMode alone
            // can be set by callers.
            if (In32BitMode && _Command32 != null)


            {
                // The secure password is turned into a plain string with GetStringInsecure before
                // it is handed to the command; the server path below does the same.
                NativeApi.Cmd.DBAccessCommand.ConnectionInfo ncInfo = new NativeApi.Cmd.DBAccessCommand.ConnectionInfo(Datasource, DBName, User, Password.GetStringInsecure());
                NativeApi.Cmd.DBAccessCommand.DBData dbdata = _Command32.OpenConnection(ncInfo);
                if (dbdata.Status == NativeApi.Cmd.DBAccessCommand.CmdStatus.SUCCESS)
                    return true;

                else
                    throw new Exception((String)dbdata.Data);

            }
            else if (_ApiServer != null)
            {
                // Initialised with default because C# requires a ref argument to be definitely
                // assigned; Run supplies the real status and data.
                NativeApi.Cmd.DBAccessCommand.DBData dbdata = default(NativeApi.Cmd.DBAccessCommand.DBData);
                NativeApi.Cmd.DBAccessCommand.DBCommandInfo info = new NativeApi.Cmd.DBAccessCommand.DBCommandInfo
                {
                    CmdType = NativeApi.Cmd.DBAccessCommand.DBCommand.OPENCONNECTION,
                    Parameters = new NativeApi.Cmd.DBAccessCommand.ConnectionInfo(Datasource, DBName, User, Password.GetStringInsecure())
                };
                (new NativeApi.Cmd.DBAccessCommand()).Run(_ApiServer, info, ref dbdata, 30000);

                if (dbdata.Status == NativeApi.Cmd.DBAccessCommand.CmdStatus.SUCCESS)
                    return true;

                else
                    throw new Exception((String)dbdata.Data);

            }
            else
            {
                // Reached only when the local command is unusable and no server was set up in the
                // constructor.
                throw new Exception("Oracle DB connection not in valid State");
            }
        }

        /// <summary>
        /// Closes the currect open database
        /// </summary>
        public void Close()
        {
            if (In32BitMode && _Command32 != null)
            {
                // The returned status is ignored, so a failed close is never reported to the
                // caller.
                _Command32.CloseConnection();
            }
            else
            {
                NativeApi.Cmd.DBAccessCommand.DBData dbdata = default(NativeApi.Cmd.DBAccessCommand.DBData);
                // Without a server, Close returns silently instead of throwing like the other
                // methods.
                if (_ApiServer != null)
                {
                    NativeApi.Cmd.DBAccessCommand.DBCommandInfo info = new NativeApi.Cmd.DBAccessCommand.DBCommandInfo
                    {
                        CmdType = NativeApi.Cmd.DBAccessCommand.DBCommand.CLOSECONNECTION
                    };
                    (new NativeApi.Cmd.DBAccessCommand()).Run(_ApiServer, info, ref dbdata, 30000);
                }
            }

        }

        /// <summary>
        /// Executes the 
        /// <param name="sql">string</param>
        /// and returns the resulting DataTable
        /// 
        /// </summary>
        /// <returns>DataTable</returns>
        public DataTable ExecuteRows(String sql)
        {
            if (In32BitMode && _Command32 != null)
            {
                // A failure status gives null and the error text in Data is lost, so callers
                // cannot tell an error from a missing table.
                NativeApi.Cmd.DBAccessCommand.DBData dbdata = _Command32.ExecuteRows(sql);
                if (dbdata.Status == NativeApi.Cmd.DBAccessCommand.CmdStatus.SUCCESS)
                    return (DataTable)dbdata.Data;
                else
                    return null;
            }
            else
            {
                NativeApi.Cmd.DBAccessCommand.DBData dbdata = default(NativeApi.Cmd.DBAccessCommand.DBData);
                if (_ApiServer != null)
                {
                    NativeApi.Cmd.DBAccessCommand.DBCommandInfo info = new NativeApi.Cmd.DBAccessCommand.DBCommandInfo
                    {
                        CmdType = NativeApi.Cmd.DBAccessCommand.DBCommand.EXECUTEROW,
                        Parameters = sql
                    };
                    (new NativeApi.Cmd.DBAccessCommand()).Run(_ApiServer, info, ref dbdata, 30000);

                    // The same null-on-failure rule as the local branch, so both back ends behave
                    // alike for callers.
                    if (dbdata.Status == NativeApi.Cmd.DBAccessCommand.CmdStatus.SUCCESS)
                        return (DataTable)dbdata.Data;
                    else
                        return null;
                }
                else
                {
                    // Without any back end this throws, while a failed query on a working back end
                    // only returns null.
                    throw new Exception("Oracle DB connection not in valid State");
                }
            }
        }

        /// <summary>
        /// Executes the
        /// <param name="sql">string</param> 
        /// and returns the first column of the first row of the resulting DataTable
        /// </summary>
        /// <returns>String</returns>
        public String ExecuteScalar(String sql)
        {
            if (In32BitMode && _Command32 != null)
            {
                // Status is read three ways: SUCCESS returns Data as a string, NORESULTS returns
                // null, and any other status throws with Data as the message.
                NativeApi.Cmd.DBAccessCommand.DBData dbdata = _Command32.ExecuteScalar(sql);
                if (dbdata.Status == NativeApi.Cmd.DBAccessCommand.CmdStatus.SUCCESS)
                    return (String)dbdata.Data;

                else if (dbdata.Status == NativeApi.Cmd.DBAccessCommand.CmdStatus.NORESULTS)
                    return null;

                else
                    throw new Exception((String)dbdata.Data);

            }
            else
            {
                // The server branch keeps the same three-way mapping, so callers need not know
                // which back end answered.
                NativeApi.Cmd.DBAccessCommand.DBData dbdata = default(NativeApi.Cmd.DBAccessCommand.DBData);
                if (_ApiServer != null)
                {
                    NativeApi.Cmd.DBAccessCommand.DBCommandInfo info = new NativeApi.Cmd.DBAccessCommand.DBCommandInfo
                    {
                        CmdType = NativeApi.Cmd.DBAccessCommand.DBCommand.EXECUTESCALAR,
                        Parameters = sql
                    };
                    (new NativeApi.Cmd.DBAccessCommand()).Run(_ApiServer, info, ref dbdata, 30000);

                    if (dbdata.Status == NativeApi.Cmd.DBAccessCommand.CmdStatus.SUCCESS)
                        return (String)dbdata.Data;

                    else if (dbdata.Status == NativeApi.Cmd.DBAccessCommand.CmdStatus.NORESULTS)
                        return null;

                    else
                        throw new Exception((String)dbdata.Data);
                }
                else
                {
                    throw new Exception("Oracle DB connection not in valid State");
                }
            }
        }

        /// <summary>
        /// attempts to execute a statement that does not return any row
        /// </summary>
        /// <param name="sql">string</param>
        internal void ExecuteNonScalar(String sql)
        {
            if (In32BitMode && _Command32 != null)
            {
                // NORESULTS is treated the same as SUCCESS, since a statement that returns no rows
                // is the expected outcome; only other statuses throw.
                NativeApi.Cmd.DBAccessCommand.DBData dbdata = _Command32.ExecuteNonScalar(sql);
                if (dbdata.Status == NativeApi.Cmd.DBAccessCommand.CmdStatus.SUCCESS)
                    return;

                else if (dbdata.Status == NativeApi.Cmd.DBAccessCommand.CmdStatus.NORESULTS)
                    return;

                else
                    throw new Exception((String)dbdata.Data);

            }
            else
            {
                // Same mapping as the local branch; the method returns nothing, so a normal return
                // is the only sign of success.
                NativeApi.Cmd.DBAccessCommand.DBData dbdata = default(NativeApi.Cmd.DBAccessCommand.DBData);
                if (_ApiServer != null)
                {
                    NativeApi.Cmd.DBAccessCommand.DBCommandInfo info = new NativeApi.Cmd.DBAccessCommand.DBCommandInfo
                    {
                        CmdType = NativeApi.Cmd.DBAccessCommand.DBCommand.EXECUTENONSCALAR,
                        Parameters = sql
                    };
                    (new NativeApi.Cmd.DBAccessCommand()).Run(_ApiServer, info, ref dbdata, 30000);


                    if (dbdata.Status == NativeApi.Cmd.DBAccessCommand.CmdStatus.SUCCESS)
                        return;

                    else if (dbdata.Status == NativeApi.Cmd.DBAccessCommand.CmdStatus.NORESULTS)
                        return;

                    else
                        throw new Exception((String)dbdata.Data);
                }
                else
                {
                    // Thrown when neither back end exists, matching Open, ExecuteRows and
                    // ExecuteScalar.
                    throw new Exception("Oracle DB connection not in valid State");
                }
            }
        }


    }

}
