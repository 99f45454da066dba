/*
 * Represents Windows Firewall profile settings, read either live from the firewall manager or back
 * from the database, and answers whether a TCP/UDP port or IP protocol is reachable from a remote
 * address. WindowsFirewall1 picks the source: its public constructor holds the manager, while
 * Lookup builds a database-backed instance, and profiles are loaded lazily on first request. Each
 * Fw1Profile keeps its boolean settings as bits in one flags field and lazily loads its child
 * lists (apps, services, open ports) from the same source as itself, keyed by profile type. Store
 * writes the current profile type, then each profile row, then each profile's children. Port
 * queries split the remote address into IPv4 and IPv6 ranges and try to cover them with enabled
 * open-port rules, giving Open, Restricted or Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.WinApi.WindowsFirewall;
using WF = Alvovio.Diag.Framework.WinApi.WindowsFirewall;
using NFW = Alvovio.Diag.Framework.WinApi.WindowsFirewall.V1;


namespace Alvovio.Diag.Os {
public class WindowsFirewall1 {
	/// <summary>
	/// Live constructor: m_db stays null, so any later database access opens its own temporary
	/// connection.
	/// </summary>
	public WindowsFirewall1() {
		m_manager = WF::WindowsFirewall.GetInstance();
		CurrentProfileType = m_manager.CurrentProfileType;
	}
	/// <summary>
	/// Database-backed constructor: m_manager stays null, which sends FillProfiles to the stored
	/// rows. Lookup turns a NullReferenceException raised here into a null result.
	/// </summary>
	private WindowsFirewall1( Db db ) {
		m_db = db;
		CurrentProfileType = (NetFwProfileType) DbVar.Get<int>( db, DbVarName.CurrentProfileType );
	}

	//
	// Nested Types
	//
	internal class DbVarName {
		/// <summary>
		/// Key under which Store saves, and the database constructor reads back, the current
		/// profile type as an integer.
		/// </summary>
		public const string CurrentProfileType = "CurrentProfileType.WinFw";
	}

	//
	// Properties
	//
	public NetFwProfileType CurrentProfileType { get; private set; }


	//
	// Public Methods
	//
	public Fw1Profile GetCurrentProfile() {
		// Profiles are loaded once and cached, so firewall changes made after the first call are
		// not seen by this instance.
		if( m_profiles == null )
			FillProfiles();

		// Returns the first profile whose type equals CurrentProfileType, or null when none does,
		// for example when the domain profile was dropped by AddProfile.
		foreach( Fw1Profile profile in m_profiles ) {
			if( profile.Type == CurrentProfileType )
				return profile;
		}

		return null;
	}

	/// <summary>
	/// Returns the cached list itself rather than a copy, so changes a caller makes to it change
	/// this object.
	/// </summary>
	public List<Fw1Profile> GetAllProfiles() {
		if( m_profiles == null )
			FillProfiles();

		return m_profiles;
	}

	//
	// Db Access
	//
	private void DoDb( Action<Db> action ) {
		// Uses the stored connection while it is open; otherwise opens a temporary one that is
		// disposed right after the action, so the action must not keep the Db it is given.
		if( m_db == null || m_db.IsDisposed ) {
			using( Db db = App.Current.Sdb.OpenDb() )
				action( db );
		}
		else {
			action( m_db );
		}
	}

	//
	// Private Methods
	//
	private void FillProfiles() {
		// The list is created first so AddProfile has somewhere to add; the database branch
		// replaces it with the looked-up list.
		m_profiles = new List<Fw1Profile>();

		if( m_manager != null ) {
			// Only the Domain and Standard profiles are read from the live policy.
			NFW.INetFwPolicy policy = m_manager.LocalPolicy;

			AddProfile( policy, NetFwProfileType.Domain );
			AddProfile( policy, NetFwProfileType.Standard );
		}
		else {
			DoDb( delegate( Db db ) {
				m_profiles = Fw1Profile.LookupAll( db );
			} );
		}
	}

	private void AddProfile( NFW::INetFwPolicy policy, NetFwProfileType type ) {
		try {
			// A profile is kept only when the returned object reports the requested type; any
			// exception simply leaves that profile out.
			NFW.INetFwProfile profile = policy.GetProfileByType( type );
			if( profile.Type == type )
				m_profiles.Add( new Fw1Profile( profile ) );
		}
		catch( Exception ) {
			// If this fails, then AD is not configured on the machine and the domain profile
			// should not even be shown.
		}
	}

	//
	// Storage Methods
	//
	public void Store( Db db ) {
		// The current type is written before the profiles; GetAllProfiles may load the profiles
		// here if they were never requested.
		DbVar.Set<int>( db, DbVarName.CurrentProfileType, (int) CurrentProfileType, new ObjectName( this ) );

		List<Fw1Profile> profiles = GetAllProfiles();
		foreach( Fw1Profile profile in profiles ) {
			profile.Store( db );
		}
	}

	//
	// Static Methods
	//
	public static WindowsFirewall1 Lookup( Db db ) {
		try {
			return new WindowsFirewall1( db );
		}
		catch( NullReferenceException ) {
			return null;
		}
	}

	//
	// Instance Variables
	//
	private List<Fw1Profile> m_profiles;
	private NFW.INetFwMgr m_manager;
	private Db m_db;
}


/// <summary>
/// Holds one firewall profile's settings and answers open-port queries against its open-port rules.
/// </summary>
public class Fw1Profile {

	/// <summary>
	/// Each bit backs one boolean property; Store saves the combined integer, so changing a bit
	/// value would misread rows already stored.
	/// </summary>
	[Flags]
	private enum Flags {
		None                                         = 0x0,
		FirewallEnabled                              = 0x1,
		NotificationsDisabled                        = 0x2,
		UnicastResponsesToMulticastBroadcastDisabled = 0x4,
		ExceptionsNotAllowed                         = 0x8,
		RemoteAdminEnabled                           = 0x10,
		AllowInboundEchoRequest                      = 0x20,
		AllowInboundMaskRequest                      = 0x40,
		AllowInboundRouterRequest                    = 0x80,
		AllowInboundTimestampRequest                 = 0x100,
		AllowOutboundDestinationUnreachable          = 0x200,
		AllowOutboundPacketTooBig                    = 0x400,
		AllowOutboundParameterProblem                = 0x800,
		AllowOutboundSourceQuench                    = 0x1000,
		AllowOutboundTimeExceeded                    = 0x2000,
		AllowRedirect                                = 0x4000,
	};


	/// <summary>
	/// Settings are copied through the private setters into m_flags; the live profile is kept so
	/// child lists can be read from it later.
	/// </summary>
	internal Fw1Profile( NFW::INetFwProfile profile ) {
		m_profile = profile;
		ExceptionsNotAllowed = profile.ExceptionsNotAllowed;
		FirewallEnabled = profile.FirewallEnabled;
		NotificationsDisabled = profile.NotificationsDisabled;
		UnicastResponsesToMulticastBroadcastDisabled = profile.UnicastResponsesToMulticastBroadcastDisabled;
		Type = profile.Type;

		NFW::INetFwRemoteAdminSettings radmin = profile.RemoteAdminSettings;
		RemoteAdminEnabled = radmin.Enabled;
		RemoteAdminIpVersion = radmin.IpVersion;
		RemoteAdminScope = radmin.Scope;
		// The semicolon-separated address string becomes an array; Store joins it back with the
		// same separator.
		RemoteAdminAddresses = Utilities.Split( radmin.RemoteAddresses, ';' );
		radmin = null;

		NFW::INetFwIcmpSettings icmp = profile.IcmpSettings;
		AllowInboundEchoRequest = icmp.AllowInboundEchoRequest;
		AllowInboundMaskRequest = icmp.AllowInboundMaskRequest;
		AllowInboundRouterRequest = icmp.AllowInboundRouterRequest;
		AllowInboundTimestampRequest = icmp.AllowInboundTimestampRequest;
		AllowOutboundDestinationUnreachable = icmp.AllowOutboundDestinationUnreachable;
		AllowOutboundPacketTooBig = icmp.AllowOutboundPacketTooBig;
		AllowOutboundParameterProblem = icmp.AllowOutboundParameterProblem;
		AllowOutboundSourceQuench = icmp.AllowOutboundSourceQuench;
		AllowOutboundTimeExceeded = icmp.AllowOutboundTimeExceeded;
		AllowRedirect = icmp.AllowRedirect;
		icmp = null;
	}

	/// <summary>
	/// Row indices follow the order of the columns array used by LookupAll: type, flags, IP
	/// version, scope, addresses. m_profile stays null, so child lists come from the database.
	/// </summary>
	private Fw1Profile( Db db, System.Data.DataRow row ) {
		m_db = db;
		Type = (NetFwProfileType) SdConvert.ChangeType<int>( row[0], 0 );
		m_flags = (Flags) SdConvert.ChangeType<int>( row[1], 0 );
		RemoteAdminIpVersion = (NetFwIpVersion) SdConvert.ChangeType<int>( row[2], 2 );
		RemoteAdminScope = (NetFwScope) SdConvert.ChangeType<int>( row[3], 0 );
		RemoteAdminAddresses = Utilities.Split( row[4].ToString(), ';' );
	}

	//
	// Db Access
	//
	private void DoDb( Action<Db> action ) {
		if( m_db == null || m_db.IsDisposed ) {
			using( Db db = App.Current.Sdb.OpenDb() )
				action( db );
		}
		else {
			action( m_db );
		}
	}

	//
	// Public Methods
	//
	public List<Fw1AuthorizedApp> GetAuthorizedApplications() {
		// Null marks "not loaded yet"; the list is filled once and then cached.
		if( m_apps == null )
			FillAuthorizedApplications();

		return m_apps;
	}

	private void FillAuthorizedApplications() {
		m_apps = new List<Fw1AuthorizedApp>();

		if( m_profile != null ) {
			// Each child is given this profile's Type so it can be stored and looked up per
			// profile.
			foreach( NFW::INetFwAuthorizedApplication app in m_profile.AuthorizedApplications )
				m_apps.Add( new Fw1AuthorizedApp( app, Type ) );
		}
		else {
			DoDb( delegate( Db db ) {
				m_apps = Fw1AuthorizedApp.LookupByProfile( db, Type );
			} );
		}
	}

	public List<Fw1OpenPort> GetOpenPorts() {
		if( m_ports == null )
			FillOpenPorts();

		return m_ports;
	}

	private void FillOpenPorts() {
		m_ports = new List<Fw1OpenPort>();

		if( m_profile != null ) {
			foreach( NFW::INetFwOpenPort port in m_profile.GloballyOpenPorts ) {
				m_ports.Add( new Fw1OpenPort( port, Type, 0 ) );
			}
		}
		else {
			DoDb( delegate( Db db ) {
				m_ports = Fw1OpenPort.LookupByProfile( db, Type );
			} );
		}
	}

	public List<Fw1Service> GetServices() {
		if( m_services == null )
			FillServices();

		return m_services;
	}

	private void FillServices() {
		m_services = new List<Fw1Service>();

		if( m_profile != null ) {
			foreach( NFW::INetFwService service in m_profile.Services )
				m_services.Add( new Fw1Service( service, Type ) );
		}
		else {
			DoDb( delegate( Db db ) {
				m_services = Fw1Service.LookupByProfile( db, Type );
			} );
		}
	}

	//
	// Properties
	//
	public Boolean ExceptionsNotAllowed {
		// A property is true when its bit is set; the setter sets or clears just that bit through
		// SetFlag.
		get { return !( ( m_flags & Flags.ExceptionsNotAllowed ) == 0 ); }
		private set { SetFlag( Flags.ExceptionsNotAllowed, value ); }
	}
	public Boolean FirewallEnabled {
		get { return !( ( m_flags & Flags.FirewallEnabled ) == 0 ); }
		private set { SetFlag( Flags.FirewallEnabled, value ); }
	}
	public Boolean NotificationsDisabled {
		get { return !( ( m_flags & Flags.NotificationsDisabled ) == 0 ); }
		private set { SetFlag( Flags.NotificationsDisabled, value ); }
	}
	public NetFwProfileType Type { get; private set; }
	public Boolean UnicastResponsesToMulticastBroadcastDisabled {
		get { return !( ( m_flags & Flags.UnicastResponsesToMulticastBroadcastDisabled ) == 0 ); }
		private set { SetFlag( Flags.UnicastResponsesToMulticastBroadcastDisabled, value ); }
	}


	public Boolean RemoteAdminEnabled {
		get { return !( ( m_flags & Flags.RemoteAdminEnabled ) == 0 ); }
		private set { SetFlag( Flags.RemoteAdminEnabled, value ); }
	}
	public NetFwIpVersion RemoteAdminIpVersion { get; private set; }
	public String[] RemoteAdminAddresses { get; private set; }
	public NetFwScope RemoteAdminScope { get; private set; }


	public Boolean AllowInboundEchoRequest {
		get { return !((m_flags & Flags.AllowInboundEchoRequest) == 0); }
		private set { SetFlag( Flags.AllowInboundEchoRequest, value ); }
	}
	public Boolean AllowInboundMaskRequest {
		get { return !((m_flags & Flags.AllowInboundMaskRequest) == 0); }
		private set { SetFlag( Flags.AllowInboundMaskRequest, value ); }
	}
	public Boolean AllowInboundRouterRequest {
		get { return !((m_flags & Flags.AllowInboundRouterRequest) == 0); }
		private set { SetFlag( Flags.AllowInboundRouterRequest, value ); }
	}
	public Boolean AllowInboundTimestampRequest {
		get { return !((m_flags & Flags.AllowInboundTimestampRequest) == 0); }
		private set { SetFlag( Flags.AllowInboundTimestampRequest, value ); }
	}
	public Boolean AllowOutboundDestinationUnreachable {
		get { return !((m_flags & Flags.AllowOutboundDestinationUnreachable) == 0); }
		private set { SetFlag( Flags.AllowOutboundDestinationUnreachable, value ); }
	}
	public Boolean AllowOutboundPacketTooBig {
		get { return !((m_flags & Flags.AllowOutboundPacketTooBig) == 0); }
		private set { SetFlag( Flags.AllowOutboundPacketTooBig, value ); }
	}
	public Boolean AllowOutboundParameterProblem {
		get { return !((m_flags & Flags.AllowOutboundParameterProblem) == 0); }
		private set { SetFlag( Flags.AllowOutboundParameterProblem, value ); }
	}
	public Boolean AllowOutboundSourceQuench {
		get { return !((m_flags & Flags.AllowOutboundSourceQuench) == 0); }
		private set { SetFlag( Flags.AllowOutboundSourceQuench, value ); }
	}
	public Boolean AllowOutboundTimeExceeded {
		get { return !((m_flags & Flags.AllowOutboundTimeExceeded) == 0); }
		private set { SetFlag( Flags.AllowOutboundTimeExceeded, value ); }
	}
	public Boolean AllowRedirect {
		get { return !((m_flags & Flags.AllowRedirect) == 0); }
		private set { SetFlag( Flags.AllowRedirect, value ); }
	}

	#region IsPortOpen and IsIpProtocolOpen functions

	/// <summary>
	/// By default the query is for any remote address, either IP family, and no network
	/// environment.
	/// </summary>
	public PortStatus IsTcpPortOpen( int port, String remote_addr = "*", IpVersion ip_version = IpVersion.Any, NetworkEnvironment env = null ) {
		return QueryPortStatus( ip_version, IpProtocol.TCP, port, remote_addr, env );
	}

	public PortStatus IsUdpPortOpen( int port, String remote_addr = "*", IpVersion ip_version = IpVersion.Any, NetworkEnvironment env = null ) {
		return QueryPortStatus( ip_version, IpProtocol.UDP, port, remote_addr, env );
	}

	public PortStatus IsIpProtocolOpen( IpProtocol protocol, String remote_addr = "*", IpVersion ip_version = IpVersion.Any, NetworkEnvironment env = null ) {
		// Protocol queries pass port 0, so they match only open-port rules whose Port is 0.
		return QueryPortStatus( ip_version, protocol, 0, remote_addr, env );
	}

	public PortStatus IsIpProtocolOpen( int protocol, String remote_addr = "*", IpVersion ip_version = IpVersion.Any, NetworkEnvironment env = null ) {
		return QueryPortStatus( ip_version, (IpProtocol) protocol, 0, remote_addr, env );
	}

	/// <summary>
	/// A contained match gives Open, an overlap gives Restricted, otherwise Closed. For Any, Open
	/// needs both families contained, while an overlap in either family gives Restricted.
	/// </summary>
	private static PortStatus TranslateStatus( MatchStatus v4, MatchStatus v6, IpVersion version ) {
		switch( version ) {
			case IpVersion.IPv4:
				return ( v4.contained == true ) ? PortStatus.Open : ( ( v4.overlapped == true ) ? PortStatus.Restricted : PortStatus.Closed );

			case IpVersion.IPv6:
				return ( v6.contained == true ) ? PortStatus.Open : ( ( v6.overlapped == true ) ? PortStatus.Restricted : PortStatus.Closed );

			default:
				if( v4.contained == true && v6.contained == true )
					return PortStatus.Open;
				else if( v4.overlapped == true || v6.overlapped == true )
					return PortStatus.Restricted;
				else
					return PortStatus.Closed;
		}
	}

	/// <summary>
	/// A disabled firewall answers Open and a profile with exceptions disallowed answers Closed,
	/// before any address is examined. Each family is then checked with the version masked to that
	/// family, so a family not asked for gets version None and reports no match.
	/// </summary>
	private PortStatus QueryPortStatus( IpVersion version, IpProtocol protocol, int port, string remote_addr, NetworkEnvironment env ) {
		String debugString = "Fw1Profile.QueryPortStatus(" + version + ", " + protocol + ", " + port + ", \"" + remote_addr + "\", " + ( env == null ? "null" : env.ToString() ) + ")\n";

		if( FirewallEnabled == false ) {
			DebugBox( debugString + "   Firewall is not enabled." );
			return PortStatus.Open;
		}

		if( ExceptionsNotAllowed == true ) {
			DebugBox( debugString + "   Exceptions are not allowed." );
			return PortStatus.Closed;
		}

		List<IpAddressRange> match4, match6;
		BuildResolvedAddressLists( remote_addr, env, out match4, out match6 );

		debugString += "match4 = " + ListToString( match4 ) + "\nmatch6 = " + ListToString( match6 ) + "\n";

		MatchStatus status4, status6;

		status4 = QueryPortStatus( version & IpVersion.IPv4, protocol, port, match4, env );
		status6 = QueryPortStatus( version & IpVersion.IPv6, protocol, port, match6, env );

		debugString += "status4 = " + status4.ToString() + "\nstatus6 = " + status6.ToString();

		DebugBox( debugString );

		// A remote address of only one family is judged on that family alone.
		if( version == IpVersion.Any && match6 == null && match4 != null )
			return TranslateStatus( status4, status6, IpVersion.IPv4 );
		if( version == IpVersion.Any && match4 == null && match6 != null )
			return TranslateStatus( status4, status6, IpVersion.IPv6 );

		// With Any and both lists present, or both null for an invalid address, both families must
		// be open; an invalid address therefore ends Closed.
		return TranslateStatus( status4, status6, version );
	}

	/// <summary>
	/// Formats a range list as "{ a, b }", or "null", for the debug text.
	/// </summary>
	private String ListToString( List<IpAddressRange> addresses ) {
		if( addresses == null )
			return "null";

		Boolean first = true;
		String final = "{ ";

		foreach( IpAddressRange addr in addresses ) {
			if( first == false )
				final += ", ";
			first = false;

			final += addr;
		}

		final += " }";

		return final;
	}

	/// <summary>
	/// A single-family token puts its whole resolved list in that family and null in the other; an
	/// invalid token gives null for both. Any other kind is resolved and sorted range by range, and
	/// a range whose version has both family bits goes into both lists.
	/// </summary>
	private void BuildResolvedAddressLists( string token, NetworkEnvironment env, out List<IpAddressRange> ipv4, out List<IpAddressRange> ipv6 ) {
		IpAddressRange ipRange = new IpAddressRange( token );
		List<IpAddressRange> list = ipRange.Resolve( env );

		switch( ipRange.Type ) {
			case IpAddressRange.RangeType.IPv4:
				ipv4 = list;
				ipv6 = null;
				break;
			case IpAddressRange.RangeType.IPv6:
				ipv4 = null;
				ipv6 = list;
				break;
			case IpAddressRange.RangeType.Invalid:
				ipv6 = ipv4 = null;
				break;
			default: {
				ipv4 = new List<IpAddressRange>();
				ipv6 = new List<IpAddressRange>();

				foreach( IpAddressRange addr in list ) {
					IpVersion version = addr.GetIpVersion();

					if( ( version & IpVersion.IPv4 ) == IpVersion.IPv4 )
						ipv4.Add( addr );
					if( ( version & IpVersion.IPv6 ) == IpVersion.IPv6 )
						ipv6.Add( addr );
				}
				break;
			}
		}
	}

	/// <summary>
	/// Works on match_addresses in place: each address is compared with the resolved addresses of
	/// every enabled rule with the same protocol, port and compatible IP version. A contained
	/// address is removed; an overlapped one is replaced by what remains after subtracting the rule
	/// range. Removing match1 shifts the next element into index i, so the i-- before breaking out
	/// makes the for loop look at index i again instead of skipping it.
	/// </summary>
	private MatchStatus QueryPortStatus( IpVersion version, IpProtocol protocol, int port, List<IpAddressRange> match_addresses, NetworkEnvironment env ) {
		String debugString = "Fw1Profile.QueryPortStatus(" + version + ", " + protocol + ", " + port + ", " + ListToString( match_addresses ) + ", " + ( env == null ? "null" : env.ToString() ) + ")\n";

		if( match_addresses == null ) {
			DebugBox( debugString + "   All match addresses are invalid." );
			return new MatchStatus( false );
		}

		if( version == IpVersion.None ) {
			DebugBox( debugString + "   IP version is none." );
			return new MatchStatus( false );
		}

		bool atLeastOneOverlap = false;

		// Try to figure out if this address is fully contained in a rule.
		for( int i=0; i<match_addresses.Count; i++ ) {
			IpAddressRange match1 = match_addresses[i];
			bool foundMatch = false;

			debugString += "Testing address " + match1 + "\n";

			// The rules come from GetOpenPorts, so the first query may load them from the live
			// profile or the database.
			foreach( Fw1OpenPort openport in GetOpenPorts() ) {
				debugString += " Testing against rule:\n" + openport.ToString() + "\n";

				// Make sure the protocol matches.
				if( openport.Enabled == true && openport.Protocol == (NetFwIpProtocol)protocol && openport.Port == port ) {
					// Make sure the IP Version matches.
			  		if( IpVersionsMatch( version, openport.IpVersion ) == true ) {
			  			// Build a list of the resolved addresses from the open port entry.
						List<IpAddressRange> match2s = BuildResolvedAddressList( version, openport.Scope, openport.RemoteAddresses, env );
						debugString += "  Resolved rule addresses = " + ListToString( match2s ) + "\n";

						bool restart = false;

						// Compare match1 against each address from the open port entry.
						foreach( IpAddressRange match2 in match2s ) {
							debugString += "  Testing against rule address " + match2 + "\n";

							// Checks whether the rule range covers this address fully or only in
							// part.
							MatchStatus status = match2.Contains( match1 );

							if( status.contained == true ) {
								// Fully contained in an allow rule, so it no longer needs to be matched.
								foundMatch = true;
								match_addresses.Remove( match1 );

								debugString += "   Fully contained - removing address from list.\nNew match_addresses = " + ListToString( match_addresses ) + "\n";

								restart = true;
								i--;
								break;
							}
							else if( status.overlapped == true ) {
								foundMatch = true;
								debugString += "   Overlapped - subtracting " + match2 + " from " + match1 + "\n";

								atLeastOneOverlap = true;

								// If Subtract gives no pieces, the address stays in the list and
								// the next rule address is tried.
								List<IpAddressRange> split = match1.Subtract( match2 );
								if( split != null ) {
									// Remove the split credentials.
									foreach( IpAddressRange sp in split ) {
										match_addresses.Add( sp );
									}
									match_addresses.Remove( match1 );

									debugString += "   Fw1Profile.QueryPortStatus: Split succeeded.\nNew match_addresses = " + ListToString( match_addresses ) + "\n";

									// Start all over with the new list.
									restart = true;
									i--;
									break;
								}
								else {
									debugString += "   No change.\n";
								}
							}
						}

						// Restart the whole outter loop, since match_addresses was just changed.
						if( restart == true )
							break;

						// Moves to the next rule without logging "No match".
						continue;
					}
				}

				debugString += "  No match.\n";
			}

			// Stop searching, it just can't be done.
			if( atLeastOneOverlap == true && foundMatch == false ) {
				DebugBox( debugString + " Cutting search short - overlapped, but " + match1 + " is not fully contained by any rule.\n" );
				return new MatchStatus( false, true );
			}
		}

		DebugBox( debugString + "Fw1Profile.QueryPortStatus: final match_addresses = " + ListToString( match_addresses ) );

		// An empty list means every address was covered, so Open; leftovers after any overlap give
		// Restricted, otherwise no match.
		if( match_addresses.Count == 0 )
			return new MatchStatus( true );
		else if( atLeastOneOverlap == true )
			return new MatchStatus( false, true );
		else
			return new MatchStatus( false );
	}

	/// <summary>
	/// A rule for Any suits every mask; an IPv4 or IPv6 rule needs that bit in the mask, so mask
	/// IPv4 against an IPv6 rule gives false. Unknown rule versions never match.
	/// </summary>
	private Boolean IpVersionsMatch( IpVersion mask, NetFwIpVersion rule_version ) {
		switch( rule_version ) {
			case NetFwIpVersion.Any:                                     // Covers all protocols
				return true;
			case NetFwIpVersion.IPv4:                                    // IPv4 protocol only
				return ( mask & IpVersion.IPv4 ) == IpVersion.IPv4;
			case NetFwIpVersion.IPv6:                                    // IPv6 protocol only
				return ( mask & IpVersion.IPv6 ) == IpVersion.IPv6;
			default:
				return false;
		}
	}

	/// <summary>
	/// Scope All returns the single "*" range at once, without resolving or filtering it.
	/// LocalSubnet and explicit addresses are resolved through env and kept only when their version
	/// includes every bit of desired_version.
	/// </summary>
	private List<IpAddressRange> BuildResolvedAddressList( IpVersion desired_version, NetFwScope scope, String[] tokens, NetworkEnvironment env ) {
		List<IpAddressRange> rule_list = new List<IpAddressRange>();

		switch( scope ) {
			case NetFwScope.All:										// Any computer can connect.
				rule_list.Add( new IpAddressRange( "*" ) );
				return rule_list;
			case NetFwScope.LocalSubnet:								// Scope is limited to the local subnet.
				rule_list.Add( new IpAddressRange( "LocalSubnet" ) );
				break;
			default:													// Multiple values may be stored.
				foreach( String str in tokens )
					rule_list.Add( new IpAddressRange( str ) );
				break;
		}

		List<IpAddressRange> final_list = new List<IpAddressRange>();

		foreach( IpAddressRange rule in rule_list ) {
			List<IpAddressRange> resolved = rule.Resolve( env );

			foreach( IpAddressRange rule2 in resolved ) {
				var version = rule2.GetIpVersion();
				if( ( version & desired_version ) == desired_version )
					final_list.Add( rule2 );
			}
		}

		return final_list;
	}

	#endregion

	#region Db

	/// <summary>
	/// Inserts this profile's row, throwing on a database error, then stores apps, services and
	/// open ports, loading any list not yet loaded.
	/// </summary>
	internal void Store( Db db ) {
		Sql<WinFw1Profiles> sql_profile = new Sql<WinFw1Profiles>( db );
		sql_profile.AddField( WinFw1Profiles.Type_LTHD, (int) Type );
		sql_profile.AddField( WinFw1Profiles.Flags_LTH, (int) m_flags );
		sql_profile.AddField( WinFw1Profiles.RAdminIpVersion_LTHD, (int) RemoteAdminIpVersion );
		sql_profile.AddField( WinFw1Profiles.RAdminScope_LTHD, (int) RemoteAdminScope );
		sql_profile.AddField( WinFw1Profiles.RAdminRemoteAddresses_LTH, Utilities.BuildString( RemoteAdminAddresses, ';' ) );
		sql_profile.Insert( DbException.Throw.Yes );

		List<Fw1AuthorizedApp> apps = GetAuthorizedApplications();
		foreach( Fw1AuthorizedApp app in apps ) {
			app.Store( db );
		}

		List<Fw1Service> services = GetServices();
		foreach( Fw1Service service in services ) {
			service.Store( db );
		}

		List<Fw1OpenPort> ports = GetOpenPorts();
		foreach( Fw1OpenPort port in ports ) {
			port.Store( db );
		}
	}

	/// <summary>
	/// Every row gets the same Db, so the profiles' child lists are later read through it while it
	/// is still open.
	/// </summary>
	internal static List<Fw1Profile> LookupAll( Db db ) {
		List<Fw1Profile> ret_val = new List<Fw1Profile>();

		Sql<WinFw1Profiles> sql = new Sql<WinFw1Profiles>( db );
		sql.AddFields( columns );
		System.Data.DataTable dt = sql.ExecuteRows( 0 );

		foreach( System.Data.DataRow row in dt.Rows ) {
			ret_val.Add( new Fw1Profile( db, row ) );
		}

		return ret_val;
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// With m_flags 0x1, setting RemoteAdminEnabled (0x10) gives 0x11, and clearing it again gives
	/// 0x1; other bits are untouched.
	/// </summary>
	private void SetFlag( Flags which_flags, Boolean new_value ) {
		if( new_value == true )
			m_flags |= which_flags;
		else
			m_flags &= ~which_flags;
	}

	private static void DebugBox( String s ) {
	}

	#endregion

	#region Instance Variables

	private List<Fw1AuthorizedApp> m_apps;
	private List<Fw1OpenPort> m_ports;
	private List<Fw1Service> m_services;
	private Flags m_flags;
	/// <summary>
	/// Null means this profile was loaded from the database, so child lists are read there.
	/// </summary>
	private NFW::INetFwProfile m_profile;
	private Db m_db;
	
	/// <summary>
	/// Column order must match the row indices read in the database constructor.
	/// </summary>
	private static Field[] columns = new Field[] {
		WinFw1Profiles.Type_LTHD,
		WinFw1Profiles.Flags_LTH,
		WinFw1Profiles.RAdminIpVersion_LTHD,
		WinFw1Profiles.RAdminScope_LTHD,
		WinFw1Profiles.RAdminRemoteAddresses_LTH
	};

	#endregion
}

}
