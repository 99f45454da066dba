namespace Alvovio.Diag.Framework {
	public partial class SdOs {
		public enum OsType {
			// the ends of the EPClient UAC check's range (Vista to Windows 8)
			Winnt_Vista_SP1 = WinVista, Winnt_8_X86_SP1 = Win8Client,
			Unknown = 0,
			Win95 = 1,
			Win98 = 2,
			Win98SE = 3,
			WinMe = 4,
			NT351 = 5,
			NT40 = 6,
			NT2000 = 7,
			WinXP = 8,
			Win2003 = 9,
			Win2003_SBS = 10,
			Win2003R2 = 11,
			Win2003R2_SBS = 12,
			WinVista = 13,
			Win2008 = 14,
			Win2008_SBS = 15,
			Win7 = 16,
			Win2008R2 = 17,
			Win2008R2_SBS = 18,
			Win2008R2_SBS2011 = 19,
			Win8Client = 20,
			Win2012 = 21,
			Win81 = 22,
			Win2012R2 = 23,
			Win10 = 24,
			Win10Server = 25,
			Win2016 = 26,
			// the storage server editions ScSdSystem tells apart by the edition id
			Storage2003EditionStandard = 27, Storage2003R2EditionStandard = 28, Storage2008EditionStandard = 29, Storage2008R2EditionStandard = 30,
			// names the Windows collectors (042) use for the same values
			Undefined = Unknown, Windows95 = Win95, Windows98 = Win98, Windows98SE = Win98SE, WindowsMe = WinMe,
			NT351Workstation = NT351, NTWorkstation = NT40, ErsgNt = NT40, WS2000 = NT2000, WinXp = WinXP, ErsgXp = WinXP,
			WS2003Standard = Win2003, WS2003R2 = Win2003R2, WindowsVista = WinVista, WS2008 = Win2008, Server2008 = Win2008,
			Windows7 = Win7, WS2008R2 = Win2008R2, Server2008R2 = Win2008R2, WS2011SmallBusinessServer = Win2008R2_SBS2011,
			Windows8 = Win8Client, Server2012 = Win2012, Windows81 = Win81, Server2012R2 = Win2012R2, Windows10 = Win10, Server2016 = Win2016,
			// 038's reports' names
			Wxp = WinXP, W2K3 = Win2003, W2K3x64 = Win2003, windows2000_x86 = NT2000,
			// names the Selsarex and EPMP reports use
			WindowsXP = WinXP, WindowsXP64 = WinXP, Vista6x86 = WinVista, Vista6x64 = WinVista,
			WXP32Bit = WinXP, WXP64Bit = WinXP, Win32O = NT2000, Windows2003 = Win2003, Windows2008 = Win2008, Windows2012 = Win2012, Windows2016 = Win2016,
			W2K8R2O = Win2008R2, W2K8R2S = Win2008R2, W2K12S = Win2012, W2K12R2O = Win2012R2, W2K12R2S = Win2012R2, W2K16O = Win2016, W2K16S = Win2016,
			W10Server32Bit = Win10Server, W10Server64Bit = Win10Server, Win2019Server = 31, // 2019: a value of its own, after the storage editions

			/// <summary>
			/// Operating system families start at separate hundreds, so Windows values stay below
			/// 100.
			/// </summary>
			OsX = 100,

			/// <summary>AIX, a family of its own (RHC_VSSWriterStatus finds no VSS there).</summary>
			Aix = 300,

			/// <summary>
			/// Members after Linux take no explicit values and number on from 200, so Rhel21 is 201
			/// and Rhel72 is 234. Inserting a member here shifts every later value.
			/// </summary>
			Linux = 200,
			Rhel21,
			Rhel30,
			Rhel31,
			Rhel32,
			Rhel33,
			Rhel34,
			Rhel35,
			Rhel40,
			Rhel41,
			Rhel42,
			Rhel43,
			Rhel44,
			Rhel45,
			Rhel50,
			Rhel51,
			Rhel52,
			Rhel53,
			Rhel54,
			Rhel55,
			Rhel56,
			Rhel57,
			Rhel58,
			Rhel59,
			Rhel510,
			Rhel60,
			Rhel61,
			Rhel62,
			Rhel63,
			Rhel64,
			Rhel65,
			Rhel66,
			Rhel67,
			Rhel70,
			Rhel71,
			Rhel72,
			// the SSR system requirements' names
			Win8 = Win8Client, Win8_1 = Win81, Win2008_2 = Win2008R2, Win2012_2 = Win2012R2,
			// the NBU reports' names
			Vista = WinVista, WinServ2008 = Win2008, WindowsServer2003 = Win2003, WindowsServer2008 = Win2008,
			WindowsServer2008R2 = Win2008R2, Windows2008_R2 = Win2008R2, WindowsServer2012 = Win2012,
			// the BackupExec install requirements' names
			Client32_XP = WinXP, Client32_Vista = WinVista, Client64_Vista = WinVista, Client32_Win7 = Win7, Client64_Win7 = Win7,
			Client32_Win8 = Win8Client, Client64_Win8 = Win8Client, Server32_2008 = Win2008, Server64_2008 = Win2008,
			// names EPConsole's reports use
			Windows2000 = NT2000, Windows2008R2 = Win2008R2, Xp = WinXP, Wi10_64 = Win10,
			// PELVEZO's install requirements
			WinServer2003 = Win2003, WinServer2008 = Win2008, WinServer2008R2 = Win2008R2, WinServer2012 = Win2012, WinServer2012R2 = Win2012R2, WinServer2016 = Win2016,
			WinSrv2008 = Win2008, WinSrv2012 = Win2012, WinSrv2012R2 = Win2012R2,
			WinSrv2008r2Xx64 = Win2008R2, WinSrv2012Xx64 = Win2012, WinSrv2012R2Xx64 = Win2012R2,
			// the EPClient reports' names (service packs and 64-bit editions are the same OS value)
			Vista_SP1 = WinVista,
			Vista_SP2 = WinVista,
			Vista_SP3 = WinVista,
			Win7_SP1 = Win7,
			Win7_64 = Win7,
			Win7Server = Win2008R2,
			Server2008_R2 = Win2008R2,
			Server2008_R2_SP1 = Win2008R2,
			Win8_64 = Win8Client,
			Win8Server = Win2012,
			Win8_1_64 = Win81,
			Server2003 = Win2003,
			Server2003_64bit = Win2003,
			WindowsXP_64bit = WinXP,
			WS_2008 = Win2008,
			WIN_7 = Win7,
			WIN_8 = Win8Client,
		}

		public enum OsArchitecture {
			/// <summary>
			/// The values are the bit widths rather than a sequence, so casting the enum to int
			/// gives 32 or 64.
			/// </summary>
			Win32 = 32,
			Win64 = 64,
			// other names callers use for the same two values
			x86 = Win32, x32 = Win32, X86 = Win32, _32 = Win32,
			x64 = Win64, X64 = Win64, _64 = Win64, W64 = Win64,
			ArchitecturX86 = Win32, Bits32 = Win32, ArchitecturX64 = Win64, Bits64 = Win64, AMD64 = Win64, x86_32 = Win32,
			Sixty_four_bit = Win64,
			// the NBU reports' names
			Os32 = Win32, Os64 = Win64,
		}

		public enum OsPlatformType {
			Workstation = 0,
			Server = 1,
			// names callers use
			Client = Workstation,
			Other = 2,
		}

		/// <summary>
		/// No explicit values are set, so members number from 0 in the order listed and reordering
		/// changes the stored numbers.
		/// </summary>
		public enum EditionType {
			Business,
			Core,
			DataCenter,
			Embedded,
			Enterprise,
			Essentials,
			Home,
			HomeBasic,
			HomePremium,
			Professional,
			Premium,
			Standard,
			Starter,
			Storage,
			Ultimate,
			Web
		}
	}
}
