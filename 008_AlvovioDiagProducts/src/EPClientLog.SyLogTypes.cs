/*
 * Decodes the five record layouts of the tab-separated hex log, one SyLog subclass per header type
 * code. Each GetNextLogEntry reads a hex length at the record start, sets limit_pos to that start
 * plus the length, reads its fields in a fixed order with the base class helpers, and then moves
 * position to limit_pos, so bytes left unread in the record are skipped. After the time and log
 * name, the strings passed to LogEntry follow the order of ColumnsList. A read failure marks the
 * log invalid and is rethrown as FormatException, and every later call throws
 * InvalidOperationException.
 */
using System;

using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
	static partial class EPClientLog
	{
		/// <summary>
		/// Record layout: length, time stamp, event id, category, severity, binary size,
		/// description, source, then the binary data.
		/// </summary>
		public class SystemLog : SyLog
		{
			public SystemLog( byte[] data )
				: base( data )
			{
			}

			public override string ColumnsList
			{
				get { return "SyLog_Event_LTHD,SyLog_Category_LTH,SyLog_Severity_LTHD,SyLog_Description_LTH,SyLog_Source_LTH,SyLog_Data_LTH"; }
			}

			public override string LogName
			{
				get { return "EPClient_SystemLog_LT"; }
			}

			protected override LogType ExpectedLogType
			{
				get { return EPClientLog.SyLog.LogType.System; }
			}

			/// <summary>
			/// A position of 0 means the first record at byte 72. The length field is bounded to
			/// position + 9, room for eight digits and a tab; e.g. a record at 72 with length 0x50
			/// ends at 152, where the next record begins.
			/// </summary>
			protected override LogEntry GetNextLogEntry( ref long position )
			{
				if( !this.IsValid )
				{
					throw new InvalidOperationException( "Attempt to read invalid log" );
				}

				if( position == 0 )
				{
					position = this.GetFirstLogEntryPosition();
				}

				try
				{
					long next_pos = position;
					uint length = this.ReadHexUint( ref position, position + 9 );
					long limit_pos = next_pos + length;

					ulong event_time = this.ReadHexUlong( ref position, limit_pos );
					uint event_id = this.ReadHexUint( ref position, limit_pos );
					uint event_category = this.ReadHexUint( ref position, limit_pos );
					uint severity = this.ReadHexUint( ref position, limit_pos );
					// The binary length is capped at 65536 bytes before ReadBinaryData uses it.
					uint binary_size = Math.Min( this.ReadHexUint( ref position, limit_pos ), 65536u );
					string description = this.ReadString( ref position, limit_pos );
					string source = this.ReadString( ref position, limit_pos );
					string binary_data = this.ReadBinaryData( ref position, limit_pos, binary_size );

					LogEntry log = new LogEntry(
						this.ToDateTime( event_time ),
						this.LogName,
						this.ToEnumValue( event_id, typeof( SyLog.EventID ), "SyLog_Event_" ),
						event_category.ToString(),
						this.ToEnumValue( severity, typeof( SyLog.SystemSeverity ), "SyLog_System_" ),
						description,
						source,
						binary_data
					);

					// Jumping to limit_pos rather than keeping the read position keeps the next
					// record aligned even when fields were shorter than the record or were left
					// unread.
					position = limit_pos;

					return log;
				}
				catch( Exception ex )
				{
					// Marks the whole log invalid, so any further GetNextLogEntry call throws at
					// once and a new enumeration yields nothing.
					this.IsValid = false;
					throw new FormatException( "Error reading logfile: " + ex.Message, ex );
				}
			}
		}

		/// <summary>
		/// Security records add addresses, protocol, direction, attack timing and an optional block
		/// of MAC and user data after the binary data.
		/// </summary>
		public class SecurityLog : SyLog
		{
			public SecurityLog( byte[] data )
				: base( data )
			{
			}

			public override string ColumnsList
			{
				get { return "SyLog_Event_LTHD,SyLog_Severity_LTHD,SyLog_RemoteIP_LTH,SyLog_RemoteHostname_LTH,SyLog_LocalIP_LTH,SyLog_Protocol_LTHD,SyLog_Direction_LTHD,SyLog_Description_LTH,SyLog_HackType_LTH,SyLog_BeginTime_LTH,SyLog_EndTime_LTH,SyLog_Count_LTH,SyLog_AppName_LTH,SyLog_Location_LTH,SyLog_UserName_LTH,SyLog_DomainName_LTH,SyLog_RemoteMac_LTH,SyLog_LocalMac_LTH,SyLog_Data_LTH"; }
			}

			public override string LogName
			{
				get { return "EPClient_SecurityLog_LT"; }
			}

			protected override LogType ExpectedLogType
			{
				get { return EPClientLog.SyLog.LogType.Security; }
			}

			protected override LogEntry GetNextLogEntry( ref long position )
			{
				if( !this.IsValid )
				{
					throw new InvalidOperationException( "Attempt to read invalid log" );
				}

				if( position == 0 )
				{
					position = this.GetFirstLogEntryPosition();
				}

				try
				{
					long next_pos = position;
					// Same framing as SystemLog: the record length counts from the record's first
					// byte.
					uint length = this.ReadHexUint( ref position, position + 9 );
					long limit_pos = next_pos + length;

					ulong signet_time = this.ReadHexUlong( ref position, limit_pos );
					uint event_type = this.ReadHexUint( ref position, limit_pos );
					uint severity = this.ReadHexUint( ref position, limit_pos );
					uint local_ip_int = this.ReadHexUint( ref position, limit_pos );
					uint remote_ip_int = this.ReadHexUint( ref position, limit_pos );
					uint protocol = this.ReadHexUint( ref position, limit_pos );
					uint hack_type = this.ReadHexUint( ref position, limit_pos );
					uint direction = this.ReadHexUint( ref position, limit_pos );
					ulong begin_timestamp = this.ReadHexUlong( ref position, limit_pos );
					ulong end_timestamp = this.ReadHexUlong( ref position, limit_pos );
					uint count = this.ReadHexUint( ref position, limit_pos );
					// Capped at 65536 bytes, as in SystemLog.
					uint binary_size = Math.Min( this.ReadHexUint( ref position, limit_pos ), 65536u );
					string description = this.ReadString( ref position, limit_pos );
					string remote_hostname = this.ReadString( ref position, limit_pos );
					string app_name = this.ReadString( ref position, limit_pos );
					string binary_data = this.ReadBinaryData( ref position, limit_pos, binary_size );
					string remote_mac_addr = "", local_mac_addr = "", location = "", user_name = "", domain_name = "";

					// The optional block is present only when a tab follows the binary data. It
					// holds two MAC fields spaced 17 bytes apart, then location, user and domain,
					// and the domain ends at a line end instead of a tab.
					if( this.TrySkipTab( ref position, limit_pos ) )
					{
						local_mac_addr = this.ToMacAddress( position, limit_pos );
						remote_mac_addr = this.ToMacAddress( position + 17 /* 6 bytes: 12 chars hex + 5 separators */, limit_pos );
						position += 34; // 2 x 17 including trailing '\t' for both macs
						location = this.ReadString( ref position, limit_pos );
						user_name = this.ReadString( ref position, limit_pos );
						domain_name = this.ReadString( ref position, limit_pos, true /* string terminated by EOL */ );
					}

					// Arguments follow ColumnsList: remote IP comes before local IP, and the MACs
					// go in remote, local order although local was read first. Severity is masked
					// with 0xFFFFFFFC, so raw 0x0E gives 0x0C and the key
					// "SyLog_Security_Info_LT"; begin and end times use DateTime.ToString with the
					// current culture.
					LogEntry log = new LogEntry(
						this.ToDateTime( signet_time ),
						this.LogName,
						this.ToEnumValue( event_type, typeof( SyLog.EventID ), "SyLog_Event_" ),
						this.ToEnumValue( severity & 0xFFFFFFFCu, typeof( SyLog.SecuritySeverity ), "SyLog_Security_" ),
						this.ToIPAddress( remote_ip_int ),
						remote_hostname,
						this.ToIPAddress( local_ip_int ),
						this.ToEnumValue( protocol, typeof( SyLog.Protocol ), "SyLog_Protocol_" ),
						this.ToEnumValue( direction, typeof( SyLog.Direction ), "SyLog_Direction_" ),
						description,
						hack_type.ToString(),
						this.ToDateTime( begin_timestamp ).ToString(),
						this.ToDateTime( end_timestamp ).ToString(),
						count.ToString(),
						app_name,
						location,
						user_name,
						domain_name,
						remote_mac_addr,
						local_mac_addr,
						binary_data
					);

					position = limit_pos;

					return log;
				}
				catch( Exception ex )
				{
					this.IsValid = false;
					throw new FormatException( "Error reading logfile: " + ex.Message, ex );
				}
			}
		}

		/// <summary>
		/// Traffic records carry IPv4 and optionally IPv6 endpoints, ports, rule data and two
		/// optional trailing blocks signalled by tabs.
		/// </summary>
		public class TrafficLog : SyLog
		{
			public TrafficLog( byte[] data )
				: base( data )
			{
			}

			public override string ColumnsList
			{
				get { return "SyLog_Severity_LTHD,SyLog_Action_LTHD,SyLog_Protocol_LTHD,SyLog_RemoteHostname_LTH,SyLog_RemoteIP_LTH,SyLog_RemotePort_LTH,SyLog_LocalIP_LTH,SyLog_LocalPort_LTH,SyLog_AppName_LTH,SyLog_Direction_LTHD,SyLog_BeginTime_LTH,SyLog_EndTime_LTH,SyLog_Count_LTH,SyLog_Alert_LTHD,SyLog_RuleName_LTH,SyLog_RemoteMac_LTH,SyLog_LocalMac_LTH,SyLog_Location_LTH,SyLog_UserName_LTH,SyLog_DomainName_LTH"; }
			}

			public override string LogName
			{
				get { return "EPClient_TrafficLog_LT"; }
			}

			protected override LogType ExpectedLogType
			{
				get { return EPClientLog.SyLog.LogType.Traffic; }
			}

			protected override LogEntry GetNextLogEntry( ref long position )
			{
				if( !this.IsValid )
				{
					throw new InvalidOperationException( "Attempt to read invalid log" );
				}

				if( position == 0 )
				{
					position = this.GetFirstLogEntryPosition();
				}

				try
				{
					// Client 52 seems to return \r\n even after header is read.
					// Make sure we're not shifted: remove whitespace and restart parsing from first
					// non-ws character.

					long next_pos = position;
					// next_pos is moved past the CR/LF skip, so the entry length counts from the
					// first non-ws byte of the entry.
					while( this.Peek( position ) == '\r' || this.Peek( position ) == '\n' )
						++position;
					next_pos = position;

					uint length = this.ReadHexUint( ref position, position + 9 );
					long limit_pos = next_pos + length;

					// Fields are read in fixed order; the time stamps are 16-digit values and the
					// rest up to 8 digits, each followed by one tab.
					ulong event_time = this.ReadHexUlong( ref position, limit_pos );
					uint event_id = this.ReadHexUint( ref position, limit_pos );
					uint local_ip_int = this.ReadHexUint( ref position, limit_pos );
					uint remote_ip_int = this.ReadHexUint( ref position, limit_pos );
					uint local_port = this.ReadHexUint( ref position, limit_pos );
					uint remote_port = this.ReadHexUint( ref position, limit_pos );
					uint direction = this.ReadHexUint( ref position, limit_pos );
					ulong begin_timestamp = this.ReadHexUlong( ref position, limit_pos );
					ulong end_timestamp = this.ReadHexUlong( ref position, limit_pos );
					uint count = this.ReadHexUint( ref position, limit_pos );
					uint action = this.ReadHexUint( ref position, limit_pos );
					uint alert = this.ReadHexUint( ref position, limit_pos );
					uint severity = this.ReadHexUint( ref position, limit_pos );
					string rule_guid = this.ReadHexGuid( ref position, limit_pos );
					string remote_hostname = this.ReadString( ref position, limit_pos );
					string rule_name = this.ReadString( ref position, limit_pos );
					// App name is read with crlf_delimited set: a tab after it, detected by
					// WasTab, means the extended block follows, while a CR or LF means it does
					// not.
					string app_name = this.ReadString( ref position, limit_pos, true );
					string remote_mac_addr = "", local_mac_addr = "", location = "", user_name = "", domain_name = "";
					string remote_ip = "", local_ip = "";

					// The extended block holds the MACs, location, user and domain; a further tab
					// after the domain means one more block with two hex scope values and two IPv6
					// addresses.
					if( this.WasTab( position ) )
					{
						local_mac_addr = this.ToMacAddress( position, limit_pos );
						remote_mac_addr = this.ToMacAddress( position + 17 /* 6 bytes: 12 chars hex + 5 separators */, limit_pos );
						position += 34; // 2 x 17 including trailing '\t' for both macs
						location = this.ReadString( ref position, limit_pos );
						user_name = this.ReadString( ref position, limit_pos );
						domain_name = this.ReadString( ref position, limit_pos, true );
						if( this.WasTab( position ) )
						{
							uint remote_scope = this.ReadHexUint( ref position, limit_pos );
							uint local_scope = this.ReadHexUint( ref position, limit_pos );
							remote_ip = this.ReadHexIPv6Addr( ref position, limit_pos );
							local_ip = this.ReadHexIPv6Addr( ref position, limit_pos );
						}
					}

					string use_remote_ip = remote_ip;
					string use_local_ip = local_ip;
					if( (remote_ip_int != 0 || local_ip_int != 0) ||
						(string.IsNullOrEmpty( use_local_ip ) || use_local_ip == "::") &&
						(string.IsNullOrEmpty( use_remote_ip ) || use_remote_ip == "::") )
					{
						use_remote_ip = ToIPAddress( remote_ip_int );
						use_local_ip = ToIPAddress( local_ip_int );
					}

					// Order follows ColumnsList: the event id, mapped through EventID, fills the
					// third (Protocol) column, severity is the raw decimal number, a non-zero
					// action means blocked, and a non-zero alert means yes.
					LogEntry log = new LogEntry(
						this.ToDateTime( event_time ),
						this.LogName,
						severity.ToString(),
						this.ToBoolean( action, "SyLog_Traffic_Blocked_LT", "SyLog_Traffic_Allowed_LT" ),
						this.ToEnumValue( event_id, typeof( SyLog.EventID ), "SyLog_Event_" ),
						remote_hostname,
						use_remote_ip,
						remote_port.ToString(),
						use_local_ip,
						local_port.ToString(),
						app_name,
						this.ToEnumValue( direction, typeof( SyLog.Direction ), "SyLog_Direction_" ),
						this.ToDateTime( begin_timestamp ).ToString(),
						this.ToDateTime( end_timestamp ).ToString(),
						count.ToString(),
						this.ToYesNo( alert ),
						rule_name,
						remote_mac_addr,
						local_mac_addr,
						location,
						user_name,
						domain_name
					);

					position = limit_pos;

					return log;
				}
				catch( Exception ex )
				{
					this.IsValid = false;
					throw new FormatException( "Error reading logfile: " + ex.Message, ex );
				}
			}
		}

		/// <summary>
		/// Raw records hold one packet's endpoints, ports, direction and action, followed by its
		/// bytes.
		/// </summary>
		public class RawLog : SyLog
		{
			public RawLog( byte[] data )
				: base( data )
			{
			}

			public override string ColumnsList
			{
				get { return "SyLog_Action_LTHD,SyLog_Direction_LTHD,SyLog_RemoteHostname_LTH,SyLog_RemoteIP_LTH,SyLog_RemotePort_LTH,SyLog_LocalIP_LTH,SyLog_LocalPort_LTH,SyLog_Alert_LTHD,SyLog_Data_LTH"; }
			}

			public override string LogName
			{
				get { return "EPClient_RawLog_LT"; }
			}

			protected override LogType ExpectedLogType
			{
				get { return EPClientLog.SyLog.LogType.Raw; }
			}

			protected override LogEntry GetNextLogEntry( ref long position )
			{
				if( !this.IsValid )
				{
					throw new InvalidOperationException( "Attempt to read invalid log" );
				}

				if( position == 0 )
				{
					position = this.GetFirstLogEntryPosition();
				}

				try
				{
					long next_pos = position;
					// Same framing as SystemLog: length first, limit measured from the record
					// start.
					uint length = this.ReadHexUint( ref position, position + 9 );
					long limit_pos = next_pos + length;

					ulong event_time = this.ReadHexUlong( ref position, limit_pos );
					uint event_id = this.ReadHexUint( ref position, limit_pos );
					uint local_ip_int = this.ReadHexUint( ref position, limit_pos );
					uint remote_ip_int = this.ReadHexUint( ref position, limit_pos );
					uint local_port = this.ReadHexUint( ref position, limit_pos );
					uint remote_port = this.ReadHexUint( ref position, limit_pos );
					uint binary_size = this.ReadHexUint( ref position, limit_pos );
					uint direction = this.ReadHexUint( ref position, limit_pos );
					uint action = this.ReadHexUint( ref position, limit_pos );
					uint alert = this.ReadHexUint( ref position, limit_pos );
					string remote_hostname = this.ReadString( ref position, limit_pos );
					string process_name = this.ReadString( ref position, limit_pos );
					// The packet bytes end the record, so only binary_size and the record limit
					// bound this read.
					string binary_data = this.ReadBinaryData( ref position, limit_pos, binary_size );

					// Order follows ColumnsList; action and alert become keys through ToBoolean
					// and ToYesNo, and the IPv4 numbers are rendered lowest byte first.
					LogEntry log = new LogEntry(
						this.ToDateTime( event_time ),
						this.LogName,
						this.ToBoolean( action, "SyLog_Traffic_Blocked_LT", "SyLog_Traffic_Allowed_LT" ),
						this.ToEnumValue( direction, typeof( SyLog.Direction ), "SyLog_Direction_" ),
						remote_hostname,
						this.ToIPAddress( remote_ip_int ),
						remote_port.ToString(),
						this.ToIPAddress( local_ip_int ),
						local_port.ToString(),
						this.ToYesNo( alert ),
						binary_data
					);

					position = limit_pos;

					return log;
				}
				catch( Exception ex )
				{
					this.IsValid = false;
					throw new FormatException( "Error reading logfile: " + ex.Message, ex );
				}
			}
		}

		/// <summary>
		/// Process records describe an intercepted API call: the rule, the caller process and its
		/// return address, and user context.
		/// </summary>
		public class ProcessLog : SyLog
		{
			public ProcessLog( byte[] data )
				: base( data )
			{
			}

			public override string ColumnsList
			{
				get { return "SyLog_Event_LTHD,SyLog_Severity_LTHD,SyLog_Action_LTHD,SyLog_Description_LTH,SyLog_VapiName_LTH,SyLog_EncodedApiName_LTH,SyLog_BeginTime_LTH,SyLog_EndTime_LTH,SyLog_RuleName_LTH,SyLog_CallerProcessID_LTH,SyLog_CallerProcessName_LTH,SyLog_CallerReturnAddress_LTH,SyLog_CallerReturnModuleName_LTH,SyLog_Parameter_LTH,SyLog_Location_LTH,SyLog_UserName_LTH,SyLog_DomainName_LTH,SyLog_Alert_LTHD"; }
			}

			public override string LogName
			{
				get { return "EPClient_ProcessLog_LT"; }
			}

			protected override LogType ExpectedLogType
			{
				get { return EPClientLog.SyLog.LogType.Process; }
			}

			protected override LogEntry GetNextLogEntry( ref long position )
			{
				if( !this.IsValid )
				{
					throw new InvalidOperationException( "Attempt to read invalid log" );
				}

				if( position == 0 )
				{
					position = this.GetFirstLogEntryPosition();
				}

				try
				{
					long next_pos = position;
					// Same framing as SystemLog: length first, limit measured from the record
					// start.
					uint length = this.ReadHexUint( ref position, position + 9 );
					long limit_pos = next_pos + length;

					// Text and hex fields interleave in fixed order; every read consumes its
					// trailing tab, so an empty text field still keeps later fields aligned.
					ulong signet_time = this.ReadHexUlong( ref position, limit_pos );
					uint event_id = this.ReadHexUint( ref position, limit_pos );
					uint severity = this.ReadHexUint( ref position, limit_pos );
					uint action = this.ReadHexUint( ref position, limit_pos );
					uint reserved = this.ReadHexUint( ref position, limit_pos );
					string description = this.ReadString( ref position, limit_pos );
					string vapi_name = this.ReadString( ref position, limit_pos );
					ulong api_params = this.ReadHexUlong( ref position, limit_pos );
					ulong begin_timestamp = this.ReadHexUlong( ref position, limit_pos );
					ulong end_timestamp = this.ReadHexUlong( ref position, limit_pos );
					string rule_name = this.ReadString( ref position, limit_pos );
					uint caller_process_id = this.ReadHexUint( ref position, limit_pos );
					string process_name = this.ReadString( ref position, limit_pos );
					ulong ret_addr = this.ReadHexUlong( ref position, limit_pos );
					string ret_module = this.ReadString( ref position, limit_pos );
					string parameter = this.ReadString( ref position, limit_pos );
					string location = this.ReadString( ref position, limit_pos );
					string user_name = this.ReadString( ref position, limit_pos );
					string domain_name = this.ReadString( ref position, limit_pos );
					uint alert = this.ReadHexUint( ref position, limit_pos );

					// Event id, severity and action are shown as plain decimal numbers. The API
					// parameter value is "0x" plus unpadded hex, and the return address is padded
					// to 8 hex digits unless it exceeds 32 bits: 0x401000 gives "0x00401000" and
					// 0x7FF612340000 gives "0x00007FF612340000".
					LogEntry log = new LogEntry(
						this.ToDateTime( signet_time ),
						this.LogName,
						event_id.ToString(),
						severity.ToString(),
						action.ToString(),
						description,
						vapi_name,
						"0x" + api_params.ToString( "X" ) ,
						this.ToDateTime( begin_timestamp ).ToString(),
						this.ToDateTime( end_timestamp ).ToString(),
						rule_name,
						caller_process_id.ToString(),
						process_name,
						"0x" + ret_addr.ToString( ret_addr > 0xFFFFffff ? "X16" : "X8" ),
						ret_module,
						parameter,
						location,
						user_name,
						domain_name,
						this.ToYesNo( alert )
					);

					position = limit_pos;

					return log;
				}
				catch( Exception ex )
				{
					this.IsValid = false;
					throw new FormatException( "Error reading logfile: " + ex.Message, ex );
				}
			}
		}
	}
}
