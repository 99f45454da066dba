/*
 * Restarts the machine by first enabling the shutdown privilege on the current process's access
 * token and then asking Windows to reboot. Reboot is the single entry point: it calls
 * AddTokenPrivilege, which looks up the privilege's identifier, opens the process token through
 * ProcessToken and enables the privilege on it. Only if that succeeds does it call ExitWindowsEx
 * with a reboot action and a planned reason code. If either step fails, the user sees a message
 * asking for a manual restart and the method returns false.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// Restarts the system after enabling the shutdown privilege.
	/// </summary>
    static class Rebooter
    {
		// http://www.codeproject.com/dotnet/sysreboot.asp
		#region API declare

		// constants for lookupprivilege
		private enum TokenPrivilege
		{
			/// <summary>
			/// Only the member's name matters: AddTokenPrivilege passes its ToString() text to
			/// LookupPrivilegeValue, so renaming it breaks the lookup, while the value 0 is never
			/// used.
			/// </summary>
			SeShutdownPrivilege = 0
		}

		// constants for privileges
		private enum TokenPrivilegeAttributes
		{
			Enabled = 0x00000002
		}

		// structures required to adjust the token privileges
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct TokenPrivileges
		{
			/// <summary>
			/// Pack = 1 keeps the struct at 16 bytes: a 4-byte count, then a 12-byte entry with
			/// Luid at offset 4. Without it, the Int64 would be aligned to 8 and padding would be
			/// inserted.
			/// </summary>
			public UInt32 PrivilegeCount;
			
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
			public LuidAndAttributes[] Privileges;

			/// <summary>
			/// Always builds a one-entry list, matching SizeConst = 1 on the marshalled array, so
			/// only one privilege can be changed per call.
			/// </summary>
			public TokenPrivileges(Int64 value, TokenPrivilegeAttributes attributes)
			{
				PrivilegeCount = 1;
				Privileges = new LuidAndAttributes[] { new LuidAndAttributes(value, attributes) };
			}
		}

		/// <summary>
		/// Mirrors the native pairing of a 64-bit privilege identifier with its attribute bits;
		/// Attributes holds the raw uint of the enum.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct LuidAndAttributes
		{
			public Int64 Luid;
			public UInt32 Attributes;

			public LuidAndAttributes(Int64 value, TokenPrivilegeAttributes attributes)
			{
				Luid = value;
				Attributes = (uint)attributes;
			}
		}
		#endregion

		#region Class declarations

		/// <summary>
		/// Owns one native token handle from construction until Dispose or finalization, whichever
		/// comes first.
		/// </summary>
		public class ProcessToken : IDisposable
		{
			#region Enumerations

			public enum Access : uint // http://msdn2.microsoft.com/en-usus/library/ms681952.aspx
			{
				AssignPrimary	= 0x00000001,
				Duplicate	    = 0x00000002,
				Impersonate     = 0x00000004,
				Query		    = 0x00000008,
				QuerySource     = 0x00000010,
				AdjustPrivileges = 0x00000020,
				AdjustGroups    = 0x00000040,
				AdjustDefault   = 0x00000080,
				AdjustSessionID = 0x00000100,

				StandardRightsRead		= 0x00020000,
				StandardRightsWrite		= 0x00020000,
				StandardRightsExecute	= 0x00020000,
				StandardRightsRequired	= 0x000F0000,

				/// <summary>
				/// Composite rights are ORs of the bits above; for example, AllAccess is 0x000F0000
				/// (StandardRightsRequired) plus 0x1FF, the nine specific bits from 0x001 to 0x100.
				/// </summary>
				AllAccess	= 0x000F01FF,
				Read		= 0x00020008,
				Write		= 0x000200E0,
				Execute		= 0x00020000
			}
			#endregion

			#region External methods

			[DllImport("advapi32.dll", SetLastError = true)]
			private static extern bool OpenProcessToken(IntPtr ProcessHandle,
				uint DesiredAccess, out IntPtr TokenHandle);

			[DllImport("kernel32.dll")]
			private static extern void CloseHandle(IntPtr handle);

			[DllImport("advapi32.dll", SetLastError = true)]
			private static extern bool AdjustTokenPrivileges(IntPtr TokenHandle,
				[MarshalAs(UnmanagedType.Bool)]bool DisableAllPrivileges,
				ref TokenPrivileges NewState, UInt32 BufferLength, IntPtr PreviousState, IntPtr ReturnLength);

			#endregion

			#region Private members

			/// <summary>
			/// Private so instances come only from Open, which guarantees the handle came from a
			/// successful OpenProcessToken.
			/// </summary>
			private ProcessToken(IntPtr TokenHandle)
			{
				this.Handle = TokenHandle;
			}

			/// <summary>
			/// Backstop for callers that skip Dispose; because Dispose zeroes Handle, running both
			/// closes the handle only once.
			/// </summary>
			~ProcessToken()
			{
				Dispose();
			}

			#endregion

			#region Public properties
			public IntPtr Handle { get; private set; }
			#endregion

			#region Public methods

			/// <summary>
			/// Idempotent: after the first call Handle is IntPtr.Zero, so later calls do nothing.
			/// </summary>
			public void Dispose()
			{
				if (Handle != IntPtr.Zero)
				{
					CloseHandle(Handle);
				}
				Handle = IntPtr.Zero;
			}

			/// <summary>
			/// Opens the access token of the given process with the requested access.
			/// </summary>
			/// <param name="ProcessHandle">Handle to an opened object generally from "OpenProcess" API</param>
			/// <param name="DesiredAccess">Bitmask to map out what this object can access</param>
			/// <returns>An instance of ProcessToken, or null if the token could not be opened.</returns>
			public static ProcessToken Open(IntPtr ProcessHandle, Access DesiredAccess)
			{
				// Callers must null-check the result; a using block on a null ProcessToken simply
				// skips Dispose.
				IntPtr hToken = IntPtr.Zero;

				if (OpenProcessToken(ProcessHandle, (uint)DesiredAccess, out hToken))
				{
					// good to go
					return new ProcessToken(hToken);
				}
				else
				{
					return null;
				}
			}

			/// <summary>
			/// With DisableAllPrivileges false, only the given privilege is enabled and the token's
			/// other privileges stay as they were. A BufferLength of 0 together with null
			/// PreviousState means the prior state is not returned.
			/// </summary>
			public bool AdjustTokenPrivileges(bool DisableAllPrivileges, Int64 PrivilegeValue,
				UInt32 BufferLength)
			{
				TokenPrivileges tkp = new TokenPrivileges(PrivilegeValue, TokenPrivilegeAttributes.Enabled);

				return AdjustTokenPrivileges(Handle, DisableAllPrivileges, ref tkp, BufferLength,
					IntPtr.Zero, IntPtr.Zero);
			}

			#endregion
		};

	    /// <summary>
	    /// LogOff is 0, so it cannot be tested with a bitwise check; the other values can be
	    /// combined, such as Reboot | Force = 0x06.
	    /// </summary>
	    [Flags]
	    public enum ExitWindowsAction
	    {
	         LogOff = 0x00,
	         Shutdown = 0x01,
	         Reboot = 0x02,
	         Force = 0x04,
	         PowerOff = 0x08,
	         ForceIfHung = 0x10,
	    }

	    [Flags]
	    public enum ExitWindowsReasonFlags : uint
	    {
	         UserDefined = 0x40000000,
	         Planned = 0x80000000
	    }

	    public enum ExitWindowsReasonMajor : uint
	    {
	         OtherIssue = 0x00000000,
	         HardwareIssue = 0x00010000,
	         OperatingSystemIssue = 0x00020000,
	         SoftwareIssue = 0x00030000,
	         ApplicationIssue = 0x00040000,
	         SystemFailure = 0x00050000,
	         PowerFailure = 0x00060000,
	         LegacyApi = 0x00070000,
	    }

	    public enum ExitWindowsReasonMinor : uint
	    {
	         Other = 0x00000000,
	         Maintenance = 0x00000001,
	         Installation = 0x00000002,
	         Upgrade = 0x00000003,
	         Reconfiguration = 0x00000004,
	         Hung = 0x00000005,
	         Unstable = 0x00000006,
	         Disk = 0x00000007,
	         Processor = 0x00000008,
	         NetworkCard = 0x00000009,
	         PowerSupply = 0x0000000a,
	         CordUnplugged = 0x0000000b,
	         Environment = 0x0000000c,
	         HardwareDriver = 0x0000000d,
	         OtherDriver = 0x0000000e,
	         Bluescreen = 0x0000000F,
	         ServicePack = 0x00000010,
	         Hotfix = 0x00000011,
	         SecurityFix = 0x00000012,
	         Security = 0x00000013,
	         NetworkConnectivity = 0x00000014,
	         WMI = 0x00000015,
	         ServicePackUninstall = 0x00000016,
	         HotfixUninstall = 0x00000017,
	         SecurityFixUninstall = 0x00000018,
	         MMC = 0x00000019,
	         TerminalServices = 0x00000020
	    }

	    /// <summary>
	    /// Each reason ORs a flag in the top bits, a major code in bits 16 to 23 and a minor code
	    /// in the low bits. For example, ApplicationUnresponsive = 0x00040000 | 0x5 = 0x00040005.
	    /// </summary>
	    public enum ExitWindowsReason : uint
	    {
	         ApplicationUnresponsive = 
				((uint)ExitWindowsReasonMajor.ApplicationIssue | (uint)ExitWindowsReasonMinor.Hung), 
			
			ApplicationUnstable = 
				((uint)ExitWindowsReasonMajor.ApplicationIssue | (uint)ExitWindowsReasonMinor.Unstable),
	         
			 LegacyApiShutdown = 
				((uint)ExitWindowsReasonMajor.LegacyApi),
	         
			 ApplicationMaintenance = 
				((uint)ExitWindowsReasonMajor.ApplicationIssue | (uint)ExitWindowsReasonMinor.Maintenance),
	         
			 HardwareInstallation = 
				((uint)ExitWindowsReasonMajor.HardwareIssue | (uint)ExitWindowsReasonMinor.Installation),
	         
			 HardwareMaintenance = 
				((uint)ExitWindowsReasonMajor.HardwareIssue | (uint)ExitWindowsReasonMinor.Maintenance),
	         
			 OSHotfix = 
				((uint)ExitWindowsReasonMajor.OperatingSystemIssue | (uint)ExitWindowsReasonMinor.Hotfix),
	         
			 OSReconfiguration = 
				((uint)ExitWindowsReasonMajor.OperatingSystemIssue | (uint)ExitWindowsReasonMinor.Reconfiguration),
	         
			 OSSecurityFix = 
				((uint)ExitWindowsReasonMajor.OperatingSystemIssue | (uint)ExitWindowsReasonMinor.SecurityFix),
	         
			 Other = 
				((uint)ExitWindowsReasonMajor.OtherIssue),
	         
			 SystemUnresponsive = 
				((uint)ExitWindowsReasonMajor.OtherIssue | (uint)ExitWindowsReasonMinor.Hung),
	         
			 PowerCordUnplugged = 
				((uint)ExitWindowsReasonMajor.PowerFailure | (uint)ExitWindowsReasonMinor.CordUnplugged),
	         
			 PowerOutage = 
				((uint)ExitWindowsReasonMajor.PowerFailure | (uint)ExitWindowsReasonMinor.Environment),
	         
			 StopError = 
				((uint)ExitWindowsReasonMajor.SystemFailure | (uint)ExitWindowsReasonMinor.Bluescreen),
	         
			 LossOfNetworkConnectivity = 
				((uint)ExitWindowsReasonMajor.SystemFailure | (uint)ExitWindowsReasonMinor.NetworkConnectivity),
	         
			 SecurityIssue = 
				((uint)ExitWindowsReasonMajor.SystemFailure | (uint)ExitWindowsReasonMinor.Security),
	         
			 /// <summary>
			 /// Planned sets bit 31; for example, PlannedOSSecurityFix used by Reboot is 0x80000000
			 /// | 0x00020000 | 0x12 = 0x80020012.
			 /// </summary>
			 PlannedApplicationInstallation = 
				((uint)ExitWindowsReasonFlags.Planned | (uint)ExitWindowsReasonMajor.ApplicationIssue | (uint)ExitWindowsReasonMinor.Installation),
	         
			 PlannedApplicationMaintenance = 
				((uint)ExitWindowsReasonFlags.Planned | (uint)ExitWindowsReasonMajor.ApplicationIssue | (uint)ExitWindowsReasonMinor.Maintenance),
	         
			 PlannedHardwareInstallation = 
				((uint)ExitWindowsReasonFlags.Planned | (uint)ExitWindowsReasonMajor.HardwareIssue | (uint)ExitWindowsReasonMinor.Installation),
	         
			 PlannedHardwareMaintenance = 
				((uint)ExitWindowsReasonFlags.Planned | (uint)ExitWindowsReasonMajor.HardwareIssue | (uint)ExitWindowsReasonMinor.Maintenance),
	         
			 PlannedOSHotfix = 
				((uint)ExitWindowsReasonFlags.Planned | (uint)ExitWindowsReasonMajor.OperatingSystemIssue | (uint)ExitWindowsReasonMinor.Hotfix),
	         
			 PlannedOSReconfiguration = 
				((uint)ExitWindowsReasonFlags.Planned | (uint)ExitWindowsReasonMajor.OperatingSystemIssue | (uint)ExitWindowsReasonMinor.Reconfiguration),
	         
			 PlannedOSSecurityFix = 
				((uint)ExitWindowsReasonFlags.Planned | (uint)ExitWindowsReasonMajor.OperatingSystemIssue | (uint)ExitWindowsReasonMinor.SecurityFix),
	         
			 PlannedOSServicePack = 
				((uint)ExitWindowsReasonFlags.Planned | (uint)ExitWindowsReasonMajor.OperatingSystemIssue | (uint)ExitWindowsReasonMinor.ServicePack),
	         
			 PlannedOSUpgrade = 
				((uint)ExitWindowsReasonFlags.Planned | (uint)ExitWindowsReasonMajor.OperatingSystemIssue | (uint)ExitWindowsReasonMinor.Upgrade),
	         
			 PlannedOther = 
				((uint)ExitWindowsReasonFlags.Planned | (uint)ExitWindowsReasonMajor.OtherIssue),
	    }
		#endregion

		#region static methods

		/// <summary>
		/// The enums are marshalled as 4-byte unsigned values to match the native flag and reason
		/// parameters.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)]
	    public static extern bool ExitWindowsEx(
	         [MarshalAs(UnmanagedType.U4)] ExitWindowsAction uFlags,
	         [MarshalAs(UnmanagedType.U4)] ExitWindowsReason dwReason
	         );

		/// <summary>
		/// Restarts the system, telling the user to restart manually on failure.
		/// </summary>
		/// <returns>True on success, else False</returns>
		static public bool Reboot()
		{
			// Requesting a reboot without the shutdown privilege enabled fails, so the privilege
			// step must come first.
			if (AddTokenPrivilege(TokenPrivilege.SeShutdownPrivilege))
			{
				// A true result means the reboot was started; ExitWindowsEx returns without
				// waiting for it to finish.
				if (ExitWindowsEx(ExitWindowsAction.Reboot, ExitWindowsReason.PlannedOSSecurityFix))
				{
					return true;
				}
			}

			// Reached when either the privilege step or ExitWindowsEx fails; the message uses the
			// shared application name.
			MessageBox.Show(Alvovio.Diag.Framework.Program.AppName + " was unable to restart the system.\r\nPlease restart manually.");

			return false;
		}

		[DllImport("advapi32.dll", SetLastError = true)]
		static extern bool LookupPrivilegeValue(string lpSystemName, string lpName,
			out Int64 lpLuid);

		[DllImport("kernel32.dll")]
		static extern IntPtr GetCurrentProcess();

		/// <summary>
		/// Adds privileges for the calling process. Retains any privileges already added
		/// by third parties and such.
		/// </summary>
		/// <param name="privilege_to_add">Privilege to add</param>
		/// <returns>True on success, false otherwise</returns>
		static bool AddTokenPrivilege(TokenPrivilege privilege_to_add)
		{
			Int64 luid;

			// Passing null as the system name looks up the identifier on the local machine.
			if (LookupPrivilegeValue(null, ((System.Enum)privilege_to_add).ToString(), out luid))
			{
				// good to go, let's get the process's token
				ProcessToken.Access accessRights = ProcessToken.Access.AdjustPrivileges | ProcessToken.Access.Query;
				
				// AdjustPrivileges is needed to enable the privilege and Query is requested with
				// it, giving 0x20 | 0x08 = 0x28; the using block closes the handle on every return
				// path.
				using (ProcessToken token = ProcessToken.Open(GetCurrentProcess(), accessRights))
				{
					if (token != null)
					{
						// try and set the shutdown privilege
						TokenPrivileges tkp = new TokenPrivileges(luid, TokenPrivilegeAttributes.Enabled);

						// The result of this call becomes the result of AddTokenPrivilege, so
						// Reboot only goes ahead when the adjustment call reports success.
						return token.AdjustTokenPrivileges(false, luid, 0);
					}
				}
			}

			// Also reached when the identifier lookup fails or the token cannot be opened.
			return false;
		}
		#endregion
	}
}
