/*
 * Sets or removes the SafeBoot element on one fixed BCD object through WMI, and checks whether
 * that object can be read at all.
 */
using System.Management;

namespace Alvovio.Diag.Os
{
	/// <summary>
	/// Interface to WMI BCD object.
	/// </summary>
	public class WmiBcd
	{
		public enum BootMode { Minimal = 0, Network = 1 }
		private const int SafeBoot = 0x25000080;
		private const int DefaultObject = 0x23000003;
		private readonly ManagementScope _Scope;
		private readonly ManagementPath _Path;

		public WmiBcd()
		{
			// The scope used for every call impersonates the caller and has privileges enabled.
			var _ConnectionOptions = new ConnectionOptions() { Impersonation = ImpersonationLevel.Impersonate, EnablePrivileges = true };
			_Scope = new ManagementScope(@"root\WMI", _ConnectionOptions);
			_Path = new ManagementPath(@"root\WMI:BcdObject.Id=""{fa926493-6f1c-4193-a414-58f0b2456d1e}"",StoreFilePath=""""");
		}

		public void EnableBootMode(BootMode bootMode)
		{
			var obj = new ManagementObject(_Scope, _Path, null);
			obj.InvokeMethod("SetIntegerElement", new object[] { SafeBoot, bootMode });
		}

		public void DisableBootMode()
		{
			var obj = new ManagementObject(_Scope, _Path, null);
			obj.InvokeMethod("DeleteElement", new object[] { SafeBoot });
		}

		public bool IsCapable()
		{
			try
			{
				var obj = new ManagementObject(_Scope, _Path, null);
				// Reading Id makes WMI fetch the object, so any connection or lookup failure lands
				// in the catch and is reported as false.
				object value = obj.GetPropertyValue("Id");
				return (value != null);
			}
			catch
			{
				return false;
			}
		}
	}
}
