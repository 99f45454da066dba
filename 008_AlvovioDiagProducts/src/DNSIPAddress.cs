using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Resolves the client's managers (the EPClientManager rows of the client's server list).
    /// A hostname row gets its first address, or the DNS error, written back, so the
    /// communication test connects to the resolved address; the results list one row per
    /// address found.
    /// </summary>
    public class DNSIPAddress
    {
        private readonly Db _Db;

        public List<EPClientManager> Managers { get; private set; }

        public DNSIPAddress(Db db)
        {
            _Db = db;
            Managers = EPClientManager.LookupAll(db).Where(m => m.Derivation == EPClientManagerTbl.Derivation.Client).ToList();
        }

        public List<EPClientManager> GetAllResults()
        {
            var results = new List<EPClientManager>();
            foreach (var manager in Managers)
            {
                if (manager.AddressType != EPClientManagerTbl.AddressType.Hostname)
                {
                    manager.DNSIPAddress = manager.Address;
                    results.Add(manager);
                    continue;
                }

                IPAddress[] addresses;
                try
                {
                    addresses = Dns.GetHostAddresses(manager.Address);
                    manager.DNSErrorValue = 0;
                    manager.DNSErrorMessage = string.Empty;
                    manager.DNSIPAddress = addresses.Length > 0 ? addresses[0].ToString() : string.Empty;
                }
                catch (SocketException e)
                {
                    addresses = new IPAddress[0];
                    manager.DNSErrorValue = e.ErrorCode;
                    manager.DNSErrorMessage = e.Message;
                    manager.DNSIPAddress = string.Empty;
                }
                manager.Update(_Db, new List<Field> { EPClientManagerTbl.DNSIPAddress_LTH, EPClientManagerTbl.DNSErrorMessage_LTH, EPClientManagerTbl.DNSErrorValue_LTH },
                    new SqlWhere().And(EPClientManagerTbl.RowId, SqlWhere.Operator.EqualsTo, manager.RowId));

                results.Add(manager);
                foreach (var address in addresses.Skip(1))
                {
                    var row = EPClientManager.Lookup(_Db, new SqlWhere().And(EPClientManagerTbl.RowId, SqlWhere.Operator.EqualsTo, manager.RowId));
                    row.DNSIPAddress = address.ToString();
                    results.Add(row);
                }
            }
            return results;
        }
    }
}
