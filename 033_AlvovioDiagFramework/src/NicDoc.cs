/*
 * Fills the base FlowDocument with network adapter details read from the database: first a global
 * IP configuration section, then, for each selected adapter, a bold heading and a two-column
 * label/value table. Each table gets one row group, and every helper appends rows to RowGroups[0]
 * through NicDataRow, which wraps both texts in 11-point paragraphs. Per-adapter rows come from
 * the adapter record and from NicIp and NicIpAddress queries keyed by the adapter id. FlowDocument
 * and Db must already be set, as Create does before calling CreateDoc.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    /**
     * This class creates the NIC portions of the OsSummary doc
     */
    public class NicDoc : FlowDoc3
    {

        //
        // Public
        //

        public override void CreateDoc()

        {

            // The global section is written first so it appears above every adapter section.
            WriteGlobal();

            List<Nic> list = GetNicList();

            foreach (Nic nic in list)

            {

                NicName(nic);

                NicData(nic);

            }

        }

        //
        // Private
        //

        private void WriteGlobal()

        {

            // Heading paragraph comes before its table so the two read as one section.
            Paragraph para = NicHeader();

            para.Inlines.Add(new Run("IP Configuration"));

            FlowDocument.Blocks.Add(para);

            System.Windows.Documents.Table dataTable = SetupNicDataTable();

            AddNicDataRows(dataTable);

            FlowDocument.Blocks.Add(dataTable);

        }


        private System.Windows.Documents.Table SetupNicDataTable()

        {

            System.Windows.Documents.Table table = new System.Windows.Documents.Table();

            // Two columns: a label and its value.
            int cols = 2;

            for (int i = 0; i < cols; i++)

            {

                table.Columns.Add(new TableColumn());

            }

            // Every helper writes into RowGroups[0], so this single group must exist before rows
            // are added.
            table.RowGroups.Add(new TableRowGroup());

            return table;

        }


        private void AddNicDataRows(System.Windows.Documents.Table table)

        {

            Os.NicGlobal nicGlobal = Os.NicGlobal.Lookup(Db, App.Current.ExecutionDir);

            // With no global record the table is still added to the document, just without rows.
            if (nicGlobal != null)

            {

                table.RowGroups[0].Rows.Add(NicDataRow("Host Name", nicGlobal.HostName));

                table.RowGroups[0].Rows.Add(NicDataRow("Primary Dns Suffix", nicGlobal.DhcpScopeName));

                table.RowGroups[0].Rows.Add(NicDataRow("Node Type", nicGlobal.NodeType.ToString()));

                table.RowGroups[0].Rows.Add(NicDataRow("WINS Proxy Enabled", nicGlobal.IsWinsProxyEnabledStr));

                table.RowGroups[0].Rows.Add(NicDataRow("DNS Suffix Search List", nicGlobal.DomainName));

            }

        }


        private System.Windows.Documents.TableRow NicDataRow(string col1, string col2)

        {

            // Two empty strings give a blank spacer row, which AddIP4 uses between address groups.
            return new System.Windows.Documents.TableRow { Cells = { new TableCell(NicText(col1)), new TableCell(NicText(col2)) } };

        }


        private List<Nic> GetNicList()

        {

            // Only adapter rows matching this filter get a section; an empty result leaves just
            // the global section.
            SqlWhere where = new SqlWhere();

            where.And(NicTbl.Id_LTH, SqlWhere.Operator.GreaterThan, 24);

            return (List<Nic>)Nic.LookupList(Db, where);

        }

        private void NicName(Nic nic)

        {

            Paragraph para = NicHeader();

            // Heading text joins type and name, e.g. type "Ethernet" and name "LAN" give "Ethernet
            // LAN:".
            para.Inlines.Add(new Run(nic.TypeOfNic + " " + nic.Name + ":"));

            FlowDocument.Blocks.Add(para);

        }


        private void NicData(Nic nic)

        {

            // Rows follow the call order below: identity fields, IP address pairs, servers by
            // type, lease dates, then drivers.
            System.Windows.Documents.Table dataTable = SetupNicDataTable();

            dataTable.RowGroups[0].Rows.Add(NicDataRow("Connection-specific DNS Suffix", nic.DnsSuffix));

            dataTable.RowGroups[0].Rows.Add(NicDataRow("Description", nic.Description));

            dataTable.RowGroups[0].Rows.Add(NicDataRow("Physical Address", nic.Mac));

            dataTable.RowGroups[0].Rows.Add(NicDataRow("Operational status", nic.Status.ToString()));

            AddIP4(dataTable, nic);

            AddNicServer(dataTable, nic.Id, "Gateway", NicIpTbl.Type.Gateway);

            AddNicServer(dataTable, nic.Id, "DHCP Server", NicIpTbl.Type.Dhcp);

            AddNicServer(dataTable, nic.Id, "DNS Server", NicIpTbl.Type.Dns);

            AddNicServer(dataTable, nic.Id, "WINS Server", NicIpTbl.Type.Wins);

            AddLease(dataTable, nic.Id);

            AddFileDriverInfo(dataTable, nic.FileDriver);

            FlowDocument.Blocks.Add(dataTable);

        }

        /**
         * Add the IP Address and Subnet Mask. Currently only support for IP 4, IP 6 is on hold, because of the format of the inner join
         */
        private void AddIP4(System.Windows.Documents.Table table, Nic nic)
        {
            // The inner join pairs each IP row with its address row to get the address and its
            // IPv4 mask.
            Sql<NicIpTbl> sql = new Sql<NicIpTbl>(Db);
            sql.AddFields(NicIpTbl.Address_LTH, NicIpAddressTbl.IPv4Mask_LTH);
            sql.Join(SqlInst.JoinType.Inner, NicIpAddressTbl.NicIpIdFK_LTH, NicIpTbl.IdFK_LTH);
            sql.Where.And(NicIpTbl.TypeI, SqlWhere.Operator.Equal, (int)NicIpTbl.Type.Ip);
            // Matches by LIKE on ids that begin with the adapter id, where AddNicServer and
            // AddLease match by equality.
            sql.Where.And(NicIpTbl.IdFK_LTH, SqlWhere.Operator.Like, nic.Id + "%");
            // Database errors leave the IP rows out; other exception types still propagate.
            try
            {
                DataTable list = sql.ExecuteRows();
                // Each result adds a spacer, the address and the mask; e.g. two addresses give 6
                // rows plus one closing spacer, 7 in all.
                foreach (DataRow row in list.Rows)
                {
                    table.RowGroups[0].Rows.Add(NicDataRow("", ""));
                    table.RowGroups[0].Rows.Add(NicDataRow("IP Address", row.ItemArray[0].ToString()));
                    table.RowGroups[0].Rows.Add(NicDataRow("Subnet Mask", row.ItemArray[1].ToString()));
                }
                // The closing spacer is added only when at least one address was written.
                if (list.Rows.Count > 0)
                {
                    table.RowGroups[0].Rows.Add(NicDataRow("", ""));
                }
            }
            catch (DbException)
            {
            }
        }
        private void AddNicServer(System.Windows.Documents.Table table, string nicId, string parameter, NicIpTbl.Type serverType)
        {
            SqlWhere where = new SqlWhere();
            where.And(NicIpTbl.TypeI, SqlWhere.Operator.Equal, (int)serverType);
            where.And(NicIpTbl.IdFK_LTH, SqlWhere.Operator.Equal, nicId);
            List<NicIp> list = (List<NicIp>)NicIp.LookupList(Db, where);

            // The label appears on the first row only; e.g. two DNS servers give ("DNS Server", a)
            // and ("", b), and an empty list adds nothing.
            int i = 0;
            string paramCell;
            foreach (NicIp address in list)
            {
                paramCell = i++ == 0 ? parameter : string.Empty;
                table.RowGroups[0].Rows.Add(NicDataRow(paramCell, address.Address));
            }
        }


        private void AddLease(System.Windows.Documents.Table table, string nicId)

        {

            SqlWhere addressWhere = new SqlWhere();

            // Selects addresses whose prefix origin is DHCP, adding one Lease Expires row for
            // each.
            addressWhere.And(NicIpAddressTbl.PrefixOriginI, SqlWhere.Operator.Equal, (int)System.Net.NetworkInformation.PrefixOrigin.Dhcp);

            addressWhere.And(NicIpAddressTbl.NicIpIdFK_LTH, SqlWhere.Operator.Equal, nicId);

            List<NicIpAddress> addressList = (List<NicIpAddress>)NicIpAddress.LookupList(this.Db, addressWhere);

            foreach (NicIpAddress address in addressList)

            {

                table.RowGroups[0].Rows.Add(NicDataRow("Lease Expires", address.DhcpLeaseDate.ToString()));

            }

        }

        private void AddFileDriverInfo(System.Windows.Documents.Table table, string nicfileDriver)
        {
            // A null or empty driver string adds no rows.
            if (string.IsNullOrEmpty(nicfileDriver))
            {
                return;
            }

            // Drivers are stored as one '|'-separated string; e.g. "a.sys|b.sys" gives two rows,
            // labelled only on the first. Empty segments, such as from a trailing '|', still
            // produce rows.
            string[] drivers = nicfileDriver.Split('|');
            int i = 0;
            string paramCell;
            foreach (string driver in drivers)
            {
                paramCell = i++ == 0 ? "NIC File Drivers" : string.Empty;
                table.RowGroups[0].Rows.Add(NicDataRow(paramCell, driver));
            }

        }


        //
        // Paragraph
        //


        private Paragraph NicHeader()

        {

            // Shared heading style for the global section and each adapter: 11-point bold italic.
            return new Paragraph

            {

                FontSize = 11,

                FontWeight = FontWeights.Bold,

                FontStyle = FontStyles.Italic

            };

        }


        private System.Windows.Documents.Paragraph NicText(string text)

        {

            return new System.Windows.Documents.Paragraph

            {

                FontSize = 11,

                Inlines = { new Run(text) }

            };

        }

    }

}
