/*
 * Loads DLP agent counts and monitor channel assignments from the Oracle database into local
 * tables. Run opens Oracle, then calls GetAgentsInstalled, GetMontiorChannels and WriteViews in
 * that order inside one local transaction, keeping the highest status value. GetMontiorChannels
 * gathers channel names per monitor id into ChannelList through repeated GetMonitorChannel calls.
 * It then writes those names onto DLPServerListTbl rows that must already exist, such as the rows
 * ScServerList inserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using System.Data;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Database;
using System.IO.Compression;

namespace Alvovio.Diag.Products
{
    public class ScDLPTelemetryInfoData : Collector
    {
        /// <summary>
        /// Maps an information monitor id to a comma-separated list of channel names. It is rebuilt
        /// at the start of every GetMontiorChannels call.
        /// </summary>
        private Dictionary<int, string> ChannelList;
        
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status retval = SdCmdTbl.Status.ClearNotRequired;

            Framework.Sql.TransactionBegin(Db);

            try
            {
                DbOracle oracle;
                Result result = Utils.TryGetDbOracle(Db, out oracle);
                if (result.Status == Result.StatusType.NoError)
                {
                    ResetProgress(ProgressModeType.Counter, "CollectAgentInfo_LT");
                    SdCmdTbl.Status agents = GetAgentsInstalled(oracle);
                    // Keeps whichever status has the higher enum value.
                    if (agents > retval)
                        retval = agents;

                    ResetProgress(ProgressModeType.Counter, "CollectMonitorsInfo_LT");
                    SdCmdTbl.Status monitors = GetMontiorChannels(oracle);
                    if (monitors > retval)
                        retval = monitors;
                        
                    // Only the agent table gets a view here; channel names are stored in
                    // DLPServerListTbl, whose view ScServerList writes.
                    WriteViews();

                }
                else
                {
                    retval = SdCmdTbl.Status.ReportFailure;
                }
            }
            catch (Exception e)
            {
                // An exception here is logged and reported but leaves retval unchanged, so Run
                // returns the status gathered before the exception.
                DebugLog.Current.Write(DebugLog.EntryType.Error, e.StackTrace);
                e.ReportTo(ReportException.To.Info, Db);

            }
            finally
            {
                Framework.Sql.TransactionEnd(Db);
            }

            return retval;
        }


        private void WriteViews()
        {
            Framework.Sql table = new Framework.Sql(Db, DLPAgentsInstalled.ToString());

            table.AddFields(
                            DLPAgentsInstalled.Version_LTH.ToString(),
                            DLPAgentsInstalled.Count_LTH.ToString());

            ScGridView view = new ScGridView(table, new ObjectName(this), "DataByApplication_LT\\Alvovio_LT\\EnforceView_LT\\Telemetry_LT\\AgentsInstalled_LT");
            view.Write(Db);
            
        }

        private SdCmdTbl.Status GetAgentsInstalled(DbOracle oracle)
        {
            SdCmdTbl.Status result = SdCmdTbl.Status.ClearNotRequired;

            try
            {
                result = SdCmdTbl.Status.Running;

                // Returns one row per agent version with its count; column 0 is the version and
                // column 1 the count.
                DataTable agents = oracle.ExecuteRows("select version, count(*)  from agent group by version");

                if (agents != null)
                {
                    DLPAgentsInstalled procRow = new DLPAgentsInstalled();
                    Utils.CreateDLPTable(Db, procRow);

                    foreach (DataRow rw in agents.Rows)
                    {
                        Framework.Sql sql = new Framework.Sql(Db, DLPAgentsInstalled.ToString());

                        sql.AddField(DLPAgentsInstalled.Version_LTH, rw[0].ToString());
                        // A count that does not parse as int throws, and the catch turns the
                        // result into Error.
                        sql.AddField(DLPAgentsInstalled.Count_LTH, int.Parse(rw[1].ToString()));
                        sql.Insert(DbException.Throw.Always);
                    }
                }
                result = SdCmdTbl.Status.ReportSuccess;
            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.Info, Db);
                result = SdCmdTbl.Status.Error;
                DebugLog.Current.Write(DebugLog.EntryType.Error, "Error in GetAgentsInstalled: " + e.Message);
            }

            return result;
        }


        private SdCmdTbl.Status GetMontiorChannels(DbOracle oracle)
        {
            SdCmdTbl.Status result = SdCmdTbl.Status.ClearNotRequired;

            // Cleared before the channel queries so that ids from an earlier run do not carry
            // over.
            ChannelList = new Dictionary<int, string>();

            // Each channel table is queried in turn and the highest status is kept; a failing
            // table does not stop the later ones.
            SdCmdTbl.Status rValue = GetMonitorChannel(oracle, "Endpoint", "endpointchannel");
            if (rValue > result)
                result = rValue;

            rValue = GetMonitorChannel(oracle, "PacketCapture", "PacketCaptureChannel");
            if (rValue > result)
                result = rValue;

            rValue = GetMonitorChannel(oracle, "FileSystem", "FileSystemChannel");
            if (rValue > result)
                result = rValue;

            rValue = GetMonitorChannel(oracle, "SMTPCopy", "SMTPCopyChannel");
            if (rValue > result)
                result = rValue;

            rValue = GetMonitorChannel(oracle, "ICap", "ICapChannel");
            if (rValue > result)
                result = rValue;

            rValue = GetMonitorChannel(oracle, "InlineSMTP", "InlineSMTPChannel");
            if (rValue > result)
                result = rValue;

            try
            {
                
                // Each update matches by ID only, so an id with no row in DLPServerListTbl changes
                // nothing.
                foreach (int id in ChannelList.Keys)
                {
                    Framework.Sql writesql = new Framework.Sql(Db, DLPServerListTbl.ToString());

                    writesql.AddField(DLPServerListTbl.Channel_LTH, ChannelList[id]);
                    writesql.Where.And<int>(DLPServerListTbl.ID_LTH, SqlWhere.Operator.Equal, id);

                    writesql.Update(DbException.Throw.Always);
                }
            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.Info, Db);
                result = SdCmdTbl.Status.Error;
                DebugLog.Current.Write(DebugLog.EntryType.Error, "Error in GetMonitorChannels: " + e.Message);
            }

            return result;
        }


        /// <summary>
        /// Returns ReportSuccess once the table is read, or Error if the query or parsing throws;
        /// the Running assignment is always overwritten.
        /// </summary>
        private SdCmdTbl.Status GetMonitorChannel(DbOracle oracle, string channelname, string tablename)
        {
            SdCmdTbl.Status result = SdCmdTbl.Status.ClearNotRequired;

            try
            {
                result = SdCmdTbl.Status.Running;

                // The table name is concatenated into the query text; the only caller passes the
                // fixed names listed above.
                DataTable monitors = oracle.ExecuteRows("select informationmonitorid from " + tablename);

                if (monitors != null)
                {
                    foreach (DataRow rw in monitors.Rows)
                    {
                        // Ids are parsed as int; a row that fails to parse stops this table's loop
                        // but keeps the ids already added.
                        int id = int.Parse(rw[0].ToString());
                               
                        // The first channel creates the entry and later ones append to it. An id
                        // found in endpointchannel and FileSystemChannel therefore ends up as
                        // "Endpoint, FileSystem", in call order.
                        if(!ChannelList.ContainsKey(id))
                            ChannelList.Add(id, channelname);
                        else
                            ChannelList[id] = ChannelList[id] + ", " + channelname;
                        
                    }
                }
                result = SdCmdTbl.Status.ReportSuccess;
            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.Info, Db);
                result = SdCmdTbl.Status.Error;
                DebugLog.Current.Write(DebugLog.EntryType.Error, "Error in GetMonitorChannels: " + e.Message);
            }

            return result;
        }

    }
}
