/*
 * Turns one comma-separated line of the antivirus text log into a time stamp and a list of column
 * strings, and builds the matching column header list. ParseLine walks the Index enum one token at
 * a time: the time goes to the out parameter, and each later column adds exactly one string, empty
 * when blank, so list position n holds Index n + 1. Numeric codes become "AVLog_..._LT" keys
 * through the nested enums. The Event and Logger values read early in the line change how
 * VirusType, Virus, Action0 and EventData are shown, and the tamper-protection event gets its
 * event data expanded into a formatted message.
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
		/// Converts both enum values to Int64 and requires every bit of flag to be set, so a zero
		/// flag always matches; both sides are sign-extended alike, so the negative CompressedFile
		/// value still tests correctly.
		/// </summary>
		static bool HasFlag( Enum value, Enum flag )
		{
			long v = Convert.ToInt64( value );
			long f = Convert.ToInt64( flag );
			return (v & f) == f;
		}

		public static class AV
		{
			/// <summary>
			/// Column positions within a log line; ParseLine increments the index once per token,
			/// so declaration order must match the field order in the file, and GetColumnsList uses
			/// these names for the headers. The explicit values from 52 on equal their implicit
			/// positions.
			/// </summary>
			public enum Index
			{
				Time,           // 0
				Event,          // 1
				Category,       // 2
				Logger,         // 3
				Computer,       // 4
				User,           // 5
				Virus,          // 6
				File,           // 7
				Action1,        // 8
				Action2,        // 9
				Action0,        // 10
				VirusType,      // 11
				Flags,          // 12
				Description,    // 13
				ScanID,         // 14
				NewExt,         // 15
				GroupID,        // 16
				EventData,      // 17
				VBinID,         // 18
				VirusID,        // 19
				QuarFwdStatus,  // 20
				Access,         // 21
				SNDStatus,      // 22
				Compressed,     // 23
				Depth,          // 24
				StillInfected,  // 25
				DefInfo,        // 26
				DefSeqNumber,   // 27
				CleanInfo,      // 28
				DeleteInfo,     // 29
				BackupID,       // 30
				Parent,         // 31
				Guid,           // 32
				ClientGroup,    // 33
				Address,        // 34
				DomainName,     // 35
				NTDomain,       // 36
				MacAddr,        // 37
				Version,        // 38
				RemoteMachine,  // 39
				RemoteMachineIP,// 40
				Action1Status,  // 41
				Action2Status,  // 42
				LicenseFeatureName,     //43
				LicenseFeatureVer,      //44
				LicenseSerialNum,       //45
				LicenseFulfillmentID,   //46
				LicenseStartDT,         //47
				LicenseExpirationDT,    //48
				LicenseLifeCycle,       //49
				LicenseSeatsTotal,      //50
				LicenseSeats,           //51
				ErrCode = 52,           //52
				LicenseSeatsDelta,      //53
				Status = 54,            //54
				DomainGuid = 55,        //55
				LogSessionGuid = 56,    //56
				VBinSessionID = 57,     //57
				LoginDomain = 58,       //58
				EventData2 = 59         //59
			}

			/// <summary>
			/// Where the log entry came from
			/// </summary>
			public enum Logger
			{
				Scheduled,
				Manual,
				RealTime,
				IntegrityShield,
				Console = 6,
				VPDown,
				System,
				LoggerStartup,
				Idle,
				DefWatch,
				Licensing,
				ManualQuarantine,
				SymProtect,
				RebootProcessing,
				HPPScanning,
				SymElam,
				PowerEraser,
				EOCScan,
				/// <summary>
				/// LocalEnd is 100, so Client is 101 and Forwarded 102; ResolveLogger reads the
				/// source from the upper 16 bits for those two.
				/// </summary>
				LocalEnd = 100,
				Client,
				Forwarded,
				TransportClient = 256,
				Null = -1
			}

			/// <summary>
			/// Event flags
			/// </summary>
			[Flags]
			public enum EventFlags : int
			{
				/// <summary>
				/// ReadEnum prints the Flags column through this [Flags] enum, so a combination of
				/// known bits is shown as member names joined by commas.
				/// </summary>
				None = 0x0,
				AccessDenied = 0x00400000,
				Report = 0x00800000,
				Log = 0x01000000,
				RealClient = 0x02000000,
				ProcessKilled = 0x10000000,
				FromClient = 0x20000000,
				ExternEvent = 0x40000000,
				LogDetailsIncluded = ExternEvent,
			}

			public enum EventID
			{
				ISAlert = 1,
				ScanStop,
				ScanStart,
				PatternUpdate,
				Infection,
				FileNotOpen,
				LoadPattern,
				/// <summary>
				/// Null is 0 and Checksum is 10; ParseLine checks for Checksum and for
				/// SecuritySymProtectPolicyViolation (45) to change the Virus, VirusType and
				/// EventData columns.
				/// </summary>
				Null = 0,
				Checksum = 10,
				Trap,
				ConfigChange,
				Shutdown,
				Startup,
				PatternDownload = 16,
				TooManyViruses,
				FwdToQServer,
				ScanDlvr,
				EvtBackup,
				ScanAbort,
				RTSLoadError,
				RTSLoad,
				RTSUnload,
				RemoveClient,
				ScanDelayed,
				ScanRestart,
				AddSAVRoamClientToServer,
				RemoveSAVRoamClientFromServer,
				LicenseWarning,
				LicenseError,
				LicenseGrace,
				UnauthorizedComm,
				LogFwdThrdErr,
				LicenseInstalled,
				LicenseAllocated,
				LicenseOk,
				LicenseDeallocated,
				BadDefsRollback,
				BadDefsUnprotected,
				SAVProviderParsingError,
				RTSError,
				ComplianceFail,
				ComplianceSuccess,
				SecuritySymProtectPolicyViolation,  //<security logger 45
				AnomalyStart,
				DetectionActionTaken,
				RemediationActionPending,
				RemediationActionFailed,
				RemediationActionSuccessful,
				AnomalyFinish,
				CommsLoginFailed,
				CommsLoginSuccess,
				CommsUnauthorizedComm,
				ClientInstallAV,
				ClientInstallFW,
				ClientUninstall,
				ClientUninstallRollback,
				CommsServerGroupRootCertIssue,
				CommsServerCertIssue,
				CommsTrustedRootChange,
				CommsServerCertStartupFailed,
				ClientCheckIn,
				ClientNoCheckIn,
				ScanSuspended,
				ScanResumed,
				ScanDurationInsufficient,
				ClientMove,
				ScanFailedEnhanced,
				ComplianceFailedAudit,
				HeurThreatNowWhitelisted,
				InterestingProcessDetectedStart,
				LoadErrorCOH,
				LoadErrorSYKNApps,
				InterestingProcessDetectedFinish,
				HPPScanNotSupportedForOS,
				HeurThreatNowKnown,
				DisableBash,
				EnableBash,
				DefsLoadFailed,
				LocalRepCacheServerErr,
				ReputationCheckTimeout,
				SYMEPSECFilterDriverErr,
				VSICCommunicationWrn,
				VSICCommunicationRestored,
				ELAMLoadFailed,
				ELAMInvalidOs,
				ELAMEnabled,
				ELAMDisabled,
				ELAMBad,
				ELAMBadReportedUnknown,
				DisableSymProtect,
				EnableSymProtect,
				NETSECEOCParseFailed
			}

			public enum Category
			{
				CategoryInfection = 1,
				Summary,
				Pattern,
				Security
			}

			[Flags]
			public enum VirusType : int
			{
				/// <summary>
				/// ResolveVirusType strips the 0x00F000F0 category bits and tests what remains
				/// against these flags; CompressedFile is the sign bit, hence the unchecked cast.
				/// </summary>
				VirusTypeChecksum = 0,
				BootSector = 0x1,
				File = 0x100,
				Mutation = 0x200,
				Macro = 0x400,
				MemoryResident = 0x10000,
				VirusBehavior = 0x1000000,
				CompressedFile = unchecked( (int) 0x80000000 ),
			}

			public enum VirusCategory
			{
				/// <summary>
				/// Category codes sit in the bits masked by 0x00F000F0; a value with no member
				/// prints as its number.
				/// </summary>
				NonViralMalicious   = 0x10,
				ReservedMalicious   = 0x20,
				Heuristic           = 0x30,
				SecurityRiskOn      = 0x40,
				HackerTools         = 0x50,
				Spyware             = 0x60,
				Trackware           = 0x70,
				Dialers             = 0x80,
				RemoteAccess        = 0x90,
				Adware              = 0xA0,
				JokePrograms        = 0xB0,
				SecurityRiskOff     = 0xC0,
				ApplicationHeuristic = 0xE0
			}

			public enum Action
			{
				/// <summary>
				/// The Action1, Action2 and Action0 columns decode through this enum; Action0 adds
				/// "_pt" to the name before LTify.
				/// </summary>
				Invalid = -1,
				Move = 1,
				Rename,
				Del,
				Nothing,
				Clean,
				RemoveMacros,
				SaveAs,
				SendToIntel,
				MoveBack,
				RenameBack,
				Undo,
				Bad,
				Backup,
				PendingAnalysis,
				Partial,
				Terminate,
				Exclude,
				RebootProcessing,
				CleanByDelete,
				AccessDenied,
				TerminateProcessOnly,
				NoRepair,
				Fail,
				InterestingProcessCAL = 0x6E,
				InterestingProcessDetected = 0x6F,
				InterestingProcessHashedDetected = 0x3E8
			}

			public enum ScanState
			{
				Unknown,
				Starting,
				Started,
				Stopping,
				Done,
				ScanningDirs,
				ScanningBoot,
				ScanningMem,
				ScanningFiles,
				NeverRun,
				Aborted,
				Queued,
				Delayed,
				ScanningProcs,
				ScanningLoadPoints,
				ScanningEraserDefs,
				Suspended,
				Resumed,
				EraserScans,
				ScanningProcsAndLoadPoints,
				ScanningProcsAndEraserDefs,
				ScanningLoadPointsAndEraserDefs,
				ScanningProcsAndLoadPointsAndEraserDefs
			}

			public enum CleanType
			{
				Cleanable,
				NoCleanPattern,
				NotCleanable,
				Compressed,
				Deletable,
				NotDeletable
			}

			public enum QuarFwdStatus
			{
				None,
				Failed,
				Ok,
				NoForward = 4
			}

			public enum SNDStatus
			{
				None,
				Failed,
				Ok,
				Pending
			}

			[Flags]
			public enum SKAsEventFlag
			{
				Whitelist = 0x0001,
				CAL = 0x0002
			};

			/// <summary>
			/// Builds headers for ParseLine's list: an "AVLog_&lt;name&gt;_LTH" entry per Index
			/// name except Time, with 'D' added for the listed columns (e.g. "AVLog_Event_LTHD"),
			/// then 15 numbered columns. Index has 60 names, so the extras are "60" to "74".
			/// </summary>
			public static string GetColumnsList()
			{
				StringBuilder bld = new StringBuilder();
				string[] fld_names = Enum.GetNames( typeof( Index ) );
				bool skip_first = true;
				foreach( string name in fld_names )
				{
					if( skip_first )
					/* Skip the first one, Time is not listed as a column */
					{
						skip_first = false;
						continue;
					}
					bld.AppendDelimited( "AVLog_" + name + "_LTH", "," );
					switch( name )
					{
						case "Action0":
						case "Action1":
						case "Action2":
						case "Category":
						case "CleanInfo":
						case "Compressed":
						case "DeleteInfo":
						case "Event":
						case "EventData":
						case "Flags":
						case "Logger":
						case "QuarFwdStatus":
						case "SNDStatus":
						case "StillInfected":
						case "VirusType":
							bld.Append( 'D' );
							break;
					}
				}

				// The extra numbered columns cover tokens past EventData2, which ParseLine still
				// adds through its default case.
				for( int i = 0; i < 15; i++ )
				{
					bld.AppendDelimited( (i + fld_names.Length).ToString(), "," );
				}

				return bld.ToString();
			}

			/// <summary>
			/// Decodes hex sequences (0x??) contained in input string.
			/// </summary>
			/// <param name="str">String to decode. It is assumed that the string was built by ReadQuotedString (see below) and no prefixes / suffixes were chopped from it.</param>
			/// <returns>Decoded string</returns>
			private static string DecodeHexSequences( string str )
			{
				// Copies the text between occurrences of "0x". At each one, up to two following
				// characters go to SdConvert.TryHexToInt, and when it reports n > 0 the character
				// with that code is written and the scan resumes after those n characters.
				// Otherwise "0x" is copied as is and the scan resumes right after it. Example:
				// "a0x41b" becomes "aAb" when both digits are taken.
				StringBuilder bld = new StringBuilder( str.Length );
				int pos = 0;
				while( pos < str.Length )
				{
					int i = str.IndexOf( "0x", pos );
					if( i < 0 )
					{
						bld.Append( str.Substring( pos ) );
						break;
					}
					// two_or_none is the count of characters after "0x", capped at 2; 0 means the
					// string ends right after the prefix.
					int two_or_none = str.Length - i - 2;
					if( two_or_none > 2 )
						two_or_none = 2;
					if( two_or_none > 0 )
					{
						string hex_byte = str.Substring( i + 2, two_or_none );
						int hv = 0;
						int n = SdConvert.TryHexToInt( hex_byte, ref hv );
						if( n > 0 )
						{
							if( i != pos )
								bld.Append( str.Substring( pos, i - pos ) );
							bld.Append( (char) hv );
							pos = i + 2 + n;
						}
						else
						{
							bld.Append( str.Substring( pos, 2 + i - pos ) );
							pos = 2 + i;
						}
					}
					else
					{
						bld.Append( str.Substring( pos, 2 + i - pos ) );
						pos = 2 + i;
					}
				}
				return bld.ToString();
			}

			/// <summary>
			/// Resolves the raw logger value of a log event into a Logger value.
			/// The raw value is replaced by the resolved one.
			/// </summary>
			/// <param name="i">logger event</param>
			private static Logger ResolveLogger( ref uint i )
			{
				// 0x660066 maps straight to 0 (Scheduled). Otherwise the low byte is the source,
				// and for Client or Forwarded the upper 16 bits replace it when they name a
				// member. Example: 0x00010065 has source 0x65 (Client) and upper value 1, so i
				// becomes 1 (Manual).
				if( i == 0x660066u )
					i = 0;
				else
				{
					Logger src_code = (Logger) (i & 0xFF);
					Logger evt_code = (Logger) ((i >> 16) & 0xFFFF);
					if( src_code == Logger.Client || src_code == Logger.Forwarded )
					{
						if( Enum.IsDefined( typeof( Logger ), evt_code ) )
							i = (uint) evt_code;
						else
							i = (uint) src_code;
					}
					else
						i = (uint) src_code;
				}
				return (Logger) i;
			}

			/// <summary>
			/// Returns human-readable representation of virus type value (from Event Log)
			/// </summary>
			/// <param name="i">Event log's virus type</param>
			/// <returns>String representation of virus type</returns>
			private static string ResolveVirusType( uint i )
			{
				// Bits under 0x00F000F0 are the category and the rest are type flags. Zero type
				// bits return "Checksum" alone, Mutation and Macro are reported only under File,
				// and the category name always comes last. Example: 0x160 gives category 0x60
				// (Spyware) and type 0x100, so "File, Spyware".
				VirusCategory j = (VirusCategory) (i & 0x00F000F0u);
				VirusType vr_type = (VirusType) unchecked( (int) (i & ~0x00F000F0u) );
				StringBuilder bld = new StringBuilder();
				if( vr_type.Equals( VirusType.VirusTypeChecksum ) )
					return "Checksum";
				if( HasFlag( vr_type, VirusType.BootSector ) )
					bld.AppendDelimited( "BootSector", ", " );
				if( HasFlag( vr_type, VirusType.File ) )
				{
					bld.AppendDelimited( "File", ", " );
					if( HasFlag( vr_type, VirusType.Mutation ) )
						bld.AppendDelimited( "Mutation", ", " );
					if( HasFlag( vr_type, VirusType.Macro ) )
						bld.AppendDelimited( "Macro", ", " );
				}
				if( HasFlag( vr_type, VirusType.MemoryResident ) )
					bld.AppendDelimited( "MemoryResident", ", " );
				if( HasFlag( vr_type, VirusType.VirusBehavior ) )
					bld.AppendDelimited( "VirusBehavior", ", " );
				if( HasFlag( vr_type, VirusType.CompressedFile ) )
					bld.AppendDelimited( "Compressed", ", " );
				bld.AppendDelimited( j.ToString(), ", " );
				return bld.ToString();
			}

			private static DateTime ReadDate( string value )
			{
				try
				{
					// Expects exactly six hex-encoded bytes: years after 1970, zero-based month,
					// day, hour, minute and second, read as local time, so a month byte of 0x0B
					// gives month 12. A wrong length or any failure while decoding or building the
					// date gives DateTime.MinValue.
					byte[] datebytes = SdConvert.HexToBytes( value );
					if( datebytes.Length != 6 )
						return DateTime.MinValue;
					return new DateTime(
						1970 + datebytes[ 0 ], datebytes[ 1 ] + 1, datebytes[ 2 ],
						datebytes[ 3 ], datebytes[ 4 ], datebytes[ 5 ], DateTimeKind.Local );
				}
				catch
				{
					return DateTime.MinValue;
				}
			}

			private static string ReadQuotedString( SdStringTokenizer t, bool read_to_end_if_not_quoted )
			{
				// A quoted field is taken between its quotes and the tokenizer then moves past the
				// following comma, so commas inside the quotes do not split it. An unquoted field
				// runs to the next comma; when read_to_end_if_not_quoted is set, the remaining
				// text is taken whole and the tokenizer drained, so ParseLine stops after this
				// column.
				if( t.PeekNext( 1 ) == "\"" )
				{
					t.NextToken( "\"" );
					string s = t.NextToken( "\"" );
					t.NextToken( "," );
					return s;
				}
				else
				{
					if( read_to_end_if_not_quoted )
					{
						string s = t.ToString();
						// sometimes there is no closing quote
						while( t.NextToken( "\x01" ) != null )
							;
						return s;
					}
					else
						return t.NextToken( "," );
				}
			}

			private static string ReadBooleanInt( string value )
			{
				// Empty text stays empty so the column stays blank; "0" gives "No_LT", and any
				// other text, even "00", gives "Yes_LT".
				if( value == "" )
					return "";

				return (value != "0")? "Yes_LT" : "No_LT";
			}

			private static string ReadEnum( Index index, string value )
			{
				uint evt_id;
				string s;
				ReadEnum( index, value, out evt_id, out s );
				return s;
			}

			private static string LTify( string s )
			{
				if( string.IsNullOrEmpty( s ) )
					return "";
				// Strings whose first character has code 0 to 9 pass through unchanged; anything
				// else is wrapped, so "Move" becomes "AVLog_Move_LT".
				char b = s[ 0 ];
				return ((b >= 0) && (b <= (char) 9)) ? s : ("AVLog_" + s + "_LT");
			}

			/// <summary>
			/// Parses the text as an unsigned decimal and maps it by column, returning false with 0
			/// and "" for empty text or a failed parse such as "-1" or "abc". Columns without a
			/// case return the number's decimal text, so "007" becomes "7". VirusType output is not
			/// passed through LTify.
			/// </summary>
			private static bool ReadEnum( Index index, string value, out uint i, out string s )
			{
				bool success = false;
				try
				{
					if( string.IsNullOrEmpty( value ) )
					{
						i = 0;
						s = "";
						return false;
					}

					i = uint.Parse( value );
					switch( index )
					{
						case Index.Action1:
						case Index.Action2:
							s = LTify((((Action) i).ToString()));
							success = true;
							break;
						case Index.Action0:
							// Action0 uses its own key family: 4 becomes "AVLog_Nothing_pt_LT".
							s = LTify((((Action) i).ToString() + "_pt"));
							success = true;
							break;
						case Index.Event:
							s = LTify((((EventID) i).ToString()));
							success = true;
							break;
						case Index.Category:
							s = LTify((((Category) i).ToString()));
							success = true;
							break;
						case Index.Flags:
							s = LTify((((EventFlags) i).ToString()));
							success = true;
							break;
						case Index.QuarFwdStatus:
							s = LTify((((QuarFwdStatus) i).ToString()));
							success = true;
							break;
						case Index.SNDStatus:
							s = LTify((((SNDStatus) i).ToString()));
							success = true;
							break;
						case Index.CleanInfo:
						case Index.DeleteInfo:
							s = LTify((((CleanType) i).ToString()));
							success = true;
							break;
						case Index.Logger:
							// ResolveLogger rewrites i, so the caller receives the resolved logger
							// code, not the raw field value.
							s = LTify((ResolveLogger( ref i ).ToString()));
							success = true;
							break;
						case Index.VirusType:
							s = ResolveVirusType( i );
							success = true;
							break;
						default:
							s = i.ToString();
							success = true;
							break;
					}
				}
				catch
				{
					i = 0;
					s = "";
				}
				return success;
			}

			#region -- SEP type service event logger -----------

			/// <summary>
			/// Splits the event data on tabs and assigns tokens by position in
			/// TPEventDataFieldIndex order; tokens past ActionBlocked are ignored and absent ones
			/// stay empty. Event type, action taken and action blocked go through Enum.Parse, which
			/// accepts a member name or a number and throws on other text, and nothing here catches
			/// that. Empty module or process paths show as " - ", and the nine parts fill the
			/// "TPEventData_LT" template.
			/// </summary>
			private static string FormatTamperProtectionEventData( string eventData )
			{
				string formatted_event_data = String.Empty;
				string eventType = String.Empty;
				string actorPID = String.Empty;
				string actorFNnP = String.Empty;
				string actionTaken = String.Empty;
				string targetPID = String.Empty;
				string targetModuleFNnP = String.Empty;
				string targetProcessFNnP = String.Empty;
				string tsSessionID = String.Empty;
				string actionBlocked = String.Empty;

				SdStringTokenizer t = new SdStringTokenizer( eventData );

				TPEventDataFieldIndex i = TPEventDataFieldIndex.EventType;
				for( string token = String.Empty; t.HasMoreTokens; i++ )
				{
					token = t.NextToken( "\t" );

					switch( i )
					{
						case TPEventDataFieldIndex.EventType:
							eventType = LtString.Format( (TPEventType) Enum.Parse( typeof( TPEventType ), token ) );
							break;
						case TPEventDataFieldIndex.ActorPID:
							actorPID = token;
							break;
						case TPEventDataFieldIndex.ActorFNnP:
							actorFNnP = token;
							break;
						case TPEventDataFieldIndex.ActionTaken:
							actionTaken = LtString.Format( (TPActionTaken) Enum.Parse( typeof( TPActionTaken ), token ) );
							break;
						case TPEventDataFieldIndex.TargetPID:
							targetPID = token;
							break;
						case TPEventDataFieldIndex.TargetModuleFNnP:
							targetModuleFNnP = (String.IsNullOrEmpty( token )) ? " - " : token;
							break;
						case TPEventDataFieldIndex.TargetProcessFNnP:
							targetProcessFNnP = (String.IsNullOrEmpty( token )) ? " - " : token;
							break;
						case TPEventDataFieldIndex.TSSessionID:
							tsSessionID = token;
							break;
						case TPEventDataFieldIndex.ActionBlocked:
							actionBlocked = LtString.Format( (TPActionBlocked) Enum.Parse( typeof( TPActionBlocked ), token ) );
							break;
						default:
							break;
					}
				}

				formatted_event_data = LtString.Format(
					"TPEventData_LT",
					eventType,
					actorPID,
					actorFNnP,
					actionTaken,
					targetPID,
					targetModuleFNnP,
					targetProcessFNnP,
					tsSessionID,
					actionBlocked
				);

				return formatted_event_data;
			}

			#endregion

			public static List<string> ParseLine( string line, out DateTime timestamp )
			{
				// Stays DateTime.MinValue when the line has no tokens or its date cannot be read.
				timestamp = DateTime.MinValue;

				List<string> data_list = new List<string>();
				SdStringTokenizer t = new SdStringTokenizer( line );
				EventID evt_id = EventID.Null;
				Logger src_id = Logger.Null;

				// i advances on every pass, including the continue for Time, so the second token
				// is handled as Event. Event (1) and Logger (3) are read before the columns that
				// depend on them: Virus (6), Action0 (10), VirusType (11) and EventData (17).
				for( Index i = Index.Time; t.HasMoreTokens; i++ )
				{
					string value = "";
					switch( i )
					{
						case Index.Time:
							timestamp = ReadDate( t.NextToken( "," ) );
							continue;
						case Index.File:
						case Index.Description:
							// Only Description reads to the end of the line when unquoted; File
							// stops at the next comma.
							value = DecodeHexSequences( ReadQuotedString( t, i == Index.Description ) );
							break;
						case Index.Compressed:
						case Index.StillInfected:
							value = ReadBooleanInt( t.NextToken( "," ) );
							break;
						case Index.Event:
							uint uint_evt_index = 0;
							if( ReadEnum( i, t.NextToken( "," ), out uint_evt_index, out value ) )
							{
								// evt_id stays Null when the event field is blank or not a number,
								// so the checksum and tamper-protection cases below do not apply.
								evt_id = (EventID) uint_evt_index;
							}
							break;
						case Index.VirusType:
							value = ReadEnum( i, t.NextToken( "," ) );
							if( evt_id == EventID.Checksum )
							{
								value = "Checksum";
							}
							break;
						case Index.Action1:
						case Index.Action2:
						case Index.Action0:
							uint uint_action_index = 0;
							if( ReadEnum( i, t.NextToken( "," ), out uint_action_index, out value ) )
							{
								Action action = (Action) uint_action_index;

								// A do-nothing Action0 from the DefWatch or ManualQuarantine
								// logger shows the literal "LogOnlyLeftInQuarantine" instead of
								// the Action key.
								if( i == Index.Action0 && action == Action.Nothing )
								{
									if( src_id == Logger.DefWatch || src_id == Logger.ManualQuarantine )
									{
										value = "LogOnlyLeftInQuarantine";
									}
								}
							}
							break;
						case Index.Logger:
							uint uint_logger_index;
							if( ReadEnum( i, t.NextToken( "," ), out uint_logger_index, out value ) )
							{
								// src_id gets the code resolved by ResolveLogger, not the raw
								// field value.
								src_id = (Logger) uint_logger_index;
							}
							break;
						case Index.Category:
						case Index.Flags:
						case Index.QuarFwdStatus:
						case Index.Access:
						case Index.SNDStatus:
						case Index.CleanInfo:
						case Index.DeleteInfo:
						case Index.Action1Status:
						case Index.Action2Status:
							value = ReadEnum( i, t.NextToken( "," ) );
							break;
						case Index.Virus:
							value = t.NextToken( "," );
							if( evt_id == EventID.Checksum )
							{
								value = "N/A";
							}
							break;
						case Index.EventData:
							// Event 45 carries tab-separated tamper-protection data, which is
							// turned into one formatted message.
							if( evt_id == EventID.SecuritySymProtectPolicyViolation )
							{
								value = FormatTamperProtectionEventData( t.NextToken( "," ) );
							}
							else
							{
								value = t.NextToken( "," );
							}
							break;
						default:
							value = t.NextToken( "," );
							break;
					}
					// A null token also ends up as "" here, so every column after Time adds
					// exactly one entry.
					if( !string.IsNullOrEmpty( value ) )
					{
						data_list.Add( value );
					}
					else
					{
						// Anchor for code that realigns columns at display time
						// that are placed in data_list due to arity but otherwise
						// left blank
						data_list.Add( "" );
					}
				} // for

				return data_list;
			} // ParseLine

			/// <summary>
			/// Enum.Parse also accepts numbers other than 301, giving an unnamed TPEventType value.
			/// </summary>
			public enum TPEventType
			{
				SymProtectEventInfo = 301
			}

			public enum TPActionBlocked
			{
				AVLogs_TPActionBlocked_NotBlocked = 0,
				AVLogs_TPActionBlocked_Blocked
			}

			public enum TPActionTaken
			{
				eUnknown = 0,
				eFSCreate,
				eFSDelete,
				eFSOpen,
				eFSRename,
				eFSSetAttributes,
				eFSDirectoryCreate,
				eFSDirectoryDelete,
				eFSDirectoryRename,
				eFSDirectorySetAttributes,
				eAPIZwOpenProcess,
				eAPIZwOpenThread,
				eAPIZwDuplicateObject,
				eRegOpenKey,
				eRegCreateKey,
				eRegDeleteKey,
				eRegDeleteValue,
				eRegSetValue,
				eRegRenameKey,
				eRegSetSecurityKey,
				eAPITerminateProcess,
				eAPIDebugActiveProcess,
				eAPISetInfoProcess,
				eAPIImpersonateAnonToken,
				eAPIOpenProcessToken,
				eAPIOpenThreadToken,
				eAPIAllocVirtualMem,
				eAPIWriteVirtualMem,
				eAPIFreeVirtualMem,
				eAPIMapViewOfSection,
				eAPIUnmapViewOfSection,
				eAPICreateThread,
				eAPISetContextThread,
				eAPISetInfoThread,
				eAPITerminateThread,
				eAPISuspendThread,
				eAPIResumeThread,
				eAPIAlertThread,
				eAPIAlertResumeThread,
				eAPIImpersonateThread,
				eAPICreateMutex,
				eAPIOpenMutex,
				eAPICreateEvent,
				eAPIOpenEvent,
				eAPIZwSuspendProcess,
				eFSSetSecurity,
				eFSDirectorySetSecurity,
				eFSCreateHardlink,
				eAPIAssignProcToJob,
				eAPIProtectVirtualMemory,
				eFSFileSystemControl,
				eFSDirectoryFileSystemControl,
				eWin32kSendTerminateMessage,
				eWin32kPostTerminateMessage,
				eWin32kPostThreadTerminateMessage,
				eObCreateProcessHandle,
				eObDuplicateProcessHandle,
				eObCreateThreadHandle,
				eObDuplicateThreadHandle,
				eFSPEFileSectionSynchronization,
				eServiceSecurity,
				eRegRestoreKey,
				eRegQueryValue,
				eFSLock,
				eSRSuccess = 10000,
				eSRFailure
			}
			/// <summary>
			/// Order of the tab-separated fields in tamper-protection event data;
			/// FormatTamperProtectionEventData advances through it once per token.
			/// </summary>
			public enum TPEventDataFieldIndex
			{
				EventType = 0,
				ActorPID,
				ActorFNnP,
				ActionTaken,
				TargetPID,
				TargetModuleFNnP,
				TargetProcessFNnP,
				TSSessionID,
				ActionBlocked
			}
		} // class AV
	} // EPClientLog
} // namespace
