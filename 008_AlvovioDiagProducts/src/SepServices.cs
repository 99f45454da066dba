/*
 * Builds the lists of Windows service names that the diagnostic reports expect to find, each
 * wrapped in an ScService whose missing-service status is Warning. Every property getter makes a
 * fresh list on each read, so callers own the result and nothing is cached or shared between
 * calls. AllSep joins the two name-only lists so that every service found in a service file can be
 * checked. ForThisSystem picks one of three private builders from the local client's major
 * release. Those builders start from fixed entries, then use the system database, the installed
 * client version and sometimes the registry to add entries that depend on architecture and OS,
 * swallowing any exception and returning whatever was added before it.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using SdOs = Alvovio.Diag.Framework.SdOs;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Class that contains lists of all of the services that could ever be on a SEP system along
	/// with lists of those services specifically for a given machine and product version. All
	/// of this is necessary so support files and report tables can verify every service that shows
	/// up in the service file.
	/// </summary>
	internal class SepServices 
	{
		#region Properties (7) 

		/// <summary>
		/// Used by support file and report tables to verify every SEP service in service file
		/// </summary>
		internal static List<ScService> AllSep
		{
			get
			{
				// Each read builds a new combined list: the 18 standard entries, then the 8 from
				// Sep121, 26 in all. The two lists share no names, so nothing appears twice. Names
				// that only the per-system builders add, such as eeCtrl or SymEFASI, are not part
				// of this list.
				List<ScService> list = new List<ScService>();

				// Standard entries come first. Both getters return new lists, so AddRange takes
				// references to ScService objects that no other caller holds.
				list.AddRange(SepStandard);
				list.AddRange(Sep121); 
				
				return list;
			}
		} 

		/// <summary>
		/// Contains the list of services that are standard on all SEP clients running supported
		/// OSes. This list does NOT contain the Sep121 services as some of those services are only
		/// installed on 2012.
		/// </summary>
		internal static List<ScService> SepStandard
		{
			get
			{
				// Every entry uses the one-argument ScService constructor, so only the name and
				// the Warning status are set. Start modes and dependency data come only from the
				// per-system builders. A name placed here must not also go into Sep121, or AllSep
				// will list it twice.
				List<ScService> list = new List<ScService>();
				list.Add(new ScService("EraserUtilRebootDrv") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("LiveUpdate") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("NAVENG") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("NAVEX15") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SPBBCDrv") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SRTSP") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SRTSPL") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SRTSPX") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SYMREDRV") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SYMTDI") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SymEvent") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("Alvovio AntiVirus") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("ccEvtMgr") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SmcService") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SNAC") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("ccSetMgr") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SysPlant") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("Teefer2") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });

				return list;
			}
		} 

		/// <summary>
		/// Contains the list of services that are only present on 2012 systems. The services in
		/// SepStandard are also added to SEP 12.1 systems through the SepStandard list.
		/// </summary>
		internal static List<ScService> Sep121
		{
			get
			{
				// Eight names, kept apart from SepStandard so that AllSep can append them without
				// overlap; like SepStandard, each read allocates a new list.
				List<ScService> list = new List<ScService>();
				list.Add(new ScService("BHDrvx64") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("IDSVia64") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SyDvCtrl") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SymDS") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SepMasterService") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SymEFA") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SymIRON") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SYMNETS") { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });

				return list;
			}
		} 

		/// <summary>
		/// Return list of services for the system being processed, chosen by the major release of
		/// the local client. Returns an empty list when there is no local client.
		/// </summary>
		internal static List<ScService> ForThisSystem
		{
			get
			{
				// The builders are private and are only called below, after this check.
				// Sep12_1ForThisSystem reads EPClient.Local outside any try block, so without this
				// return a missing local client would raise an exception instead of yielding an
				// empty list.
				if (EPClient.Local == null)
					return new List<ScService>();

				// Releases map onto three builders: SEP_11_0 and SEP_12_0 share the 11.0 list, the
				// six 12.1 values share the 12.1 list, and every other value falls to the 14 list.
				// For example, SEP_12_1_6 goes to Sep12_1ForThisSystem, where it compares above
				// SEP_12_1_5 and so gets SymEFASI.
				switch(EPClient.Local.MajorRelease)
				{
					case(EPClient.MajorRelease.SEP_11_0):
					case(EPClient.MajorRelease.SEP_12_0):
						return Sep11ForThisSystem;
					case(EPClient.MajorRelease.SEP_12_1):
					case(EPClient.MajorRelease.SEP_12_1_2):
					case(EPClient.MajorRelease.SEP_12_1_3):
					case(EPClient.MajorRelease.SEP_12_1_4):
					case(EPClient.MajorRelease.SEP_12_1_5):
					case(EPClient.MajorRelease.SEP_12_1_6):
						return Sep12_1ForThisSystem;
					default:
						return Sep14ForThisSystem;
				}
			}
		}

		/// <summary>
		/// Service list for 11.0
		/// </summary>
		private static List<ScService> Sep11ForThisSystem
		{
			get
			{
				// Starts with 16 fixed entries that need no system data, then the database checks
				// below add up to five more. Every entry here passes null as the last constructor
				// argument, where the 12.1 and 14 builders pass group-name lists for some entries.
				List<ScService> list = new List<ScService>();
				// Each array is made once per call, and the same instance goes to every entry that
				// uses it. In this builder, each entry given the second array also gets false as
				// its fourth argument.
				int[] dependWithErrorControlSk = new int[] { 0 };
				int[] dependIgnoreErrorControlSk = new int[] { 0, 1077 };

				list.Add(new ScService("LiveUpdate", ScService.StartMode.Manual, dependIgnoreErrorControlSk, false, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("NAVENG", ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("NAVEX15", ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				// SRTSP and SmcService pass four start modes OR-ed together, and SRTSPL, SNAC and
				// SysPlant pass five, including Disabled. The other fixed entries pass a single
				// mode.
				list.Add(new ScService("SRTSP", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SRTSPL", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual | ScService.StartMode.Disabled, dependIgnoreErrorControlSk, false, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SRTSPX", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SymEvent", ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("Alvovio AntiVirus", ScService.StartMode.Auto, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("ccEvtMgr", ScService.StartMode.Auto, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SmcService", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SNAC", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual | ScService.StartMode.Disabled, dependIgnoreErrorControlSk, false, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("ccSetMgr", ScService.StartMode.Auto, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				// SysPlant is the only entry in this builder with false as its fifth constructor
				// argument.
				list.Add(new ScService("SysPlant", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual | ScService.StartMode.Disabled, dependIgnoreErrorControlSk, false, false, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("WPS", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("WpsHelper", ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("eeCtrl", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });

				// Everything after the fixed entries sits in one try block whose catch discards
				// any exception. A failure while opening the database, looking up the system or
				// building the version keeps only the entries already added; if OpenDb throws, the
				// result is just the 16 fixed entries.
				try
				{
					// The using block disposes the database handle before the list is returned,
					// even when a lookup inside it throws.
					using (Db db = App.Current.Sdb.OpenDb())
					{
						// Determine SdSystem and version of EP agent
						SdSystem sdSys = SdSystem.Lookup(db, App.Current.ExecutionDir);
						// This flag comes from the architecture field, as in the 12.1 and 14
						// lists. It picks SPBBCDrv, Teefer2 and the start mode of RpcSs and DcomLaunch.
						bool Supports64Bit = sdSys.Architecture == SdOs.OsArchitecture.Sixty_four_bit;
						// Here Supports2008 means an OsType at or above WS_2008, while the 12.1
						// and 14 builders use the same name for an OsType below WIN_8. Both rely
						// on the order of the OsType enum values.
						bool Supports2008 = sdSys.OsType >= SdOs.OsType.WS_2008;

						// The installed version is read from the database under the name EPClient
						// and compared as a full version against the two thresholds below.
						SdVersion epVer = new SdVersion(SdVersion.Type.Full, SdProd.GetVersion(db, "EPClient"));
						SdVersion ver6000 = new SdVersion(SdVersion.Type.Full, "11.0.6000.0");
						SdVersion ver7000 = new SdVersion(SdVersion.Type.Full, "11.0.7000.0");
						// A 64-bit system whose client version compares below 11.0.6000.0 gets
						// SPBBCDrv here and Teefer2 further down. At or above that version it gets
						// neither.
						if (epVer.CompareTo(ver6000) < 0)
						{
							if (Supports64Bit)
							{
								list.Add(new ScService("SPBBCDrv", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
							}
						}

						// This uses the later threshold. A client at or above 11.0.6000.0 but
						// below 11.0.7000.0, on an OsType of WS_2008 or later, still gets
						// EraserUtilRebootDrv but not SPBBCDrv or Teefer2.
						if (epVer.CompareTo(ver7000) < 0)
						{
							if (Supports2008)
							{
								list.Add(new ScService("EraserUtilRebootDrv", ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
							}
						}

						// This is the same condition as the SPBBCDrv check, in its own block, so
						// Teefer2 appears exactly when SPBBCDrv does.
						if (epVer.CompareTo(ver6000) < 0)
						{
							if (Supports64Bit)
							{
								list.Add(new ScService("Teefer2", ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
							}
						}

						// RpcSs and DcomLaunch are added whenever control gets this far; only
						// their start mode changes, Auto when the architecture is not 64-bit and
						// Boot when it is. Worked total for a 64-bit, WS_2008-or-later system with
						// a version between the two thresholds: 16 fixed entries, plus
						// EraserUtilRebootDrv, plus these two, gives 19.
						if (!Supports64Bit)
						{
							list.Add(new ScService("RpcSs", ScService.StartMode.Auto, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
							list.Add(new ScService("DcomLaunch", ScService.StartMode.Auto, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						}
						else
						{
							list.Add(new ScService("RpcSs", ScService.StartMode.Boot, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
							list.Add(new ScService("DcomLaunch", ScService.StartMode.Boot, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						}
					} // using
				}
				catch
				{
					// Pass
				}

				// The list is returned whether or not the try block finished, so the caller cannot
				// tell a full list from a cut-short one by the result alone.
				return list;
			}
		}

		/// <summary>
		/// Service list for 12_1
		/// </summary>
		private static List<ScService> Sep12_1ForThisSystem
		{
			get
			{
				// Nine fixed entries. Unlike the 11.0 list there is no LiveUpdate, SRTSPL,
				// ccEvtMgr or ccSetMgr, and SepMasterService, SymIRON and eeCtrl are added.
				List<ScService> list = new List<ScService>();
				int[] dependWithErrorControlSk = new int[] { 0 };
				int[] dependIgnoreErrorControlSk = new int[] { 0, 1077 };

				list.Add(new ScService("NAVENG", ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("NAVEX15", ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SRTSP", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SRTSPX", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SymEvent", ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SNAC", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual | ScService.StartMode.Disabled, dependIgnoreErrorControlSk, false, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SepMasterService", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SymIRON", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("eeCtrl", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });

				// This relies on MajorRelease values being ordered by release, and on
				// EPClient.Local being non-null, which only ForThisSystem ensures because this
				// line is outside any try. SEP_12_1 through SEP_12_1_5 get SmcService, SymDS and
				// SymEFA. SEP_12_1_6, the only other value routed here, gets SymEFASI instead.
				if(EPClient.Local.MajorRelease <= EPClient.MajorRelease.SEP_12_1_5)
				{
					list.Add(new ScService("SmcService", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					list.Add(new ScService("SymDS", ScService.StartMode.Boot, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					list.Add(new ScService("SymEFA", ScService.StartMode.Boot, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				}
				else
				{
					list.Add(new ScService("SymEFASI", ScService.StartMode.Boot, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				}

				// SysPlant and SyDvCtrl both receive this same list instance, holding the single
				// group name dcmain.
				List<string> dependGrp = new List<string>();
				dependGrp.Add("dcmain");
				list.Add(new ScService("SysPlant", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual | ScService.StartMode.Disabled, dependIgnoreErrorControlSk, false, true, true, dependGrp) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SyDvCtrl", ScService.StartMode.Manual, dependIgnoreErrorControlSk, false, true, true, dependGrp) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });

				// Determine SdSystem
				bool Supports64Bit = false;
				// These flags are set only inside the try block below, and every entry that reads
				// them is added in that same block. If the system lookup throws, nothing that
				// depends on them runs.
				bool SupportsSvr4 = false;
				bool Supports2008 = false;
				bool Supports2012 = false;
				// Stays null unless the registry read below succeeds, which is attempted only for
				// SEP_12_1_2 to SEP_12_1_4. Null and empty are treated alike when deciding whether
				// to add the service.
				string ccSetServiceName = null;
				// One try covers the database lookup and every add that depends on architecture or
				// OS. An exception from OpenDb or SdSystem.Lookup leaves only the fixed,
				// release-dependent and dcmain entries: 14 for releases up to SEP_12_1_5 and 12
				// for SEP_12_1_6.
				try
				{
					using (Db db = App.Current.Sdb.OpenDb())
					{
						SdSystem sdSys = SdSystem.Lookup(db, App.Current.ExecutionDir);
						Supports64Bit = sdSys.Architecture == SdOs.OsArchitecture.Sixty_four_bit;
						// SupportsSvr4 is an OsType below WS_2008, Supports2008 is an OsType below
						// WIN_8, and Supports2012 is an OsType above WIN_7. These are order
						// comparisons on the OsType enum, so more than one can be true at once.
						SupportsSvr4 = sdSys.OsType < SdOs.OsType.WS_2008;
						Supports2008 = sdSys.OsType < SdOs.OsType.WIN_8;
						Supports2012 = sdSys.OsType > SdOs.OsType.WIN_7;

						// The registry is read inside the database using block, but only for these
						// three releases. The key is always opened through the 64-bit registry
						// view, whatever the architecture flag just computed.
						if(EPClient.Local.MajorRelease == EPClient.MajorRelease.SEP_12_1_2
							|| EPClient.Local.MajorRelease == EPClient.MajorRelease.SEP_12_1_3
							|| EPClient.Local.MajorRelease == EPClient.MajorRelease.SEP_12_1_4)
						{
							// The inner try stops a missing key or value from aborting the outer
							// block, so the architecture and OS entries below are still added when
							// the registry read fails.
							try
							{
								using (RegKey key = RegKey.Open("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\Common Client\\PathExpansionMap", SystemView.Sixty_four_bit))
								{
									// An empty string is passed as the second argument; whatever
									// comes back is used below only if it is non-empty.
									ccSetServiceName = key.GetStringValue("CCSETSERVICENAME", "");
								}
							}
							catch
							{
								// pass
							}
						}
					}

					// This one group list serves all four IDS variants below, but only the one
					// chosen by the branches is added.
					List<string> dependAuthEndpoint = new List<string>();
					dependAuthEndpoint.Add("download");
					dependAuthEndpoint.Add("truscan");
					dependAuthEndpoint.Add("itpmain");

					// Adds one BHDrv entry and one IDS entry. A 64-bit system with OsType below
					// WIN_8 gets BHDrvx64 and IDSXpa64; any other 64-bit system gets BHDrvx64 and
					// IDSVia64. The non-64-bit branch uses the x86 names with the same OsType
					// split.
					if (Supports64Bit)
					{
						list.Add(new ScService("BHDrvx64", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						if (Supports2008)
						{
							list.Add(new ScService("IDSXpa64", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, dependAuthEndpoint) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						}
						else
						{
							list.Add(new ScService("IDSVia64", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, dependAuthEndpoint) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						}
					}
					else
					{
						list.Add(new ScService("BHDrvx86", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						if (Supports2008)
						{
							list.Add(new ScService("IDSXpx86", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, dependAuthEndpoint) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						}
						else
						{
							list.Add(new ScService("IDSVix86", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, dependAuthEndpoint) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						}
					}

					// Exactly one of SymTDI, SymTDIv or SYMNETS is added. The flags are tested in
					// that order, and the first true flag decides.
					if (Supports2008)
					{
						list.Add(new ScService("SymTDI", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					}
					else if (SupportsSvr4)
					{
						list.Add(new ScService("SymTDIv", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					}
					else
					{
						list.Add(new ScService("SYMNETS", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					}

					// CC should be installed, but if multiple CC instances are available,
					// the expansion map should have a key that defines which CC service (at
					// least in the case of SEP 12.1 RU2a). So, look it up, and, if it exists, add
					// that service to the list of required services.
					if(EPClient.Local.MajorRelease == EPClient.MajorRelease.SEP_12_1_2
						|| EPClient.Local.MajorRelease == EPClient.MajorRelease.SEP_12_1_3
						|| EPClient.Local.MajorRelease == EPClient.MajorRelease.SEP_12_1_4)
					{
						// The registry string is used as-is as the service name, with the single
						// start mode System and false as the fourth argument. A missing or empty
						// value adds nothing.
						if (!string.IsNullOrEmpty(ccSetServiceName))
						{
							list.Add(new ScService(ccSetServiceName, ScService.StartMode.System, dependWithErrorControlSk, false, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						}
						// SymELAM is considered only for SEP_12_1_2 to SEP_12_1_4. Other 12.1
						// releases never get it in this builder, even when OsType is above WIN_7.
						if (Supports2012)
						{
							list.Add(new ScService("SymELAM", ScService.StartMode.Boot, dependIgnoreErrorControlSk, false, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						}
					}

					List<string> dependFirewall = new List<string>();
					dependFirewall.Add("firewall");

					// Teefer2 is always added on this path and is given the firewall group list.
					// Its start mode is Manual when OsType is below WIN_8 and System otherwise.
					if (Supports2008)
					{
						list.Add(new ScService("Teefer2", ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, dependFirewall) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					}
					else
					{
						list.Add(new ScService("Teefer2", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, dependFirewall) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					}
				}
				catch
				{
					// Pass
				}

				// Worked total: SEP_12_1_6 on a 64-bit system with OsType below WIN_8 gets 16
				// entries. These are the 9 fixed entries plus SymEFASI, SysPlant, SyDvCtrl,
				// BHDrvx64, IDSXpa64, SymTDI and Teefer2. There is no registry read and no
				// SymELAM, because the release is outside SEP_12_1_2 to SEP_12_1_4.
				return list;
			}
		}

		/// <summary>
		/// Service list for 14.0 and beyond :)
		/// </summary>
		private static List<ScService> Sep14ForThisSystem
		{
			get
			{
				// Serves every release not mapped to the other two builders. It starts with seven
				// fixed entries, always including SymEFASI, then adds SysPlant and SyDvCtrl. It
				// has no NAVENG, NAVEX15, SNAC, SmcService, SymDS or SymEFA.
				List<ScService> list = new List<ScService>();
				int[] dependWithErrorControlSk = new int[] { 0 };
				int[] dependIgnoreErrorControlSk = new int[] { 0, 1077 };

				list.Add(new ScService("SRTSP", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SRTSPX", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SymEvent", ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SepMasterService", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SymIRON", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("eeCtrl", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SymEFASI", ScService.StartMode.Boot, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });

				List<string> dependGrp = new List<string>();
				dependGrp.Add("dcmain");
				list.Add(new ScService("SysPlant", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual | ScService.StartMode.Disabled, dependIgnoreErrorControlSk, false, true, true, dependGrp) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
				list.Add(new ScService("SyDvCtrl", ScService.StartMode.Manual, dependIgnoreErrorControlSk, false, true, true, dependGrp) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });

				// Determine SdSystem
				bool Supports64Bit = false;
				bool SupportsSvr4 = false;
				bool Supports2008 = false;
				// Computed exactly as Supports2012 is in the 12.1 builder: true for an OsType
				// above WIN_7.
				bool Supports8forward = false;
				string ccSetServiceName = null;
				try
				{
					using (Db db = App.Current.Sdb.OpenDb())
					{
						SdSystem sdSys = SdSystem.Lookup(db, App.Current.ExecutionDir);
						Supports64Bit = sdSys.Architecture == SdOs.OsArchitecture.Sixty_four_bit;
						SupportsSvr4 = sdSys.OsType < SdOs.OsType.WS_2008;
						Supports2008 = sdSys.OsType < SdOs.OsType.WIN_8;
						Supports8forward = sdSys.OsType > SdOs.OsType.WIN_7;

						// Unlike the 12.1 builder, the registry value is read for every release
						// that reaches this builder, so the additions below for the registry
						// service name and SymELAM do not depend on release.
						try
						{
							using (RegKey key = RegKey.Open("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\Common Client\\PathExpansionMap", SystemView.Sixty_four_bit))
							{
								ccSetServiceName = key.GetStringValue("CCSETSERVICENAME", "");
							}
						}
						catch
						{
							// pass
						}
					}

					List<string> dependAuthEndpoint = new List<string>();
					dependAuthEndpoint.Add("download");
					dependAuthEndpoint.Add("truscan");
					dependAuthEndpoint.Add("itpmain");

					if (Supports64Bit)
					{
						list.Add(new ScService("BHDrvx64", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						if (Supports2008)
						{
							list.Add(new ScService("IDSXpa64", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, dependAuthEndpoint) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						}
						else
						{
							list.Add(new ScService("IDSVia64", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, dependAuthEndpoint) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						}
					}
					else
					{
						list.Add(new ScService("BHDrvx86", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						if (Supports2008)
						{
							list.Add(new ScService("IDSXpx86", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, dependAuthEndpoint) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						}
						else
						{
							list.Add(new ScService("IDSVix86", ScService.StartMode.Boot | ScService.StartMode.System | ScService.StartMode.Auto | ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, dependAuthEndpoint) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
						}
					}

					if (Supports2008)
					{
						list.Add(new ScService("SymTDI", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					}
					else if (SupportsSvr4)
					{
						list.Add(new ScService("SymTDIv", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					}
					else
					{
						list.Add(new ScService("SYMNETS", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					}

					// CC should be installed, but if multiple CC instances are available,
					// the expansion map should have a key that defines which CC service (at
					// least in the case of SEP 12.1 RU2a). So, look it up, and, if it exists,
					// add that service to the list of required services.
					if(!string.IsNullOrEmpty(ccSetServiceName))
					{
						// Added whenever the registry returned a non-empty name. If the read
						// failed, ccSetServiceName is still null and this step is skipped.
						list.Add(new ScService(ccSetServiceName, ScService.StartMode.System, dependWithErrorControlSk, false, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					}
					// Here SymELAM depends only on OsType. It uses the second dependency array and
					// the Boot start mode.
					if(Supports8forward)
					{
						list.Add(new ScService("SymELAM", ScService.StartMode.Boot, dependIgnoreErrorControlSk, false, true, true, null) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					}

					List<string> dependFirewall = new List<string>();
					dependFirewall.Add("firewall");

					// Follows the same Teefer2 rule as the 12.1 builder, again with the firewall
					// group list.
					if(Supports2008)
					{
						list.Add(new ScService("Teefer2", ScService.StartMode.Manual, dependWithErrorControlSk, true, true, true, dependFirewall) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					}
					else
					{
						list.Add(new ScService("Teefer2", ScService.StartMode.System, dependWithErrorControlSk, true, true, true, dependFirewall) { StatusIfNotInstalled = SdRptTbl.StatusType.Warning });
					}
				}
				catch
				{
					// Pass			
				}

				// Worked total: a 64-bit system with OsType below WIN_8, not above WIN_7, and a
				// non-empty registry value gets 14 entries. These are the 9 base entries plus
				// BHDrvx64, IDSXpa64, SymTDI, the named service and Teefer2. If the system lookup
				// throws, only the 9 base entries remain.
				return list;
			}
		}

		#endregion Properties 
	}
}
