using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Framework.WinApi
{
	public static class Registry
	{
		/// <summary>The predefined registry key access rights.</summary>
		public enum RegistrySam
		{
			/// <summary> Required to query the values of a registry key. </summary>
			KEY_QUERY_VALUE = 0x00000001,
			/// <summary> Required to create, delete, or set a registry value.</summary>
			KEY_SET_VALUE = 0x00000002,
			/// <summary> Required to create a subkey of a registry key.</summary>
			KEY_CREATE_SUB_KEY = 0x00000004,
			/// <summary> Required to enumerate the subkeys of a registry key. </summary>
			KEY_ENUMERATE_SUB_KEYS = 0x00000008,
			/// <summary> Required to request change notifications for a registry key or for subkeys of a registry key.</summary>
			KEY_NOTIFY = 0x00000010,
			/// <summary> Reserved for system use. </summary>
			KEY_CREATE_LINK = 0x00000020,
			/// <summary> A 64 bit key is being accessed from a 32 bit process. </summary>
			KEY_WOW64_64KEY = 0x00000100,
			/// <summary> A 32 bit key is being accessed from a 64 bit process. </summary>
			KEY_WOW64_32KEY = 0x00000200,
			/// <summary> Required to delete the key.</summary>
			DELETE = 0x00010000,
			/// <summary> Required to query the security descriptor of the registry key, including the owner, but not the system access control list (SACL).</summary>
			READ_CONTROL = 0x00020000,
			/// <summary> Required to modify the discretionary access control list (DACL) of the registry key.</summary>
			WRITE_DAC = 0x00040000,
			/// <summary> Required to change the owner of the registry key.</summary>
			WRITE_OWNER = 0x00080000,
			/// <summary> Combines the KEY_CREATE_SUB_KEY, KEY_SET_VALUE, and STANDARD_RIGHTS_WRITE access rights.</summary>
			KEY_WRITE = 0x00020000 | KEY_CREATE_SUB_KEY | KEY_SET_VALUE,
			/// <summary> Equivalent to KEY_READ.</summary>
			KEY_EXECUTE = KEY_READ,
			/// <summary> Combines the KEY_QUERY_VALUE, KEY_ENUMERATE_SUB_KEYS, KEY_NOTIFY and STANDARD_RIGHTS_READ access rights.</summary>
			KEY_READ = 0x00020000 | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY,
			/// <summary> Combines all possible access rights.</summary>
			KEY_ALL_ACCESS = KEY_ENUMERATE_SUB_KEYS | KEY_QUERY_VALUE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY | KEY_CREATE_LINK | KEY_NOTIFY | 0x00020000 | 0x00040000 | 0x00080000 | 0x00010000,
		}

		/// <summary> Registry key open options. </summary>
		public enum RegistryOptions
		{
			/// <summary>The symbolic link is still a symbolic link after you open it and the target of the link is not opened.</summary>
			REG_OPTION_OPEN_LINK = 0x00000008, // Open symbolic link
		}

		/// <summary> Provides constants for well known registry hive keys. </summary>
		public static class HKEY
		{
			/// <summary> HKEY_CLASSES_ROOT </summary>
			public static readonly IntPtr CLASSES_ROOT = new IntPtr(0x80000000);

			/// <summary> HKEY_CURRENT_USER </summary>
			public static readonly IntPtr CURRENT_USER = new IntPtr(0x80000001);

			/// <summary> HKEY_LOCAL_MACHINE </summary>
			public static readonly IntPtr LOCAL_MACHINE = new IntPtr(0x80000002);

			/// <summary> HKEY_USERS </summary>
			public static readonly IntPtr USERS = new IntPtr(0x80000003);

			/// <summary> HKEY_PERFORMANCE_DATA </summary>
			public static readonly IntPtr PERFORMANCE_DATA = new IntPtr(0x80000004);

			/// <summary> HKEY_CURRENT_CONFIG </summary>
			public static readonly IntPtr CURRENT_CONFIG = new IntPtr(0x80000005);

			/// <summary> HKEY_DYN_DATA </summary>
			public static readonly IntPtr DYN_DATA = new IntPtr(0x80000006);

			/// <summary> HKEY_PERFORMANCE_TEXT </summary>
			public static readonly IntPtr PERFORMANCE_TEXT = new IntPtr(0x80000050);

			/// <summary> HKEY_PERFORMANCE_NLSTEXT </summary>
			public static readonly IntPtr PERFORMANCE_NLSTEXT = new IntPtr(0x80000060);
		}

		// This class encapsulates all possible information about a key.
		public class RegKeyInfo
		{
			public string class_name = "";
			public uint n_subkeys;
			public uint n_values;
			public uint max_subkey_len;
			public uint max_class_len;
			public uint max_value_name_len;
			public uint max_value_data_len;
			public uint size_security_descr;
			public System.Runtime.InteropServices.ComTypes.FILETIME time_modified;

			/// <summary>
			/// Throws NullReferenceException for a null argument; subclasses never compare equal
			/// because the exact type is required.
			/// </summary>
			public override bool Equals(object obj)
			{
				// Try to cast the object to compare to to the same class
				if (obj.GetType() == typeof(RegKeyInfo))
				{
					RegKeyInfo o = (RegKeyInfo)obj;
					// Return whether all fields are equal
					return (this.class_name == o.class_name &&
						this.n_subkeys == o.n_subkeys &&
						this.n_values == o.n_values &&
						this.max_subkey_len == o.max_subkey_len &&
						this.max_class_len == o.max_class_len &&
						this.max_value_name_len == o.max_value_name_len &&
						this.max_value_data_len == o.max_value_data_len &&
						this.size_security_descr == o.size_security_descr &&
						this.time_modified.Equals(o.time_modified));
				}
				else
					return false;
			}

			public override int GetHashCode()
			{
				// Unchecked addition may wrap; that only changes the hash, which stays consistent
				// with Equals.
				int hash = (int)(this.n_subkeys + this.n_values +
					this.max_subkey_len + this.max_class_len +
					this.max_value_name_len + this.max_value_data_len +
					this.size_security_descr);
				hash ^= this.time_modified.GetHashCode();
				// A null class_name is skipped here, matching Equals, which compares class names
				// with ==.
				if (this.class_name != null)
					hash ^= this.class_name.GetHashCode();
				return hash;
			}
		}

		private class _Internals
		{
			// Enumerates the subkeys of the specified open registry key
			[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.U4)]
			public static extern WinError RegEnumKeyEx(
				IntPtr hkey,
				uint index,
				StringBuilder lpName,
				ref uint lpcbName,
				IntPtr reserved,
				IntPtr lpClass,
				IntPtr lpcbClass,
				out System.Runtime.InteropServices.ComTypes.FILETIME lpftLastWriteTime);

			// Enumerates the values for the specified open registry key
			[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.U4)]
			public static extern WinError RegEnumValue(
				IntPtr hkey,
				uint index,
				StringBuilder lpName,
				ref uint lpcbName,
				IntPtr reserved,
				IntPtr lpType,
				IntPtr lpData,
				IntPtr lpcbData);

			// Retrieves the type and data for the specified value name associated
			// with an open registry key
			[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.U4)]
			public static extern WinError RegQueryValueEx(
				IntPtr hkey,
				string lpValueName,
				IntPtr reserved,
				out uint lpType,
				[MarshalAs(UnmanagedType.LPArray)] byte[] lpData,
				ref uint lpcbData);

			// Retrieves information about the specified registry key
			[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.U4)]
			public static extern WinError RegQueryInfoKey(
				IntPtr hkey,
				StringBuilder lpClass,
				ref uint lpcClass,
				IntPtr lpReserved,
				out uint lpcSubKeys,
				out uint lpcMaxSubkeyLen,
				out uint lpcMaxClassLen,
				out uint lpcValues,
				out uint lpcMaxvalueNameLen,
				out uint lpcMaxvalueLen,
				out uint lpcbSecurityDescriptor,
				out System.Runtime.InteropServices.ComTypes.FILETIME lpftLastWriteTime);

			// Creates the specified registry key.
			// If the key already exists, the function opens it.
			[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.U4)]
			public static extern WinError RegCreateKeyEx(
				IntPtr hKey,
				string lpSubKey,
				uint Reserved,
				IntPtr lpClass,
				int dwOptions,
				[MarshalAs(UnmanagedType.U4)]RegistrySam samDesired,
				IntPtr lpSecurityAttributes,
				out IntPtr phkResult,
				out uint lpdwDisposition);

			// Deletes a subkey and its values (optional) from the specified platform-specific view of the registry.
			[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
			public static extern WinError RegDeleteKeyEx(
				IntPtr hKey,
				string lpSubKey,
				[MarshalAs(UnmanagedType.U4)]RegistrySam samDesired,
				uint dwReserved);

			// Sets the data and type of a specified value under a registry key
			[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
			public static extern WinError RegSetValueEx(
				IntPtr hKey,
				string lpValueName,
				uint Reserved,
				[MarshalAs(UnmanagedType.U4)]RegValueKind dwType,
				byte[] lpData,
				uint cbData);
		}

		// Closes an open registry key
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U4)]
		public static extern WinError RegCloseKey(IntPtr hKey);

		// Opens the specified registry key. You need to call RegCloseKey to close
		// the key when done.
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U4)]
		public static extern WinError RegOpenKeyEx(
			IntPtr hKey,
			string subKey,
			int ulOptions,
			[MarshalAs(UnmanagedType.U4)]RegistrySam samDesired,
			out IntPtr hkResult);

		// Deletes a value for a registry key
		[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
		public static extern WinError RegDeleteValue(IntPtr hKey, string lpValueName);

		// Deletes a registry key
		[DllImport("ntdll.dll")]
		public static extern IntPtr NtDeleteKey(IntPtr KeyHandle);

		public static WinError RegEnumKeyEx(IntPtr hkey, uint index, out string name)
		{
			name = "";
			IntPtr ignored = IntPtr.Zero;

			// First find out necessary size of 'name'
			RegKeyInfo info;
			// A full key query is made on every call just to size the name buffer; the overload
			// that takes a RegKeyInfo skips it when enumerating many subkeys.
			WinError result = RegQueryInfoKey(hkey, out info);
			if (result == WinError.ERROR_SUCCESS)
			{
				// The reported maximum subkey length excludes the terminating null, so one more
				// character is reserved before the buffer is allocated.
				info.max_subkey_len++;
				StringBuilder sb = new StringBuilder((int)info.max_subkey_len);
				// On input the size is the buffer capacity in characters; on return it holds the
				// name length without the null.
				result = _Internals.RegEnumKeyEx(hkey, index, sb, ref info.max_subkey_len, ignored, ignored, ignored, out System.Runtime.InteropServices.ComTypes.FILETIME temp);
				if (result == WinError.ERROR_SUCCESS)
				{
					name = sb.ToString();
				}
			}
			return result;
		}

		public static WinError RegEnumKeyEx(IntPtr hkey, uint index, RegKeyInfo info, out string name)
		{
			name = "";
			IntPtr ignored = IntPtr.Zero;

			// The caller's info must come from the same key, or a longer subkey name fails with
			// ERROR_MORE_DATA. Size is a local copy so the caller's info stays unchanged.
			uint size = info.max_subkey_len + 1;
			StringBuilder sb = new StringBuilder((int)size);

			WinError result = _Internals.RegEnumKeyEx(hkey, index, sb, ref size, ignored, ignored, ignored, out System.Runtime.InteropServices.ComTypes.FILETIME temp);
			if (result == WinError.ERROR_SUCCESS)
			{
				name = sb.ToString();
			}
			return result;
		}

		public static WinError RegQueryInfoKey(IntPtr hkey, out RegKeyInfo info)
		{
			info = new RegKeyInfo();

			// The class-name buffer is never copied back, so class_name stays empty and
			// max_class_len carries only its length.
			WinError result;
			uint MAX_DETECT_SIZE = 1024;
			StringBuilder max_class_name = new StringBuilder((int)MAX_DETECT_SIZE);
			uint max_class_name_size = MAX_DETECT_SIZE;
			// Only the class name can overflow its buffer; the loop doubles the size each time,
			// 1024, 2048, 4096, until the class fits.
			while ((result = _Internals.RegQueryInfoKey(hkey,
				max_class_name, ref max_class_name_size, IntPtr.Zero,
				out info.n_subkeys, out info.max_subkey_len,
				out info.max_class_len, out info.n_values,
				out info.max_value_name_len, out info.max_value_data_len,
				out info.size_security_descr, out info.time_modified)) == WinError.ERROR_MORE_DATA)
			{
				// Buffer was too small, grow and retry
				MAX_DETECT_SIZE = MAX_DETECT_SIZE * 2;
				max_class_name = new StringBuilder((int)MAX_DETECT_SIZE);
				// The in/out size was overwritten by the failed call and must be reset to the new
				// capacity before retrying.
				max_class_name_size = MAX_DETECT_SIZE;
			}

			// On any failure the caller gets null rather than a half-filled RegKeyInfo.
			if (result != WinError.ERROR_SUCCESS)
				info = null;

			return result;
		}

		public static WinError RegEnumValue(IntPtr hkey, uint index, out string name)
		{
			name = "";
			IntPtr ignored = IntPtr.Zero;

			// First find out necessary size of 'name'
			RegKeyInfo info;
			WinError result = RegQueryInfoKey(hkey, out info);
			// An index past the value count is answered without calling the native enumerator,
			// with the same code the native call gives at the end.
			if (result == WinError.ERROR_SUCCESS && index >= info.n_values)
				return WinError.ERROR_NO_MORE_ITEMS;

			if (result == WinError.ERROR_SUCCESS)
			{
				// One more character for the terminating null, as with subkey names.
				info.max_value_name_len++;
				StringBuilder sb = new StringBuilder((int)info.max_value_name_len);
				result = _Internals.RegEnumValue(hkey, index, sb, ref info.max_value_name_len,
					ignored, ignored, ignored, ignored);
				if (result == WinError.ERROR_SUCCESS)
				{
					name = sb.ToString();
				}
			}
			return result;
		}

		public static WinError RegQueryValueEx(IntPtr hkey, string name, out RegValueKind type, out byte[] data)
		{
			data = null;
			uint size = 0;
			uint type_as_int;
			// The first call passes no buffer, so only the type and the needed byte size come
			// back; the second call fills a buffer of exactly that size.
			WinError result = _Internals.RegQueryValueEx(hkey, name, IntPtr.Zero,
				out type_as_int, null, ref size);
			// If the size probe fails, data stays null, yet type is still set from whatever the
			// probe returned.
			if (result == WinError.ERROR_SUCCESS)
			{
				data = new byte[size];
				result = _Internals.RegQueryValueEx(hkey, name, IntPtr.Zero,
					out type_as_int, data, ref size);
			}
			// The kind is cast without checking, so unknown native types pass through as raw
			// numbers.
			type = (RegValueKind)type_as_int;
			return result;
		}

		public static WinError RegDeleteKeyEx(
			IntPtr hkey,
			string subkey_name,
			RegistrySam samDesired)
		{
			// Only the WOW64 view flags in samDesired decide which registry view the key is
			// deleted from; the reserved argument must be zero.
			return _Internals.RegDeleteKeyEx(hkey, subkey_name, samDesired, 0);
		}

		public static WinError RegSetValueEx(
			IntPtr hkey,
			string value_name,
			RegValueKind type,
			byte[] data)
		{
			// Use binary instead so that the dates are handled as part of the registry
			// Failing to do this means we cannot load the MM into regedit for example
			// and others that parse the hive.
			if (type == RegValueKind.BinaryDate)
			{
				// Data must not be null; its length is taken directly.
				return _Internals.RegSetValueEx(hkey, value_name, 0, RegValueKind.Binary, data, (uint)data.Length);
			}
			else
			{
				return _Internals.RegSetValueEx(hkey, value_name, 0, type, data, (uint)data.Length);
			}

		}

		public static WinError RegSetValueEx(
			IntPtr hkey,
			string value_name,
			byte[] data)
		{
			return RegSetValueEx(hkey,value_name,RegValueKind.Binary,data);
		}


		public static WinError RegSetValueEx(
			IntPtr hkey,
			string value_name,
			uint value)
		{
			// BitConverter uses machine byte order, little-endian on Windows, as REG_DWORD
			// expects; for example 1 gives 01 00 00 00.
			return RegSetValueEx(hkey, value_name, RegValueKind.Dword, BitConverter.GetBytes(value));
		}

		public static WinError RegSetValueEx(
			IntPtr hkey,
			string value_name,
			ulong value)
		{
			return RegSetValueEx(hkey, value_name, RegValueKind.Qword, BitConverter.GetBytes(value));
		}

		public static WinError RegSetValueEx(
			IntPtr hkey,
			string value_name,
			string value)
		{
			// REG_SZ data must include its terminating null, so "ab" becomes six UTF-16 bytes.
			return RegSetValueEx(hkey, value_name, RegValueKind.String,
				new UnicodeEncoding().GetBytes(value + '\0'));
		}

		public static WinError RegSetValueEx(
			IntPtr hkey,
			string value_name,
			string[] values)
		{
			// Null, empty arrays and empty items are rejected, because an empty string inside
			// REG_MULTI_SZ would read as the terminating empty entry.
			if (values == null)
				throw new System.ArgumentNullException("values");
			if (values.Length < 1)
				throw new System.ArgumentException("No value to set.", "values");
			string s = "";
			foreach (string item in values)
			{
				if (string.IsNullOrEmpty(item))
					throw new System.ArgumentException("Value strings cannot be empty.", "values");
				s += item + '\0';
			}
			// Each item ends with a null and one more closes the list; {"a","b"} becomes
			// "a\0b\0\0", twelve bytes.
			return RegSetValueEx(hkey, value_name, RegValueKind.MultiString,
				new UnicodeEncoding().GetBytes(s + '\0'));
		}

		public static WinError RegCreateKeyEx(
			IntPtr hkey,
			string subkeyName,
			RegistrySam samDesired,
			out IntPtr phkResult)
		{
			uint lpDisposition;
			// The disposition, created or opened, is discarded; the returned handle must be closed
			// with RegCloseKey.
			return _Internals.RegCreateKeyEx(hkey, subkeyName, 0, IntPtr.Zero, 0, samDesired, IntPtr.Zero, out phkResult, out lpDisposition);
		}
	}
}
