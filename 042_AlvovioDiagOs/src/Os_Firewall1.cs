/*
 * Captures first-generation Windows Firewall settings from live COM objects or from Db rows, and
 * writes them back to a Db. These settings are authorized applications, services and the ports
 * each service opens. Each type has an internal constructor that copies fields from a COM
 * interface, and a private one that reads a DataRow whose column order is set by that type's
 * static columns array. Store inserts one row per instance, and Fw1Service.Store then stores the
 * service's ports, linked to it by a 64-bit UID built from the service's own fields. The static
 * lookup methods run a query filtered by profile and rebuild instances from the returned rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os {
	using Alvovio.Diag.Framework.WinApi;
	using Alvovio.Diag.Tables;
	using WindowsFirewall = Alvovio.Diag.Framework.WinApi.WindowsFirewall;

	/* Enumerates the list of authorized applications configured
	 * in the Windows Firewall.
	 */
	public class Fw1AuthorizedApp {

		/// <summary>
		/// Written to the Db by Store as an int and used as the filter in LookupByProfile, so only
		/// apps stored under the requested profile come back.
		/// </summary>
		private WindowsFirewall.NetFwProfileType ProfileType;

		/* Constructs a Fw1AuthorizedApp from the underlying
		 * Windows Firewall COM instance.
		 */
		internal Fw1AuthorizedApp(WindowsFirewall.V1.INetFwAuthorizedApplication app, WindowsFirewall.NetFwProfileType type)
		{
			this.ProfileType = type;
			this.IpVersion   = app.IpVersion;
			this.Name        = app.Name;
			this.ProcessImageFileName = app.ProcessImageFileName;
			// No file has been collected yet for a live instance; Store replaces this with the
			// value returned by Utilities.CollectFile.
			this.FileUID     = 0;
			// Addresses are split on ';' here and joined with ';' in Store, so the separator must
			// stay the same on both sides for a stored list to read back as the same entries.
			this.RemoteAddresses = Alvovio.Diag.Os.Utilities.Split(app.RemoteAddresses, ';');
			this.Scope       = app.Scope;
			this.Enabled     = app.Enabled;		
		}

		/* Constructs a Fw1AuthorizedApp from a row fetched
		 * from the Db.
		 */
		private Fw1AuthorizedApp(DataRow row)
		{
			// The row indexes follow the static columns array: 0 profile, 1 IP version, 2 name, 3
			// path, 4 file UID, 5 addresses, 6 scope as int, 7 enabled. The text Scope_LTH at
			// index 8 is not read.
			this.ProfileType         = (WindowsFirewall.NetFwProfileType)SdConvert.ChangeType<int>(row[0], 0);
			this.IpVersion           = (WindowsFirewall.NetFwIpVersion)SdConvert.ChangeType<int>(row[1], /*NET_FW_IP_VERSION_ANY*/ 2);
			this.Name                = row[2].ToString();
			this.ProcessImageFileName= row[3].ToString();
			this.FileUID             = SdConvert.ChangeType<long>(row[4], 0);
			this.RemoteAddresses     = Utilities.Split(row[5].ToString(), ';');
			this.Scope               = (WindowsFirewall.NetFwScope)SdConvert.ChangeType<int>(row[6], 0);
			this.Enabled             = SdConvert.ChangeType<bool>(row[7], false);		
		}

		public bool Enabled {
			get;
			private set;
		}

		public WindowsFirewall.NetFwIpVersion IpVersion {
			get;
			private set;
		}
		public string Name {
			get;
			private set;
		}
		public string ProcessImageFileName {
			get;
			private set;
		}
		public string[] RemoteAddresses {
			get;
			private set;
		}

		public WindowsFirewall.NetFwScope Scope {
			get;
			private set;
		}

		public long FileUID {
			get;
			private set;
		}

		/// <summary>
		/// Inserts one row per call, so storing the same instance twice gives two rows. It also
		/// sets FileUID as a side effect, before that field is added to the row.
		/// </summary>
		internal void Store(Db db)
		{
			Sql<WinFw1AuthorizedApps> sql = new Sql<WinFw1AuthorizedApps>(db);
			sql.AddField(WinFw1AuthorizedApps.Profile_LTHD, (int)ProfileType);
			sql.AddField(WinFw1AuthorizedApps.Name_LTH, Name);
			sql.AddField(WinFw1AuthorizedApps.Path_LTH, ProcessImageFileName);

			// This must run before the FileUID field is added below; otherwise the row would get
			// the 0 set by the COM constructor.
			this.FileUID = Utilities.CollectFile(db, ProcessImageFileName);

			sql.AddField(WinFw1AuthorizedApps.FileUID_LTH, FileUID);
			sql.AddField(WinFw1AuthorizedApps.IpVersion_LTHD, (int)IpVersion);
			sql.AddField(WinFw1AuthorizedApps.ScopeI_LTHD, (int)Scope);
			sql.AddField(WinFw1AuthorizedApps.Scope_LTH, Scope.ToString());
			sql.AddField(WinFw1AuthorizedApps.RemoteAddresses_LTH, Utilities.BuildString(RemoteAddresses, ';'));
			sql.AddField(WinFw1AuthorizedApps.Enabled_LTHD, Enabled);

			sql.Insert();
		}

		/// <summary>
		/// The order of this array is the order of the row indexes read by the DataRow constructor.
		/// Reordering or inserting entries shifts every index there.
		/// </summary>
		private static Field[] columns =
		{
			WinFw1AuthorizedApps.Profile_LTHD,
			WinFw1AuthorizedApps.IpVersion_LTHD,
			WinFw1AuthorizedApps.Name_LTH,
			WinFw1AuthorizedApps.Path_LTH,
			WinFw1AuthorizedApps.FileUID_LTH,
			WinFw1AuthorizedApps.RemoteAddresses_LTH,
			WinFw1AuthorizedApps.ScopeI_LTHD,
			WinFw1AuthorizedApps.Enabled_LTHD,
			WinFw1AuthorizedApps.Scope_LTH,
		};

		/// <summary>
		/// Returns an empty list, not null, when no row matches the profile.
		/// </summary>
		internal static List<Fw1AuthorizedApp> LookupByProfile(Db db, WindowsFirewall.NetFwProfileType profile)
		{
            List<Fw1AuthorizedApp> entries = new List<Fw1AuthorizedApp>();
            
			Sql<WinFw1AuthorizedApps> sql = new Sql<WinFw1AuthorizedApps>(db);
			sql.AddFields(columns);
			sql.Where.And(WinFw1AuthorizedApps.Profile_LTHD, SqlWhere.Operator.Equal, (int)profile);

			DataTable table  = sql.ExecuteRows();
            foreach (DataRow row in table.Rows)
            {
                entries.Add(new Fw1AuthorizedApp(row));
            }

			return entries;
		}
    }

	/* This class enumerates the services configured for the local
	 * Windows Firewall (Firewall 1.0).
	 */
	public class Fw1Service {

		// Cached port list, lazilly initialized
		private List<Fw1OpenPort> m_ports;
		/// <summary>
		/// This is 0 for a live instance until the UID getter computes it. For a Db instance it
		/// holds the stored value from row[8], so the getter does not recompute it.
		/// </summary>
		private long              m_uid;

		// Profile type to which the service belongs.
		private WindowsFirewall.NetFwProfileType ProfileType;

		/* These are set only when the instance is freshly built
		 * from the running firewall, null for instances built
		 * from a Db.
		 */
		private WindowsFirewall.V1.INetFwService m_service;
		private Db m_db;

		/* Constructs a Fw1Service from the underlying
		 * Windows Firewall COM instance.
		 */
		internal Fw1Service(WindowsFirewall.V1.INetFwService service, WindowsFirewall.NetFwProfileType profile_type)
		{
			m_service = service;

			this.ProfileType = profile_type;
			this.Customized  = service.Customized;
			this.Enabled     = service.Enabled;
			this.IpVersion   = service.IpVersion;
			this.Name        = service.Name;
			this.RemoteAddresses = Utilities.Split(service.RemoteAddresses, ';');
			this.Scope       = service.Scope;
			this.Type        = service.Type;
		}

		/* Constructs a Fw1Service from a row fetched
		 * from the Db.
		 */
		private Fw1Service(Db db, DataRow row)
		{
			m_db             = db;
			// Indexes follow this class's columns array, with the UID at 8 and the text scope at 9
			// left unread.
			this.ProfileType = (WindowsFirewall.NetFwProfileType)SdConvert.ChangeType<int>(row[0], 0);
			this.Customized  = SdConvert.ChangeType<bool>(row[1], false);
			this.Enabled     = SdConvert.ChangeType<bool>(row[2], false);
			this.IpVersion   = (WindowsFirewall.NetFwIpVersion)SdConvert.ChangeType<int>(row[3], 2);
			this.Name        = row[4].ToString();
			this.RemoteAddresses = Utilities.Split(row[5].ToString(), ';');
			this.Scope       = (WindowsFirewall.NetFwScope)SdConvert.ChangeType<int>(row[6], 0);
			this.Type        = (WindowsFirewall.NetFwServiceType)SdConvert.ChangeType<int>(row[7], 3);
			// Keeping the stored UID lets FillOpenPorts find the ports that were written with this
			// exact value, even if the current fields would now hash differently.
			m_uid = SdConvert.ChangeType<long>(row[8], 0);
		}


		/* Encapsulates Db accesses: use the Db that we stored for
		 * this instance if available, else open one for use by
		 * this operation only.
		 */
		private void DoDb(Action<Db> action)
		{
			// This covers both a live instance, which has no Db, and a loaded instance whose Db
			// has since been disposed. In either case a Db is opened just for this action and
			// disposed as soon as it returns.
			if (m_db == null || m_db.IsDisposed)
			{
				using (Db db = App.Current.Sdb.OpenDb())
				{
					action(db);
				}
			}
			else
			{
				action(m_db);
			}
		}

		/// <summary>
		/// The result is cached after the first call. An empty port list is still non-null, so it
		/// is not fetched again.
		/// </summary>
		public List<Fw1OpenPort> GetOpenPorts()
		{
			if (m_ports == null)
			{
				FillOpenPorts();
			}

			return m_ports;
		}

		private void FillOpenPorts()
		{
			// Replaced inside DoDb on the Db path, and filled in place on the COM path.
			m_ports = new List<Fw1OpenPort>();

			if (m_service != null)
			{
				// Every port is built with this service's UID. When stored, the ports are then
				// found again by LookupByService with the same profile and UID.
				foreach (WindowsFirewall.V1.INetFwOpenPort port in m_service.GloballyOpenPorts)
				{
					m_ports.Add(new Fw1OpenPort(port, ProfileType, UID));
				}
			}
			else
			{
				DoDb
				(
					(db) =>
					{
						m_ports = Fw1OpenPort.LookupByService(db, ProfileType, UID);
					}
				);
			}
		}

		/* Fw1Service items don't have an individual UID, yet their
		 * open ports must be linked to them in a Db.
		 *
		 * So create one at runtime from all the fields that we want
		 * to share to read from or store to a Db. 
		 */
		private long UID
		{
			get
			{
				// A computed value that happens to be 0 is not cached, so it is recomputed on each
				// access.
				if (m_uid == 0)
				{
					int v1 = Name.GetHashCode();

					    // The key joins every field except Name and ProfileType. Name is hashed
					    // separately into the low half, so two services that differ only in name
					    // still differ in the low 32 bits.
					    string k = Customized.ToString() + Enabled + IpVersion + "|"
						+ Utilities.BuildString(RemoteAddresses, ';')
						+ "|" + Scope + Type;

					int v2 = k.GetHashCode();

					// v2 fills the high 32 bits and v1 the low 32 bits. The uint cast stops a
					// negative v1 from sign-extending over v2. Example: v2 = 1 and v1 = -1 give
					// 0x00000001FFFFFFFF, whereas without the cast the result would be -1.
					m_uid = (((long)v2) << 32) | (uint)v1;
				}

				return m_uid;
			}
		}

		public bool Customized {
			get;
			private set;
		}

		public bool Enabled {
			get;
			private set;
		}

		public WindowsFirewall.NetFwIpVersion IpVersion {
			get;
			private set;
		}

		public string Name {
			get;
			private set;
		}

		public string[] RemoteAddresses {
			get;
			private set;
		}

		public WindowsFirewall.NetFwScope Scope {
			get;
			private set;
		}

		public WindowsFirewall.NetFwServiceType Type {
			get;
			private set;
		}

		/// <summary>
		/// The service row is inserted first, then its ports. GetOpenPorts builds the ports with
		/// the UID, so the ServiceId each port writes matches the UID_LTH written here.
		/// </summary>
		internal void Store(Db db)
		{
			Sql<WinFw1Services> sql = new Sql<WinFw1Services>(db);

			sql.AddField(WinFw1Services.Profile_LTHD, (int)ProfileType);
			sql.AddField(WinFw1Services.Name_LTH, Name);
			sql.AddField(WinFw1Services.UID_LTH, UID);
			sql.AddField(WinFw1Services.IpVersion_LTHD, (int)IpVersion);
			sql.AddField(WinFw1Services.ScopeI_LTHD, (int)Scope);
			sql.AddField(WinFw1AuthorizedApps.Scope_LTH, Scope.ToString());
			sql.AddField(WinFw1Services.RemoteAddresses_LTH, Utilities.BuildString(RemoteAddresses, ';'));
			sql.AddField(WinFw1Services.Enabled_LTHD, Enabled);
			sql.AddField(WinFw1Services.Customized_LTHD, Customized);
			sql.AddField(WinFw1Services.Type_LTHD, (int)Type);
			
			sql.Insert();
			
			List<Fw1OpenPort> Ports = GetOpenPorts();
			foreach (Fw1OpenPort p in Ports)
			{
				p.Store(db);
			}
		}

		/// <summary>
		/// Defines the row order read by the DataRow constructor: 0 profile through 8 UID, with the
		/// text scope last and unread.
		/// </summary>
		private static Field[] columns =
		{
			WinFw1Services.Profile_LTHD,
			WinFw1Services.Customized_LTHD,
			WinFw1Services.Enabled_LTHD,
			WinFw1Services.IpVersion_LTHD,
			WinFw1Services.Name_LTH,
			WinFw1Services.RemoteAddresses_LTH,
			WinFw1Services.ScopeI_LTHD,
			WinFw1Services.Type_LTHD,
			WinFw1Services.UID_LTH,
			WinFw1Services.Scope_LTH,
		};

		internal static List<Fw1Service> LookupByProfile(Db db, WindowsFirewall.NetFwProfileType profile)
		{
            List<Fw1Service> entries = new List<Fw1Service>();
            
			Sql<WinFw1Services> sql = new Sql<WinFw1Services>(db);
			sql.AddFields(columns);
			sql.Where.And(WinFw1Services.Profile_LTHD, SqlWhere.Operator.Equal, (int)profile);

			DataTable table  = sql.ExecuteRows();
            foreach (DataRow row in table.Rows)
            {
                // The Db is passed along so that a later GetOpenPorts reuses it while it stays
                // open.
                entries.Add(new Fw1Service(db, row));
            }

			return entries;
		}
	}

	public class Fw1OpenPort {

		// This one has no UID, this next is the UID of the service
		// to which this port belongs.
		private WindowsFirewall.NetFwProfileType ProfileType;
		/// <summary>
		/// This is 0 when the port was built without a service. LookupByProfile queries exactly
		/// those ports.
		/// </summary>
		private long                             ServiceUID;

		/* Constructs a Windows Firewall open port object from the actual
		 * Windows Firewall COM instance.
		 */
		internal Fw1OpenPort(WindowsFirewall.V1.INetFwOpenPort port, WindowsFirewall.NetFwProfileType profile_type, long service_uid = 0)
		{
			this.ProfileType = profile_type;
			this.ServiceUID = service_uid;

			BuiltIn = port.BuiltIn;
			Enabled = port.Enabled;
			IpVersion = port.IpVersion;
			Name = port.Name;
			Port = port.Port;
			Protocol = port.Protocol;
			// Open ports use ',' as the address separator, unlike the ';' used for apps and
			// services. Store and the DataRow constructor use the same ',' character.
			RemoteAddresses = Utilities.Split(port.RemoteAddresses, ',');
			Scope = port.Scope;
		}

		/* Constructs a Windows Firewall open port object from
		 * a Db row.
		 */
		private Fw1OpenPort(DataRow row)
		{
			// Indexes follow the columns array below, whose column 0 holds the ProfileI integer,
			// not the Profile_LTHD value written alongside it.
			this.ProfileType   = (WindowsFirewall.NetFwProfileType)SdConvert.ChangeType<int>(row[0], 0);
			// Index 1 is ServiceId, and indexes 2 to 9 follow the columns array. Scope_LTHD at
			// index 10 is fetched but not read.
			this.ServiceUID    = SdConvert.ChangeType<long>(row[1], 0);
			this.BuiltIn       = SdConvert.ChangeType<bool>(row[2], false);
			this.Enabled       = SdConvert.ChangeType<bool>(row[3], false);
			this.IpVersion     = (WindowsFirewall.NetFwIpVersion)SdConvert.ChangeType<int>(row[4], 2);
			this.Name          = row[5].ToString();
			this.Port          = SdConvert.ChangeType<int>(row[6], 0);
			this.Protocol      = (WindowsFirewall.NetFwIpProtocol)SdConvert.ChangeType<int>(row[7], 0);
			this.RemoteAddresses = Utilities.Split(row[8].ToString(), ',');
			this.Scope         = (WindowsFirewall.NetFwScope)SdConvert.ChangeType<int>(row[9], 0);
		}

		public bool BuiltIn {
			get;
			private set;
		}

		public bool Enabled {
			get;
			private set;
		}

		public WindowsFirewall.NetFwIpVersion IpVersion {
			get;
			private set;
		}

		public string Name {
			get;
			private set;
		}

		public int Port {
			get;
			private set;
		}

		public WindowsFirewall.NetFwIpProtocol Protocol {
			get;
			private set;
		}

		public string[] RemoteAddresses {
			get;
			private set;
		}

		public WindowsFirewall.NetFwScope Scope {
			get;
			private set;
		}

		/// <summary>
		/// Each of profile, IP version, scope and protocol is written twice, as an int and as the
		/// text from Language.Append. Lookups filter and rebuild only from the int columns.
		/// </summary>
		internal void Store(Db db)
		{
			Sql<WinFw1OpenPortsTbl> sql = new Sql<WinFw1OpenPortsTbl>(db);

			sql.AddField(WinFw1OpenPortsTbl.ProfileI, (int)ProfileType);
			sql.AddField(WinFw1OpenPortsTbl.Profile_LTHD, Language.Append(ProfileType));
			// This links the port to its service's UID, or 0 for a port without a service.
			sql.AddField(WinFw1OpenPortsTbl.ServiceId, ServiceUID);
			sql.AddField(WinFw1OpenPortsTbl.Name_LTH, Name);
			sql.AddField(WinFw1OpenPortsTbl.IpVersionI, (int)IpVersion);
			sql.AddField(WinFw1OpenPortsTbl.IpVersion_LTHD, Language.Append(IpVersion));
			sql.AddField(WinFw1OpenPortsTbl.ScopeI, (int)Scope);
			sql.AddField(WinFw1OpenPortsTbl.Scope_LTHD, Language.Append(Scope));
			sql.AddField(WinFw1OpenPortsTbl.RemoteAddresses_LTH, Utilities.BuildString(RemoteAddresses, ','));
			sql.AddField(WinFw1OpenPortsTbl.ProtocolI, (int)Protocol);
			sql.AddField(WinFw1OpenPortsTbl.Protocol_LTHD, Language.Append(Protocol));
			sql.AddField(WinFw1OpenPortsTbl.Port, Port);
			sql.AddField(WinFw1OpenPortsTbl.Enabled, Enabled);
			sql.AddField(WinFw1OpenPortsTbl.BuiltIn, BuiltIn);

			sql.Insert();		
		}

		/// <summary>
		/// Lists ProfileI and ServiceId first, so they are row[0] and row[1] in the DataRow
		/// constructor.
		/// </summary>
		private static Field[] columns =
		{
			WinFw1OpenPortsTbl.ProfileI,
			WinFw1OpenPortsTbl.ServiceId,
			WinFw1OpenPortsTbl.BuiltIn,
			WinFw1OpenPortsTbl.Enabled,
			WinFw1OpenPortsTbl.IpVersionI,
			WinFw1OpenPortsTbl.Name_LTH,
			WinFw1OpenPortsTbl.Port,
			WinFw1OpenPortsTbl.ProtocolI,
			WinFw1OpenPortsTbl.RemoteAddresses_LTH,
			WinFw1OpenPortsTbl.ScopeI,
			WinFw1OpenPortsTbl.Scope_LTHD,
		};

		/* Returns all open ports for the given firewall local policy profile
		 * type.
		 */
		internal static List<Fw1OpenPort> LookupByProfile(Db db, WindowsFirewall.NetFwProfileType profile)
		{
			// Passing 0 matches only ports stored with ServiceUID 0. Ports that belong to a
			// service are not returned.
			return LookupByService(db, profile, 0);
		}

		/* Returns all open ports for the given firewall local policy profile
		 * type and service UID.
		 */
		internal static List<Fw1OpenPort> LookupByService(Db db, WindowsFirewall.NetFwProfileType profile, long service_uid)
		{
            List<Fw1OpenPort> entries = new List<Fw1OpenPort>();
            
			Sql<WinFw1OpenPortsTbl> sql = new Sql<WinFw1OpenPortsTbl>(db);
			sql.AddFields(columns);
			sql.Where.And(WinFw1OpenPortsTbl.ProfileI, SqlWhere.Operator.Equal, (int)profile);
			// Both conditions are combined with And, so a row must match the profile and the exact
			// service UID.
			sql.Where.And(WinFw1OpenPortsTbl.ServiceId, SqlWhere.Operator.Equal, service_uid);

			DataTable table  = sql.ExecuteRows();
            foreach (DataRow row in table.Rows)
            {
                entries.Add(new Fw1OpenPort(row));
            }

			return entries;
		}

		/// <summary>
		/// Example: a built-in, disabled port named Web on port 80 renders as "*Web (Disabled):
		/// &lt;ip&gt;:80/&lt;protocol&gt; from {&lt;addresses&gt;} (Scope = &lt;scope&gt;)". Here
		/// the bracketed parts are the enum and address values as appended.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if (this.BuiltIn) {
				sb.Append("*");
			}

			sb.Append(this.Name);

			if (this.Enabled == false) {
				sb.Append(" (Disabled)");
			}

			sb.Append(": ");
			sb.Append(this.IpVersion);
			sb.Append(":");
			sb.Append(this.Port);
			sb.Append("/");
			sb.Append(this.Protocol);

			sb.Append(" from {");
			// Addresses are joined with '`' for display only; Store still uses ','.
			sb.Append(Utilities.BuildString(this.RemoteAddresses, '`'));

			sb.Append("} (Scope = ").Append(this.Scope);
			sb.Append(")");

			return sb.ToString();
		}
	}
}
