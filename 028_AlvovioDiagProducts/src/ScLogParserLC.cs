/*
 * Judges the rows parsed from the bpbkar, bpbrm and bptm logs and sets a result code and text key
 * on the SdLogCondition base. Each Execute selects rows by Module with DataTable.Select and reads
 * only the first match. An empty table gives Unrecognized with a no-data message naming the
 * installed master or media server product, a first match holding an error phrase gives Red, and
 * no matching row gives Green. When rows match but the first holds no error phrase, Execute sets
 * nothing.
 */
using System;
using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Database;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    internal class BpbkarLC : SdLogCondition
    {
        public override void Execute(DataTable dt)
        {
            string moduleValue = string.Empty;
            string moduleQuery = "Module = 'TransporterRemote'";

            // Module here is the text the bpbkar parser took before "::", and only dr[0] is
            // tested, so an error in a later TransporterRemote row is not seen.
            DataRow[] dr = dt.Select(moduleQuery);

            if (dt.Rows.Count == 0)
            {
                ResultCode = Code.Unrecognized;
                // The master server product is preferred in the message, and with neither product
                // installed ResultText is left unchanged.
                if (MasterServer.IsMasterServerBasicInstalled == ProductStatus.Installed)
                {
                    ResultText = LtString.Format("NetworkWriteNoData_LT", MasterServer.ProductName);
                }
                else if (MediaServer.IsMediaServerBasicInstalled == ProductStatus.Installed)
                {
                    ResultText = LtString.Format("NetworkWriteNoData_LT", MediaServer.ProductName);
                }
                return;
            }
            else
            {
                if (dr.Length > 0)
                {
                    moduleValue = (string)dr[0]["Value"];

                    if (moduleValue.Contains("SocketWriteException"))
                    {
                        ResultCode = Code.Red;
                        ResultText = "NetworkWriteFailed_LT";
                        return;
                    }
                }
                else
                {
                    ResultCode = Code.Green;
                    ResultText = "NetworkWriteOk_LT";
                }
            }
        }
    }

    internal class BpbrmLC : SdLogCondition
    {
        /// <summary>
        /// Chooses which bpbrm failure to look for, 24 or 41; with any other value no branch below
        /// sets a result unless the table is empty.
        /// </summary>
        public int ErrorCode { get; set; }
        public override void Execute(DataTable dt)
        {
            string moduleValue = string.Empty;
            string moduleCategory = string.Empty;
            string moduleQuery = string.Empty;

            if (ErrorCode == 24)
            {
                moduleQuery = "Module = 'bpbrm handle_backup'";
            }
            else if (ErrorCode == 41)
            {
                // For the sample bpbrm line, Module "put_long" matches and its Category "network
                // write() error - file" leads to Red below.
                moduleQuery = "Module = 'put_long'";
            }
            
            DataRow[] dr = dt.Select(moduleQuery);

            if (dt.Rows.Count == 0)
            {
                ResultCode = Code.Unrecognized;
                if (MasterServer.IsMasterServerBasicInstalled == ProductStatus.Installed)
                {
                    ResultText = LtString.Format("SocketWriteNoData_LT", MasterServer.ProductName);
                }
                else if (MediaServer.IsMediaServerBasicInstalled == ProductStatus.Installed)
                {
                    ResultText = LtString.Format("SocketWriteNoData_LT", MediaServer.ProductName);
                }
                return;
            }
            else
            {
                if ((dr.Length > 0) && (ErrorCode == 24))
                {
                    moduleValue = (string)dr[0]["Value"];
                    moduleCategory = (string)dr[0]["Category"];

                    // Only the Value of the first handle_backup row is tested.
                    if (moduleValue.Contains("FTL - socket write failed"))
                    {
                        ResultCode = Code.Red;
                        ResultText = LtString.Format("SocketWriteFailed_LT", moduleCategory);
                        return;
                    }
                }
                else if ((dr.Length > 0) && (ErrorCode == 41))
                {
                    moduleValue = (string)dr[0]["Value"];
                    moduleCategory = (string)dr[0]["Category"];

                    // The put_long error text lands in Category through the bpbrm parser's colon
                    // split, while the aborted-connection phrase is looked for in Value.
                    if (moduleCategory.Contains("network write() error") || (moduleValue.Contains("connection was aborted")))
                    {
                        ResultCode = Code.Red;
                        ResultText = LtString.Format("SocketException_LT", moduleCategory);
                        return;
                    }
                }
                else if ((dr.Length == 0) && (ErrorCode == 24))
                {
                    ResultCode = Code.Green;
                    ResultText = "SocketWriteOk_LT";
                }
                else if ((dr.Length == 0) && (ErrorCode == 41))
                {
                    ResultCode = Code.Green;
                    ResultText = "SocketOk_LT";
                }
            }
        }
    }

    internal class BptmLC : SdLogCondition
    {
        public override void Execute(DataTable dt)
        {
            string moduleValue = string.Empty;
            string moduleCategory = string.Empty;
            // Matches the Module the bptm parser takes from lines like
            // "ConnectToServerInterface::OpenPort: failed to connect ...".
            string moduleQuery = "Module = 'ConnectToServerInterface'";

            DataRow[] dr = dt.Select(moduleQuery);

            if (dt.Rows.Count == 0)
            {
                // Unlike the other two conditions this branch has no return, but the else below
                // keeps the rest from running.
                ResultCode = Code.Unrecognized;
                if (MasterServer.IsMasterServerBasicInstalled == ProductStatus.Installed)
                {
                    ResultText = LtString.Format("BackupJobNoData_LT", MasterServer.ProductName);
                }
                else if (MediaServer.IsMediaServerBasicInstalled == ProductStatus.Installed)
                {
                    ResultText = LtString.Format("BackupJobNoData_LT", MediaServer.ProductName);
                }
            }
            else
            {
                if (dr.Length > 0)
                {
                    moduleValue = (string)dr[0]["Value"];
                    moduleCategory = (string)dr[0]["Category"];

                    if (moduleValue.Contains("failed to connect"))
                    {
                        ResultCode = Code.Red;
                        // Embeds the whole Value, e.g. "failed to connect to messageserver,
                        // retrying (1/360)", in the message.
                        ResultText = LtString.Format("BackupJobFailed_LT", moduleValue);
                        return;
                    }
                }
                else
                {
                    ResultCode = Code.Green;
                    ResultText = "BackupJobOk_LT";
                }
            }
        }
    }
}
