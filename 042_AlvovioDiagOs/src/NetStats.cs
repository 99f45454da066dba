/*
 * Declares database-storable counterparts of the System.Net.NetworkInformation statistics
 * snapshots for ICMPv4, ICMPv6, IP, IPv4 interfaces, TCP and UDP. Each class derives from
 * DbVarClass of itself, returns the same Dll value, and exposes settable properties whose names
 * and types match the library type its internal constructor accepts. That constructor passes the
 * library snapshot and the new instance to Framework.Properties. The public parameterless
 * constructor leaves every counter at its default. The V4 and V6 subclasses add no members, so one
 * property set serves both protocol versions under separate type names.
 */
using System.Net.NetworkInformation;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
	/// <summary>
	/// Counterpart of IcmpV4Statistics: every counter is a long, as in the library type, and each
	/// message kind has a Received and a Sent property.
	/// </summary>
	public class SdIcmpV4Statistics : DbVarClass<SdIcmpV4Statistics>
	{
		/// <summary>
		/// Every class in this file returns the same Dll string, and the V4 and V6 subclasses
		/// inherit it unchanged.
		/// </summary>
		protected override string Dll
		{
			get { return "Os.dll"; }
		}

		/// <summary>
		/// Names and long types mirror the properties of IcmpV4Statistics one to one.
		/// </summary>
		public long AddressMaskRepliesReceived
		{
			get;
			set;
		}
		
		public long AddressMaskRepliesSent
		{
			get;
			set;
		}
		
		public long AddressMaskRequestsReceived
		{
			get;
			set;
		}
		
		public long AddressMaskRequestsSent
		{
			get;
			set;
		}
		
		public long DestinationUnreachableMessagesReceived
		{
			get;
			set;
		}
		
		public long DestinationUnreachableMessagesSent
		{
			get;
			set;
		}
		
		public long EchoRepliesReceived
		{
			get;
			set;
		}
		
		public long EchoRepliesSent
		{
			get;
			set;
		}
		
		public long EchoRequestsReceived
		{
			get;
			set;
		}
		
		public long EchoRequestsSent
		{
			get;
			set;
		}
		
		public long ErrorsReceived
		{
			get;
			set;
		}
		
		public long ErrorsSent
		{
			get;
			set;
		}
		
		public long MessagesReceived
		{
			get;
			set;
		}
		
		public long MessagesSent
		{
			get;
			set;
		}

		public long ParameterProblemsReceived
		{
			get;
			set;
		}
		
		public long ParameterProblemsSent
		{
			get;
			set;
		}
		
		public long RedirectsReceived
		{
			get;
			set;
		}
		
		public long RedirectsSent
		{
			get;
			set;
		}
		
		public long SourceQuenchesReceived
		{
			get;
			set;
		}
		
		public long SourceQuenchesSent
		{
			get;
			set;
		}
		
		public long TimeExceededMessagesReceived
		{
			get;
			set;
		}

		public long TimeExceededMessagesSent
		{
			get;
			set;
		}

		public long TimestampRepliesReceived
		{
			get;
			set;
		}
		
		public long TimestampRepliesSent
		{
			get;
			set;
		}
		
		public long TimestampRequestsReceived
		{
			get;
			set;
		}
		
		public long TimestampRequestsSent
		{
			get;
			set;
		}
		
		/// <summary>
		/// Leaves all counters at 0. ScNetStats uses the internal constructors instead.
		/// </summary>
		public SdIcmpV4Statistics() { }

		internal SdIcmpV4Statistics(IcmpV4Statistics source)
		{
			// The Properties object is created only for the work its constructor does on source
			// and this. The reference is dropped at once.
			new Framework.Properties<IcmpV4Statistics, SdIcmpV4Statistics>(source, this);
		}
	}

	/// <summary>
	/// Counterpart of IcmpV6Statistics. Besides the shared ICMP counts it adds membership,
	/// neighbor, router and packet-too-big counters. It has no address-mask or timestamp counters.
	/// </summary>
	public class SdIcmpV6Statistics : DbVarClass<SdIcmpV6Statistics>
	{
		protected override string Dll
		{
			get { return "Os.dll"; }
		}

		public long DestinationUnreachableMessagesReceived
		{
			get;
			set;
		}
		
		public long DestinationUnreachableMessagesSent
		{
			get;
			set;
		}
		
		public long EchoRepliesReceived
		{
			get;
			set;
		}
		
		public long EchoRepliesSent
		{
			get;
			set;
		}
		
		public long EchoRequestsReceived
		{
			get;
			set;
		}

		public long EchoRequestsSent
		{
			get;
			set;
		}
		
		public long ErrorsReceived
		{
			get;
			set;
		}
		
		public long ErrorsSent
		{
			get;
			set;
		}
		
		public long MembershipQueriesReceived
		{
			get;
			set;
		}
		
		public long MembershipQueriesSent
		{
			get;
			set;
		}
		
		public long MembershipReductionsReceived
		{
			get;
			set;
		}
		
		public long MembershipReductionsSent
		{
			get;
			set;
		}
		
		public long MembershipReportsReceived
		{
			get;
			set;
		}
		
		public long MembershipReportsSent
		{
			get;
			set;
		}
		
		public long MessagesReceived
		{
			get;
			set;
		}
		
		public long MessagesSent
		{
			get;
			set;
		}
		
		public long NeighborAdvertisementsReceived
		{
			get;
			set;
		}
		
		public long NeighborAdvertisementsSent
		{
			get;
			set;
		}
		
		public long NeighborSolicitsReceived
		{
			get;
			set;
		}
		
		public long NeighborSolicitsSent
		{
			get;
			set;
		}
		
		public long PacketTooBigMessagesReceived
		{
			get;
			set;
		}
		
		public long PacketTooBigMessagesSent
		{
			get;
			set;
		}
		
		public long ParameterProblemsReceived
		{
			get;
			set;
		}
		
		public long ParameterProblemsSent
		{
			get;
			set;
		}
		
		public long RedirectsReceived
		{
			get;
			set;
		}
		
		public long RedirectsSent
		{
			get;
			set;
		}
		
		public long RouterAdvertisementsReceived
		{
			get;
			set;
		}
		
		public long RouterAdvertisementsSent
		{
			get;
			set;
		}
		
		public long RouterSolicitsReceived
		{
			get;
			set;
		}

		public long RouterSolicitsSent
		{
			get;
			set;
		}

		public long TimeExceededMessagesReceived
		{
			get;
			set;
		}
		
		public long TimeExceededMessagesSent
		{
			get;
			set;
		}
		
		public SdIcmpV6Statistics() { }
		
		internal SdIcmpV6Statistics(IcmpV6Statistics source)
		{
			new Framework.Properties<IcmpV6Statistics, SdIcmpV6Statistics>(source, this);
		}
	}
	
	/// <summary>
	/// Shared base for SdIpV4GlobalStatistics and SdIpV6GlobalStatistics. The generic argument of
	/// DbVarClass stays this base type for both.
	/// </summary>
	public class SdIpGlobalStatistics : DbVarClass<SdIpGlobalStatistics>
	{
		protected override string Dll
		{
			get { return "Os.dll"; }
		}

		/// <summary>
		/// Unlike the long packet counters, DefaultTtl and the three NumberOf counts are int and
		/// ForwardingEnabled is bool, following IPGlobalStatistics.
		/// </summary>
		public int DefaultTtl
		{
			get;
			set;
		}
		
		public bool ForwardingEnabled
		{
			get;
			set;
		}
		
		public int NumberOfInterfaces
		{
			get;
			set;
		}
		
		public int NumberOfIPAddresses
		{
			get;
			set;
		}
		
		public int NumberOfRoutes
		{
			get;
			set;
		}
		
		public long OutputPacketRequests
		{
			get;
			set;
		}
		
		public long OutputPacketRoutingDiscards
		{
			get;
			set;
		}

		public long OutputPacketsDiscarded
		{
			get;
			set;
		}
		
		public long OutputPacketsWithNoRoute
		{
			get;
			set;
		}
		
		public long PacketFragmentFailures
		{
			get;
			set;
		}
		
		public long PacketReassembliesRequired
		{
			get;
			set;
		}
		
		public long PacketReassemblyFailures
		{
			get;
			set;
		}
		
		public long PacketReassemblyTimeout
		{
			get;
			set;
		}
		
		public long PacketsFragmented
		{
			get;
			set;
		}
		
		public long PacketsReassembled
		{
			get;
			set;
		}
		
		public long ReceivedPackets
		{
			get;
			set;
		}

		public long ReceivedPacketsDelivered
		{
			get;
			set;
		}

		public long ReceivedPacketsDiscarded
		{
			get;
			set;
		}
		
		public long ReceivedPacketsForwarded
		{
			get;
			set;
		}
		
		public long ReceivedPacketsWithAddressErrors
		{
			get;
			set;
		}
		
		public long ReceivedPacketsWithHeadersErrors
		{
			get;
			set;
		}
		
		public long ReceivedPacketsWithUnknownProtocol
		{
			get;
			set;
		}
		
		public SdIpGlobalStatistics() { }

		/// <summary>
		/// Subclasses reach this constructor through base(source), so the same Framework.Properties
		/// call runs for IPv4 and IPv6 snapshots.
		/// </summary>
		internal SdIpGlobalStatistics(IPGlobalStatistics source)
		{
			new Framework.Properties<IPGlobalStatistics, SdIpGlobalStatistics>(source, this);
		}
	}

	/// <summary>
	/// Adds nothing to the base. Only the type name tells IPv4 figures apart from IPv6 ones.
	/// </summary>
	public class SdIpV4GlobalStatistics : SdIpGlobalStatistics
	{
		public SdIpV4GlobalStatistics() { }

		internal SdIpV4GlobalStatistics(IPGlobalStatistics source)
			: base(source) { }
	}

	public class SdIpV6GlobalStatistics : SdIpGlobalStatistics
	{
		public SdIpV6GlobalStatistics() { }
		
		internal SdIpV6GlobalStatistics(IPGlobalStatistics source)
			: base(source) { }
	}

	/// <summary>
	/// Counterpart of IPv4InterfaceStatistics: per-interface byte, packet and queue figures, all
	/// long.
	/// </summary>
	public class SdIPV4InterfaceStatistics : DbVarClass<SdIPV4InterfaceStatistics>
	{
		protected override string Dll
		{
			get { return "Os.dll"; }
		}

		public long BytesReceived
		{
			get;
			set;
		}
		
		public long BytesSent
		{
			get;
			set;
		}

		public long IncomingPacketsDiscarded
		{
			get;
			set;
		}

		public long IncomingPacketsWithErrors
		{
			get;
			set;
		}

		public long IncomingUnknownProtocolPackets
		{
			get;
			set;

		}
		
		public long NonUnicastPacketsReceived
		{
			get;
			set;
		}
		
		public long NonUnicastPacketsSent
		{
			get;
			set;
		}
		
		public long OutgoingPacketsDiscarded
		{
			get;
			set;
		}
		
		public long OutgoingPacketsWithErrors
		{
			get;
			set;
		}

		/// <summary>
		/// A current queue length rather than a running count, but it uses the same long type as
		/// the counters.
		/// </summary>
		public long OutputQueueLength
		{
			get;
			set;
		}

		public long UnicastPacketsReceived
		{
			get;
			set;
		}
		
		public long UnicastPacketsSent
		{
			get;
			set;
		}

		public SdIPV4InterfaceStatistics() { }

		internal SdIPV4InterfaceStatistics(IPv4InterfaceStatistics source)
		{
			new Framework.Properties<IPv4InterfaceStatistics, SdIPV4InterfaceStatistics>(source, this);
		}
	}
	
	/// <summary>
	/// Base for the TCP V4 and V6 types. CurrentConnections and MaximumConnections sit beside the
	/// cumulative counters.
	/// </summary>
	public class SdTcpStatistics : DbVarClass<SdTcpStatistics>
	{
		protected override string Dll
		{
			get { return "Os.dll"; }
		}

		public long ConnectionsAccepted
		{
			get;
			set;
		}
		
		public long ConnectionsInitiated
		{
			get;
			set;
		}
		
		public long CumulativeConnections
		{
			get;
			set;
		}
		
		public long CurrentConnections
		{
			get;
			set;
		}
		
		public long ErrorsReceived
		{
			get;
			set;
		}
		
		public long FailedConnectionAttempts
		{
			get;
			set;
		}
		
		public long MaximumConnections
		{
			get;
			set;
		}
		
		public long MaximumTransmissionTimeout
		{
			get;
			set;
		}
		
		public long MinimumTransmissionTimeout
		{
			get;
			set;
		}
		
		public long ResetConnections
		{
			get;
			set;
		}
		
		public long ResetsSent
		{
			get;
			set;
		}
		
		public long SegmentsReceived
		{
			get;
			set;
		}
		
		public long SegmentsResent
		{
			get;
			set;
		}
		
		public long SegmentsSent
		{
			get;
			set;
		}
		
		public SdTcpStatistics() { }

		internal SdTcpStatistics(TcpStatistics source)
		{
			new Framework.Properties<TcpStatistics, SdTcpStatistics>(source, this);
		}
	}
	
	/// <summary>
	/// Adds no members. ScNetStats builds it from GetTcpIPv4Statistics.
	/// </summary>
	public class SdTcpV4Statistics : SdTcpStatistics
	{
		public SdTcpV4Statistics() { }

		internal SdTcpV4Statistics(TcpStatistics source)
			: base(source) { }
	}
	
	/// <summary>
	/// Built by ScNetStats from GetTcpIPv6Statistics. Its members are identical to the V4 type's.
	/// </summary>
	public class SdTcpV6Statistics : SdTcpStatistics
	{
		public SdTcpV6Statistics() { }

		internal SdTcpV6Statistics(TcpStatistics source)
			: base(source) { }
	}

	/// <summary>
	/// UDP counterpart. UdpListeners is int while the datagram counters are long, as in
	/// UdpStatistics.
	/// </summary>
	public class SdUdpStatistics : DbVarClass<SdUdpStatistics>
	{
		protected override string Dll
		{
			get { return "Os.dll"; }
		}

		public long DatagramsReceived
		{
			get;
			set;
		}
		
		public long DatagramsSent
		{
			get;
			set;
		}
		
		public long IncomingDatagramsDiscarded
		{
			get;
			set;
		}
		
		public long IncomingDatagramsWithErrors
		{
			get;
			set;
		}
		
		public int UdpListeners
		{
			get;
			set;
		}
		
		public SdUdpStatistics() { }

		internal SdUdpStatistics(UdpStatistics source)
		{
			new Framework.Properties<UdpStatistics, SdUdpStatistics>(source, this);
		}
	}
	
	/// <summary>
	/// Built from GetUdpIPv4Statistics. Only the type name differs from the V6 variant.
	/// </summary>
	public class SdUdpV4Statistics : SdUdpStatistics
	{
		public SdUdpV4Statistics() { }

		internal SdUdpV4Statistics(UdpStatistics source)
			: base(source) { }
	}
	
	/// <summary>
	/// Built by ScNetStats from GetUdpIPv6Statistics. It shares all members with SdUdpV4Statistics.
	/// </summary>
	public class SdUdpV6Statistics : SdUdpStatistics
	{
		public SdUdpV6Statistics() { }

		internal SdUdpV6Statistics(UdpStatistics source)
			: base(source) { }
	}
}
