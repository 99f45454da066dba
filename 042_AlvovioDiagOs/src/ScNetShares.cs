using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using WinApi = Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Collects the network shares on the computer.
    /// </summary>
    public class ScNetShares : Collector
    {
        #region Public methods

        /// <summary>
        /// Run the collector
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            // All share rows and the view are committed together. No rollback is done if a write
            // throws.
            Sql.TransactionBegin(Db);

            // Get all the shares and write them.
            WinApi.Network.SHARE_INFO_502[] shares = WinApi.Network.EnumShares();
            // A null share list is handled like an empty one, and the view is written either way.
            if (shares != null)
            {
                foreach (WinApi.Network.SHARE_INFO_502 share in shares)
                    WriteShare(share);
            }

            // Write a view of what we collected.
            WriteView();
            Sql.TransactionEnd(Db);

            return SdCmdTbl.Status.Okay;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Write one network share to the database.
        /// </summary>
        private void WriteShare(WinApi.Network.SHARE_INFO_502 share)
        {
            new NetworkShare
            {
                // The type is stored two ways: as readable text for display and as the raw numeric
                // value.
                Name                = share.shi502_netname,
                TypeStr             = WinApi.Network.ConvertShareType(share.shi502_type),
                TypeI               = share.shi502_type,
                Remark              = share.shi502_remark,
                MaxConnections      = share.shi502_max_uses,
                Connections         = share.shi502_current_uses,
                Path                = share.shi502_path
            }.Write(Db);
        }

        /// <summary>
        /// Write a view to the database.
        /// </summary>
        private void WriteView()
        {
            Sql sql = new Sql(Db, NetworkShareTbl.ToString());
            sql.AddFields(
                    NetworkShareTbl.Name_LTH,
                    NetworkShareTbl.Type_LTHD,
                    NetworkShareTbl.Remark_LTH,
                    NetworkShareTbl.Connections_LTH,
                    NetworkShareTbl.MaxConnections_LTH,
                    NetworkShareTbl.Path_LTH
                );
            // Sorted by share name. TypeI is not among the view's fields.
            sql.AddOrderBy(NetworkShareTbl.Name_LTH, Sql.OrderBy.Ascending);

            new ScGridView(sql, new ObjectName(this), "Network_LT\\Shares_LT").Write(Db);
        }
        #endregion
    }
}
