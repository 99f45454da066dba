/*
 * Parses a log held in a byte array, stored as tab-separated hex text, into LogEntry rows. The
 * first 72 bytes hold the header: five tab-terminated hex fields, namely type, version, empty
 * size, count and first id. ReadLogHeader reads them from the constructor and so decides IsValid.
 * OpenLog reads only the type field to pick the subclass, and that subclass then re-reads the
 * whole header. Enumeration starts at byte 72 and passes one position, by ref, to each subclass's
 * GetNextLogEntry, which reads its fields with the protected Read helpers and turns raw numbers
 * into display text or localization keys with the To helpers.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
	static partial class EPClientLog
	{
		/// <summary>
		/// Enumerable so callers can foreach over entries; GetEnumerator keeps its own position, so
		/// only IsValid and the header values below persist between passes.
		/// </summary>
		public abstract class SyLog : IEnumerable<LogEntry>
		{
			/// <summary>
			/// Numeric codes of the header's type field; OpenLog casts the parsed value to this, so
			/// System is 0 up to Process at 4.
			/// </summary>
			protected enum LogType { System, Security, Traffic, Raw, Process }

			/// <summary>
			/// Event codes looked up by ToEnumValue; a code not listed here is shown as its decimal
			/// number instead of a localization key.
			/// </summary>
			public enum EventID
			{
				SecurityEngineStarted = 101,

				InvalidTrafficByRule = 201,
				PortScanning = 202,
				DOSDetected = 203,
				TrojanDetected = 204,
				ExecFileChanged = 205,
				IntrusionDetected = 206,
				AttackerSeal = 207,
				MACSpoofing = 208,
				NoAV = 209,
				AV = 210,
				AttackerSealFinished = 211,

				ExecFileChangeDetected = 216,
				ExecFileChangeAccepted = 217,
				ExecFileChangeDenied = 218,
				AttackerSealCanceled = 219,
				ApplicationHijacking = 220,
				AVIgnored = 221,

				AVMsg = 237,
				DevManMsg = 238,
				SysGuardLog = 239,
				SysferException = 240,
				SAVEvent = 241,
				AVAttackTrafficDetected = 248,
				BrowserProtection = 249,

				InitTCP = 301,
				UDPBlocked = 302,
				Ping = 303,

				ICMP = 306,
				Ethernet = 307,
				IP = 308,

				RawEthPacket = 401,
			}

			/// <summary>
			/// Values start at 1, so a raw protocol value of 0 has no name and is shown as "0".
			/// </summary>
			public enum Protocol
			{
				Others = 1,
				TCP,
				UDP,
				ICMP
			}

			public enum Direction
			{
				Unknown,
				Inbound,
				Outbound,
				AnyDir,
				BothDir,
			}

			/// <summary>
			/// The whole log, read by every helper; positions are byte offsets into it, and reads
			/// check against both a record limit and the array length.
			/// </summary>
			private byte[] data;

			public SyLog( byte[] data )
			{
				this.data = data;
				// A header that fails to parse gives an object with IsValid false, whose
				// enumeration is empty, rather than an exception from the constructor.
				this.IsValid = this.ReadLogHeader();
			}

			/// <summary>
			/// Tells if the log is valid.
			/// </summary>
			public bool IsValid
			{
				get; protected set;
			}

			#region Private data

			private int count = 0;
			public int Count { get { return this.count; } }

			/// <summary>
			/// Both come from header fields 3 and 5; GetEnumerator adds empty_size to the position
			/// once, just before reading the entry whose index equals first_id.
			/// </summary>
			private uint empty_size;
			private uint first_id;

			#endregion

			#region pure virtuals or overridable methods

			/// <summary>
			/// The number of columns that UI should expect.
			/// Also used to control the parsing in ReadOneLine.
			/// </summary>
			public abstract string ColumnsList { get; }

			/// <summary>
			/// The special log handler needed to show the logs.
			/// </summary>
			public abstract string LogName { get; }

			/// <summary>
			/// The expected log type code.  If the type code read from
			/// the input is different than this value, the log is invalid
			/// and IsValid will be false.
			/// </summary>
			protected abstract LogType ExpectedLogType { get; }

			/// <summary>
			/// Gets the next log entry from the current position.  The
			/// position should be unchanged if there's something wrong
			/// with the data.
			/// </summary>
			/// <param name="position"></param>
			/// <returns></returns>
			protected abstract LogEntry GetNextLogEntry( ref long position );

			#endregion

			#region Reading
			/// <summary>
			/// Consumes exactly one tab if it is the next byte inside both limits; otherwise
			/// returns false without moving, so callers can test whether an optional block follows.
			/// </summary>
			protected bool TrySkipTab( ref long pos, long limit_pos )
			{
				if( pos < limit_pos && 
					pos < data.LongLength )
				{
					if( data[ pos ] == '\t' )
					{
						pos++;
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Looks back one byte. TrafficLog uses it after CR/LF-delimited string reads to tell
			/// whether a tab or a line end stopped the field.
			/// </summary>
			protected bool WasTab( long pos )
			{
				return pos > 0 && pos <= data.LongLength && data[ pos - 1 ] == '\t';
			}

			/// <summary>
			/// Maps '0'-'9', 'A'-'F' and 'a'-'f' to 0..15 by shifting lower case down by 32,
			/// letters down by 7 and then subtracting '0'; bytes below '0' wrap to large values,
			/// and any result of 16 or more is rejected with pos unmoved. Example: 'c' (99) becomes
			/// 67, then 60, then 12.
			/// </summary>
			static bool ReadHexDigit( byte[] data, ref long pos, long limit_pos, out byte digit )
			{
				if( pos < limit_pos &&
					pos < data.LongLength )
				{
					digit = data[ pos ];
					if( digit >= 'a' ) digit -= 32;
					if( digit >= 'A' ) digit -= 7;
					digit -= 48;

					if( digit < 0x10 )
					{
						++pos;
						return true;
					}
				}
				else
				{
					digit = 0;
				}

				return false;
			}

			/// <summary>
			/// Peeks at the byte at the given position in the log data. Returns
			/// zero if position is outside log data boundaries.
			/// </summary>
			/// <param name="position"></param>
			/// <returns></returns>
			protected byte Peek( long position )
			{
				if( position < 0 || position >= data.LongLength )
					return 0;
				return data[ position ];
			}

			/// <summary>
			/// Reads up to four hex digits, consumes no tab, then swaps the two bytes: text "3412"
			/// gives 0x3412, returned as 0x1234, and "12" alone gives 0x0012, returned as 0x1200.
			/// Throws FormatException when not even one digit is present.
			/// </summary>
			protected ushort ReadHexUshortLittleEndianNoDelimiter( ref long pos, long limit_pos )
			{
				ushort value = 0;
				// Small endian here
				for( int i = 0; i < 4; i++ )
				{
					byte digit = 0;
					if( !ReadHexDigit( data, ref pos, limit_pos, out digit ) )
					{
						if( i == 0 )
						{
							throw new FormatException( "Hexadecimal digit expected." );
						}

						break;
					}

					value <<= 4;
					value |= digit;
				}
				return (ushort) (((value >> 8) & 0xFF) | ((value & 0xFF) << 8));
			}

			/// <summary>
			/// Instance form used by the field readers: parses the number, then steps over one tab
			/// separator if present.
			/// </summary>
			protected uint ReadHexUint( ref long pos, long limit_pos )
			{
				uint value = ReadHexUint( data, ref pos, limit_pos );
				this.TrySkipTab( ref pos, limit_pos );
				return value;
			}

			/// <summary>
			/// Static so OpenLog can read the type before any object exists. Takes at most eight
			/// digits and stops at the first non-digit; e.g. "1A\t" yields 26 and leaves pos on the
			/// tab, and a ninth digit is left unread.
			/// </summary>
			static uint ReadHexUint( byte[] data, ref long pos, long limit_pos )
			{
				uint value = 0;
				for( int i = 0; i < 8; i++ )
				{
					byte digit = 0;
					if( !ReadHexDigit( data, ref pos, limit_pos, out digit ) )
					{
						if( i == 0 )
						{
							throw new FormatException( "Hexadecimal digit expected." );
						}

						break;
					}

					value <<= 4;
					value |= digit;
				}
				return value;
			}

			/// <summary>
			/// Same scheme with up to sixteen digits, used for the 64-bit time stamps and
			/// addresses.
			/// </summary>
			protected ulong ReadHexUlong( ref long pos, long limit_pos )
			{
				ulong value = 0;

				for( int i = 0; i < 16; i++ )
				{
					byte digit = 0;
					if( !ReadHexDigit( data, ref pos, limit_pos, out digit ) )
					{
						if( i == 0 )
						{
							throw new FormatException( "Hexadecimal digit expected." );
						}

						break;
					}

					value <<= 4;
					value |= digit;
				}
				this.TrySkipTab( ref pos, limit_pos );
				return value;
			}

			/// <summary>
			/// Needs more than 32 bytes before both limits, then copies 32 hex digits, adding '-'
			/// before digits 8, 12, 16 and 20 and wrapping the result in braces (8-4-4-4-12
			/// layout). A short field gives "", and so does a non-hex byte, in which case pos has
			/// already moved past the digits read.
			/// </summary>
			protected string ReadHexGuid( ref long pos, long limit_pos )
			{
                if( pos + 32 < limit_pos && pos + 32 < data.LongLength )
                {
                    StringBuilder bld = new StringBuilder( 50 );

                    bld.Append( '{' );
                    for( int i = 0; i < 32; i++ )
                    {
                        byte digit = 0;
                        if( !ReadHexDigit( data, ref pos, limit_pos, out digit ) )
                        {
                            this.TrySkipTab( ref pos, limit_pos );
                            return ""; // could not read full guid; cancel operation
                        }
                        else
                        {
                            switch( i )
                            {
                                case 8:
                                case 12:
                                case 16:
                                case 20:
                                    bld.Append( '-' );
                                    break;
                            }
                            bld.Append( (char) data[ pos - 1 ] );
                        }
                    }

                    bld.Append( '}' );
                    this.TrySkipTab( ref pos, limit_pos );
                    return bld.ToString();
                }
                else
                {
                    this.TrySkipTab( ref pos, limit_pos );
                    return "";
                }
			}

			/// <summary>
			/// Reads eight 4-digit byte-swapped groups with no separators, then writes compressed
			/// IPv6 text in which the longest run of zero groups becomes "::"; because of the &gt;=
			/// tests a later run wins a tie, and a single zero group is compressed too. Example:
			/// groups 2001, db8, 0, 0, 0, 0, 0, 1 give a run at 2 of length 5, so the text is
			/// "2001:db8::1"; all zeros give "::".
			/// </summary>
			protected string ReadHexIPv6Addr( ref long pos, long limit_pos )
			{
				ushort[] ipv6_act_int = new ushort[ 8 ];

				for( int i = 0; i < 8; i++ )
				{
					ipv6_act_int[ i ] = ReadHexUshortLittleEndianNoDelimiter( ref pos, limit_pos );
				}

				this.TrySkipTab( ref pos, limit_pos );

				// The start and len variables track the current run of zero groups; start_loc and
				// max keep the best run found so far.
				int longzero_start = 0;
				int longzero_start_loc = 0;
				int longzero_len = 0;
				int longzero_max = 0;
				for( int i = 0; i < 8; i++ )
				{
					if( ipv6_act_int[ i ] == 0 )
					{
						if( longzero_len == 0 )
						{
							longzero_start = i;
							longzero_len = 1;
						}
						else
						{
							longzero_len++;
						}
					}
					else
					{
						if( longzero_len >= longzero_max )
						{
							longzero_start_loc = longzero_start;
							longzero_max = longzero_len;
						}

						longzero_start = 0;
						longzero_len = 0;
					}
				}

				// A run that reaches the last group is never closed inside the loop, so it is
				// compared here.
				if( longzero_len >= longzero_max )
				{
					longzero_start_loc = longzero_start;
					longzero_max = longzero_len;
				}

				StringBuilder addr = new StringBuilder( 50 );
				for( int i = 0; i < 8; i++ )
				{
					if( i == longzero_start_loc && longzero_max > 0 )
					{
						addr.Append( ':' );

						// Skipping longzero_max groups puts i on the first group after the run; if
						// that is past index 7 the run ended the address and a second ':' closes
						// it, e.g. groups 1, 0, ..., 0 give "1::".
						i += longzero_max;
						if( i > 7 )
						{
							addr.Append( ':' );
							break;
						}
					}

					if( i > 0 )
					{
						addr.Append( ':' );
					}
					addr.Append( string.Format( "{0:x}", ipv6_act_int[ i ] ) );
				}


				return addr.ToString();
			}

			/// <summary>
			/// Takes bytes up to the next tab, the record limit or the data end, and with
			/// crlf_delimited also up to a CR or LF. The text is decoded as UTF-8 when Blob reports
			/// a UTF-8 BOM and with Encoding.Default otherwise. A terminating tab is consumed but a
			/// CR or LF stays in place, which is what WasTab relies on; an empty field returns ""
			/// and still consumes its tab.
			/// </summary>
			protected string ReadString( ref long pos, long limit_pos, bool crlf_delimited = false )
			{
				long next_pos = pos;
				while( next_pos < limit_pos && next_pos < data.LongLength && data[ next_pos ] != '\t' )
				{
					if( crlf_delimited )
					{
						if( data[ next_pos ] == 0x0D || data[ next_pos ] == 0x0A )
							break;
					}
					next_pos++;
				}

				long length = next_pos - pos;

				if( length > 0 )
				{
					Encoding encoding = Encoding.Default;

					switch( Blob.DetectEncoding( this.data, (int) pos, (int) length ) )
					{
						case Blob.EncodingType.Utf8BOM:
							encoding = System.Text.Encoding.UTF8;
							break;
						default:
							break;
					}

					string result = encoding.GetString( this.data, (int) pos, (int) length );
					pos = next_pos;
					this.TrySkipTab( ref pos, limit_pos );
					return result;
				}
				else
				{
					this.TrySkipTab( ref pos, limit_pos );
					return "";
				}
			}

			/// <summary>
			/// Runs Blob.DetectEncoding over the field: ASCII, ANSI and OEM results decode with
			/// Encoding.Default, a UTF-8 BOM decodes as UTF-8, and any other result is shown as a
			/// hex dump.
			/// </summary>
			protected string ReadBinaryData( ref long pos, long limit_pos, uint n_bytes )
			{
				switch( Blob.DetectEncoding( this.data, (int) pos, (int) n_bytes - 1 ) )
				{
					case Blob.EncodingType.Ascii:
					case Blob.EncodingType.Ansi:
					case Blob.EncodingType.Oem:
						return ReadDataString( ref pos, limit_pos, n_bytes, Encoding.Default );
					case Blob.EncodingType.Utf8BOM:
						return ReadDataString( ref pos, limit_pos, n_bytes, Encoding.UTF8 );
					default:
						break;
				}
				
				return ReadHexDump( ref pos, limit_pos, n_bytes );

			}


			/// <summary>
			/// Clamps n_bytes to what remains before the nearer of limit_pos and the data end,
			/// decodes that many bytes and advances pos by the same count; no tab is consumed.
			/// </summary>
			protected string ReadDataString( ref long pos, long limit_pos, uint n_bytes, Encoding encoding )
			{
				long len = data.LongLength - pos;
				if( limit_pos - pos < len )
				{
					// take up to limit_pos
					len = limit_pos - pos;
				}

				if( len > 0 )
				{
					if( n_bytes > (uint) len )
						n_bytes = (uint) len;
					string result = encoding.GetString( data, (int) pos, (int) n_bytes );
					pos += n_bytes;
					return result;
				}
				else
					return "";
			}

			/// <summary>
			/// Same clamping as ReadDataString; bytes 0x0A, 0x1B become "0A 1B" once BitConverter's
			/// dashes are replaced by spaces.
			/// </summary>
			protected string ReadHexDump( ref long pos, long limit_pos, uint n_bytes )
			{
				long len = data.LongLength - pos;
				if( limit_pos - pos < len )
				{
					len = limit_pos - pos;
				}

				if( len > 0 )
				{
					if( n_bytes > (uint) len )
						n_bytes = (uint) len;
					string result = BitConverter.ToString( data, (int) pos, (int) n_bytes ).Replace( '-', ' ' );
					pos += n_bytes;
					return result;
				}
				else
					return "";
			}
			#endregion

			#region Formatting

			protected DateTime ToDateTime( ulong filetime )
			{
				// The value is taken as a Windows FILETIME count of 100-nanosecond ticks;
				// DateTime.FromFileTime returns it in local time.
				return DateTime.FromFileTime( (long) filetime );
			}

			protected string ToIPAddress( uint addr )
			{
				// a.b.c.d
				return string.Format( "{0}.{1}.{2}.{3}", addr & 0xff, (addr >> 8) & 0xff, (addr >> 16) & 0xff, (addr >> 24) & 0xff );
			}

			/// <summary>
			/// Returns "" unless six bytes fit between pos and limit_pos; otherwise formats the six
			/// bytes at pos as two-digit upper-case hex joined by '-'.
			/// </summary>
			protected string ToMacAddress( long pos, long limit_pos )
			{
				if( pos < 0 || limit_pos - 6 < pos )
				{
					return "";
				}
				else
				{
					// 00-11-22-33-44-55
					return string.Format( "{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}",
						data[ pos + 0 ], data[ pos + 1 ], data[ pos + 2 ],
						data[ pos + 3 ], data[ pos + 4 ], data[ pos + 5 ] );
				}
			}

			/// <summary>
			/// Returns localization keys, not text: non-zero maps to "Yes_LT", zero to "No_LT".
			/// </summary>
			protected string ToYesNo( uint value )
			{
				return value != 0 ? "Yes_LT" : "No_LT";
			}

			protected string ToBoolean( uint value, string true_str, string false_str )
			{
				return value != 0 ? true_str : false_str;
			}

			/// <summary>
			/// Builds a key when the value names a member: 303 with EventID and prefix
			/// "SyLog_Event_" gives "SyLog_Event_Ping_LT", while an unnamed 999 is returned as
			/// "999". The value is cast to int before the lookup.
			/// </summary>
			protected string ToEnumValue( uint value, Type enum_type, string ltprefix )
			{
				return (Enum.IsDefined( enum_type, (int) value ))
					? ltprefix + Enum.GetName( enum_type, (int) value ) + "_LT"
					: value.ToString();
			}

			#endregion

			#region Data retrieval methods

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			/// <summary>
			/// Each pass starts at byte 72 with a fresh position, and nothing is yielded when
			/// IsValid is false. Example: with count 3, first_id 2 and empty_size 0x40, entries 0
			/// and 1 are read back to back and 0x40 bytes are skipped before entry 2; a first_id of
			/// 0 never triggers the skip. An exception from GetNextLogEntry ends the pass, and the
			/// subclasses set IsValid to false before throwing.
			/// </summary>
			public IEnumerator<LogEntry> GetEnumerator()
			{
				if( this.IsValid )
				{
					long pos = this.GetFirstLogEntryPosition();
					for( int i = 0; i < this.count && pos != 0xffffffff; i++ )
					{
						if( i == this.first_id && i != 0 )
						{
							pos += this.empty_size;
						}
						yield return this.GetNextLogEntry( ref pos );
					}
				}
			}

			/// <summary>
			/// Reads the log entry metadata and checks the
			/// binary format version as well.
			/// </summary>
			/// <returns>True if the data format is recognized, false otherwise.</returns>
			bool ReadLogHeader()
			{
			    try
			    {
			        long pos = 0;
			        // All five reads share the 72-byte header limit; a field with no hex digit
			        // throws FormatException, which the catch below turns into an invalid log.
			        uint type = this.ReadHexUint( ref pos, 72 );
			        uint version = this.ReadHexUint( ref pos, 72 );
			        this.empty_size = this.ReadHexUint( ref pos, 72 );
			        // The uint is cast unchecked, so a count above int.MaxValue turns negative and
			        // fails the count > 0 test.
			        this.count = (int) this.ReadHexUint( ref pos, 72 );
			        this.first_id = this.ReadHexUint( ref pos, 72 );

			        // A header with count 0 is invalid even when the type matches.
			        if( this.count > 0 && type == (int) this.ExpectedLogType )
			        {
			            this.IsValid = true;
			            return true;
			        }
			    }
			    catch
			    {
			        // Resetting count keeps Count at 0 for a header that failed to parse.
			        this.count = 0;
			        this.IsValid = false;
			    }

			    return false;
			}

			protected long GetFirstLogEntryPosition()
			{
				// The actual binary entries are after the
				// 9 headers * 8 hex chars each
				return 9 * 8;
			}
			#endregion

			/// <summary>
			/// Open the given log and immediately read the header.
			/// </summary>
			/// <param name="data">The log content.  Will not be copied internally.</param>
			/// <returns>The log object or null if there is a problem in the content format</returns>
			public static SyLog OpenLog( byte[] data )
			{
				// Only the first header field is read here, so a non-null result can still have
				// IsValid false, e.g. when the count is 0; an unknown type or a parse failure
				// returns null.
				try
				{
					long pos = 0;
					uint type = ReadHexUint( data, ref pos, 72 );
					switch( (LogType) type )
					{
						case LogType.System:
							return new SystemLog( data );
						case LogType.Security:
							return new SecurityLog( data );
						case LogType.Traffic:
							return new TrafficLog( data );
						case LogType.Raw:
							return new RawLog( data );
						case LogType.Process:
							return new ProcessLog( data );
						default:
							break;
					}
				}
				catch
				{
					// quietly ignore, move on
				}
				return null;
			}

			/// <summary>
			/// SystemLog looks the raw severity up here, so a combination such as 0x03 has no name
			/// and is shown as a number.
			/// </summary>
			public enum SystemSeverity
			{
				None = 0,
				Fatal = 0x01,
				Error = 0x02,
				Warning = 0x04,
				Info = 0x08,
			}

			/// <summary>
			/// SecurityLog masks off the low two bits before the lookup, so raw values 0x04 to 0x07
			/// all map to Major.
			/// </summary>
			public enum SecuritySeverity
			{
				Critical = 0x00,
				Major = 0x04,
				Minor = 0x08,
				Info = 0x0c,
			}
		}
	}
}
