/*
 * Reads the Winsock catalog of protocol and namespace providers into two database tables and
 * registers a grid view for each. The constructor starts Winsock, and Dispose or the finalizer
 * calls WSACleanup. CollectCatalog wraps table creation, inserts and view registration in one
 * transaction. Callers construct the object with a database, call CollectCatalog and then dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help;

namespace Alvovio.Diag.Os
{
    public class WinsockShowCatalog
    {
        private Db _db;
        public WinsockShowCatalog(Db db)
        {
            _db = db;

            if (_db == null) {
                throw new ArgumentNullException("cmd.Db");
            }
            Network.WSAData wsaData = new Network.WSAData();
            // Requests Winsock 2.2. A non-zero result throws with the WSAGetLastError code as the
            // message.
            if (Network.WSAStartup(0x0202, ref wsaData) != 0) {
                throw new Win32Exception(Network.WSAGetLastError().ToString());
            }
        }

        /// <summary>
        /// Pairs WSACleanup with the constructor's WSAStartup. Suppressing finalization keeps the
        /// finalizer from running it a second time.
        /// </summary>
        public void Dispose()
        {
            Network.WSACleanup();
            GC.SuppressFinalize(this);
        }

        ~WinsockShowCatalog()
        {
            Dispose();
        }

        /// <summary>
        /// Inserts use Throw.Yes, so any failed row throws out of this method before
        /// TransactionEnd.
        /// </summary>
        public void CollectCatalog()
        {
            Sql.TransactionBegin(_db);

            List<Network.WSAPROTOCOL_INFO> Protocol_info = Network.GetProtocolProviders();

            WriteProtocolProviders(Protocol_info);

            List<Network.WSANAMESPACE_INFO> Namespace_info = Network.GetNamespaceProviders();

            WriteNamespaceProviders(Namespace_info);

            WriteViews();

            Sql.TransactionEnd(_db);
        }

        private void WriteProtocolProviders(List<Network.WSAPROTOCOL_INFO> info)
        {
            ProtocolProvidersTbl tbl = new ProtocolProvidersTbl();
            new CreateDb(_db).TableCreate(tbl);

            foreach (Network.WSAPROTOCOL_INFO _info in info) {
                Network.WSAPROTOCOL_INFO i = _info;

                string entryType = "";

                // ChainLen classifies the entry: 1 is a base provider, above 1 is a chain over a
                // base protocol, and 0 is a layered provider.
                if (i.ProtocolChain.ChainLen == 1) {
                    entryType = "Base Service Provider";
                }
                else if (i.ProtocolChain.ChainLen > 1) {
                    entryType = "ProtocolChain layered to base protocol";
                }
                else {
                    entryType = "Layered Service Provider";
                }

                Network.GetProviderPath(i.ProviderId);

                Sql<ProtocolProvidersTbl> s = new Sql<ProtocolProvidersTbl>(_db);
                s.AddField(ProtocolProvidersTbl.AddressFamilyI, i.iAddressFamily);
                // Each enumerated value is stored twice, as the raw number and as localized
                // display text, for the display column.
                s.AddField(ProtocolProvidersTbl.AddressFamily_LTHD, Language.Append((ProtocolProvidersTbl.AddressFamilyType)i.iAddressFamily));
                s.AddField(ProtocolProvidersTbl.ChainLength_LTH, i.ProtocolChain.ChainLen);
                s.AddField(ProtocolProvidersTbl.Description_LTH, i.szProtocol);
                s.AddField(ProtocolProvidersTbl.EntryID_LTH, (int)i.dwCatalogEntryId);
                s.AddField(ProtocolProvidersTbl.EntryType_LTH, entryType);
                s.AddField(ProtocolProvidersTbl.MaxLength_LTH, i.iMaxSockAddr);
                s.AddField(ProtocolProvidersTbl.MinLength_LTH, i.iMinSockAddr);
                s.AddField(ProtocolProvidersTbl.ProtocolI, i.iProtocol);
                s.AddField(ProtocolProvidersTbl.Protocol_LTHD, Language.Append((ProtocolProvidersTbl.ProtocolType)i.iProtocol));
                s.AddField(ProtocolProvidersTbl.ProviderID_LTH, i.ProviderId.ToString());
                s.AddField(ProtocolProvidersTbl.SocketTypeI, i.iSocketType);
                s.AddField(ProtocolProvidersTbl.SocketType_LTHD, Language.Append((ProtocolProvidersTbl.SocketType)i.iSocketType));
                s.AddField(ProtocolProvidersTbl.Version_LTH, i.iVersion);
                s.Insert(DbException.Throw.Yes);
            }
        }

        private void WriteNamespaceProviders(List<Network.WSANAMESPACE_INFO> info)
        {
            NamespaceProvidersTbl tbl = new NamespaceProvidersTbl();
            new CreateDb(_db).TableCreate(tbl);

            foreach (Network.WSANAMESPACE_INFO i in info) {
                Sql<NamespaceProvidersTbl> s = new Sql<NamespaceProvidersTbl>(_db);
                s.AddField(NamespaceProvidersTbl.Description_LTH, i.lpszIdentifier);
                s.AddField(NamespaceProvidersTbl.Active_LTH, i.fActive);
                s.AddField(NamespaceProvidersTbl.NamespaceID, (int)i.dwNameSpace);
                // For a value that is not defined in NameSpaceType, ToString returns just the
                // number.
                string namespaceType = ((NamespaceProvidersTbl.NameSpaceType)(int)i.dwNameSpace).ToString();
                int val = 0;
                // A numeric string therefore marks an undefined namespace. For example, 37 is
                // stored as "Unknown value: 37", while defined names are localized.
                if (int.TryParse(namespaceType, out val)) {
                    namespaceType = "Unknown value: " + namespaceType;
                }
                else {
                    namespaceType = Language.Append(namespaceType);
                }
                s.AddField(NamespaceProvidersTbl.NamespaceID_LTHD, namespaceType);
                s.AddField(NamespaceProvidersTbl.ProviderID_LTH, i.NSProviderId.ToString());
                s.AddField(NamespaceProvidersTbl.Version_LTH, (int)i.dwVersion);
                s.Insert(DbException.Throw.Yes);
            }
        }

        /// <summary>
        /// Chooses the columns shown in each provider grid and their order; the order of the
        /// AddField calls sets the column order.
        /// </summary>
        private void WriteViews()
        {
            Sql pSql = new Sql(_db, ProtocolProvidersTbl.ToString());
            pSql.AddField(ProtocolProvidersTbl.EntryID_LTH);
            pSql.AddField(ProtocolProvidersTbl.Description_LTH);
            pSql.AddField(ProtocolProvidersTbl.ProviderID_LTH);
            pSql.AddField(ProtocolProvidersTbl.EntryType_LTH);
            pSql.AddField(ProtocolProvidersTbl.Version_LTH);
            pSql.AddField(ProtocolProvidersTbl.AddressFamily_LTHD);
            pSql.AddField(ProtocolProvidersTbl.MaxLength_LTH);
            pSql.AddField(ProtocolProvidersTbl.MinLength_LTH);
            pSql.AddField(ProtocolProvidersTbl.SocketType_LTHD);
            pSql.AddField(ProtocolProvidersTbl.Protocol_LTHD);
            pSql.AddField(ProtocolProvidersTbl.ChainLength_LTH);
            (new ScGridView(pSql, new ObjectName(this), "Network_LT\\Commands_LT\\ProtocolProviders_LT")).Write(_db);

            Sql nSql = new Sql(_db, NamespaceProvidersTbl.ToString());
            nSql.AddField(NamespaceProvidersTbl.Description_LTH);
            nSql.AddField(NamespaceProvidersTbl.ProviderID_LTH);
            nSql.AddField(NamespaceProvidersTbl.NamespaceID_LTHD);
            nSql.AddField(NamespaceProvidersTbl.Active_LTH);
            nSql.AddField(NamespaceProvidersTbl.Version_LTH);
            (new ScGridView(nSql, new ObjectName(this), "Network_LT\\Commands_LT\\NamespaceProviders_LT")).Write(_db);
        }
    }
}
