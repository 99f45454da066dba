using System;
using System.Collections.Generic;
using System.ComponentModel;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Framework.Win
{
  /// <summary>
  /// An open registry key, read only. WritableRegKey adds writing. Dispose (or Close) releases the handle.
  /// </summary>
  public partial class RegKey : IDisposable
  {
    /// <summary>How a key seen in two views relates: the same key, split here, or split at an ancestor.</summary>
    public enum KeyCompareResult
    {
      NotAffected,
      Affected,
      ChildAffected,
    }

    protected IntPtr m_hkey;
    /// <summary>The view the key was actually opened in.</summary>
    protected SystemView m_view;

    internal RegKey (IntPtr hkey, RegPath path, SystemView apparent_view, SystemView actual_view)
    {
      m_hkey = hkey;
      Path = path;
      View = apparent_view;
      m_view = actual_view;
    }

    /// <summary>The path of the key.</summary>
    public RegPath Path { get; private set; }
    /// <summary>The view the caller asked for.</summary>
    public SystemView View { get; private set; }
    public string Name { get { return Path.Name; } }
    public string KeyPath { get { return Path.KeyPath; } }
    public RegHive Hive { get { return Path.Hive; } }
    public bool IsOpen { get { return m_hkey != IntPtr.Zero; } }
    internal IntPtr Handle { get { return m_hkey; } }

    /// <summary>The WOW64 flag that selects the registry view, none where the view is not a single one.</summary>
    internal static Registry.RegistrySam ViewAccess (SystemView view)
    {
      if (view == SystemView.Wow64)
        return Registry.RegistrySam.KEY_WOW64_32KEY;
      if (view.IsSingle())
        return Registry.RegistrySam.KEY_WOW64_64KEY;
      return 0;
    }

    /// <summary>Open the root of a hive.</summary>
    public static RegKey Open (RegHive hive, SystemView view)
    {
      if (!hive.IsValid())
        throw new ArgumentOutOfRangeException ("hive");
      return new RegKey (hive.ToHandle(), new RegPath (hive), view, view);
    }

    public static RegKey Open (RegHive hive, string key_path, SystemView view)
    {
      return Open (new RegPath (hive, key_path), view);
    }

    public static RegKey Open (string full_path, SystemView view = SystemView.Native)
    {
      return Open (new RegPath (full_path), view);
    }

    /// <summary>Open a key for reading.</summary>
    /// <returns>The open key, or null if it does not exist or cannot be read.</returns>
    public static RegKey Open (RegPath path, SystemView view)
    {
      RegKey key;
      WinError error;
      TryOpen (path, view, out key, out error);
      return key;
    }

    public static bool TryOpen (RegHive hive, SystemView view, out RegKey key)
    {
      key = hive.IsValid() ? Open (hive, view) : null;
      return key != null;
    }

    public static bool TryOpen (RegPath path, SystemView view, out RegKey key)
    {
      WinError error;
      return TryOpen (path, view, out key, out error);
    }

    public static bool TryOpen (string full_path, SystemView view, out RegKey key)
    {
      return TryOpen (new RegPath (full_path), view, out key);
    }

    public static bool TryOpen (RegPath path, SystemView view, out RegKey key, out WinError error)
    {
      key = null;
      error = WinError.ERROR_SUCCESS;
      if (path == null)
        throw new ArgumentNullException ("path");

      using (var root = Open (path.Hive, view))
      {
        if (path.IsHiveRoot)
        {
          key = Open (path.Hive, view);
          return true;
        }
        return root.TryOpenSubkey (path.KeyPath, out key, out error);
      }
    }

    public static bool Exists (RegPath path, SystemView view)
    {
      RegKey key;
      if (!TryOpen (path, view, out key))
        return false;
      key.Close();
      return true;
    }

    public static bool Exists (string full_path, SystemView view)
    {
      return Exists (new RegPath (full_path), view);
    }

    /// <summary>Read a value of a key; false if the key or the value is missing.</summary>
    public static bool TryGetValue (RegPath path, string value_name, SystemView view, out RegValue value)
    {
      value = null;
      RegKey key;
      if (!TryOpen (path, view, out key))
        return false;
      using (key)
        return key.TryGetValue (value_name, out value);
    }

    /// <summary>Read a value of a key; false if the key or the value is missing.</summary>
    public static bool TryGetValue (string full_path, string value_name, out RegValue value, SystemView view = SystemView.Native)
    {
      value = null;
      RegKey key;
      if (!TryOpen (new RegPath (full_path), view, out key))
        return false;
      using (key)
        return key.TryGetValue (value_name, out value);
    }

    /// <summary>Open a subkey for reading; null if it cannot be opened.</summary>
    public RegKey OpenSubkey (string relative_path)
    {
      RegKey key;
      WinError error;
      TryOpenSubkey (relative_path, out key, out error);
      return key;
    }

    public bool TryOpenSubkey (string relative_path, out RegKey key, out WinError error)
    {
      AssertOpen();
      key = null;
      IntPtr hkey;
      error = Registry.RegOpenKeyEx (m_hkey, relative_path, 0, Registry.RegistrySam.KEY_READ | ViewAccess (m_view), out hkey);
      if (error != WinError.ERROR_SUCCESS)
        return false;
      key = new RegKey (hkey, new RegPath (Path, relative_path), View, m_view);
      return true;
    }

    public WritableRegKey OpenSubkeyForWriting (string relative_path, WritableRegKey.DesiredAccess access)
    {
      WritableRegKey key;
      TryOpenSubkeyForWriting (relative_path, access, out key);
      return key;
    }

    public bool TryOpenSubkeyForWriting (string relative_path, WritableRegKey.DesiredAccess access, out WritableRegKey key)
    {
      AssertOpen();
      key = null;
      IntPtr hkey;
      var sam = (Registry.RegistrySam)access | Registry.RegistrySam.KEY_READ | ViewAccess (m_view);
      if (Registry.RegOpenKeyEx (m_hkey, relative_path, 0, sam, out hkey) != WinError.ERROR_SUCCESS)
        return false;
      key = new WritableRegKey (hkey, new RegPath (Path, relative_path), View, m_view);
      return true;
    }

    /// <summary>The names of the direct subkeys.</summary>
    public ICollection<string> SubkeyNames
    {
      get
      {
        AssertOpen();
        var names = new List<string>();
        string name;
        for (uint index = 0; Registry.RegEnumKeyEx (m_hkey, index, out name) == WinError.ERROR_SUCCESS; index++)
          names.Add (name);
        return names;
      }
    }

    /// <summary>The direct subkeys that can be opened; each is open and must be disposed.</summary>
    public IEnumerable<RegKey> Subkeys
    {
      get
      {
        foreach (string name in SubkeyNames)
        {
          RegKey key = OpenSubkey (name);
          if (key != null)
            yield return key;
        }
      }
    }

    /// <summary>The names of the values, "" for the default value.</summary>
    public ICollection<string> ValueNames
    {
      get
      {
        AssertOpen();
        var names = new List<string>();
        string name;
        for (uint index = 0; Registry.RegEnumValue (m_hkey, index, out name) == WinError.ERROR_SUCCESS; index++)
          names.Add (name);
        return names;
      }
    }

    public IEnumerable<RegValue> Values
    {
      get
      {
        foreach (string name in ValueNames)
        {
          RegValue value;
          if (TryGetValue (name, out value))
            yield return value;
        }
      }
    }

    /// <summary>Read a value; throws Win32Exception if it cannot be read.</summary>
    public RegValue GetValue (string name)
    {
      RegValue value;
      WinError error;
      if (!TryGetValue (name, out value, out error))
        throw new Win32Exception ((int)error);
      return value;
    }

    public bool TryGetValue (string name, out RegValue value)
    {
      WinError error;
      return TryGetValue (name, out value, out error);
    }

    public bool TryGetValue (string name, out RegValue value, out WinError error)
    {
      AssertOpen();
      value = null;
      RegValueKind kind;
      byte[] data;
      error = Registry.RegQueryValueEx (m_hkey, name, out kind, out data);
      if (error != WinError.ERROR_SUCCESS)
        return false;
      value = RegValue.Create (name, data, kind);
      return true;
    }

    public bool HasValue (string name)
    {
      RegValue value;
      return TryGetValue (name, out value);
    }

    /// <summary>Counts, class and last write time of the key.</summary>
    public Registry.RegKeyInfo Info
    {
      get
      {
        AssertOpen();
        Registry.RegKeyInfo info;
        WinError error = Registry.RegQueryInfoKey (m_hkey, out info);
        if (error != WinError.ERROR_SUCCESS)
          throw new Win32Exception ((int)error);
        return info;
      }
    }

    public DateTime LastModifiedTime
    {
      get { return FiletimeToDateTime (Info.time_modified); }
    }

    /// <summary>True where both handles show the same key: the same counts, sizes and last write time.</summary>
    public bool IsIdenticalTo (RegKey that)
    {
      return that != null && Info.Equals (that.Info);
    }

    /// <summary>Compare a key in one view with a key in another; throws Win32Exception if one cannot be opened.</summary>
    public static KeyCompareResult CompareKeys (RegPath path1, SystemView view1, RegPath path2, SystemView view2)
    {
      KeyCompareResult result;
      WinError error;
      if (!TryCompareKeys (path1, view1, path2, view2, out result, out error))
        throw new Win32Exception ((int)error);
      return result;
    }

    public static bool TryCompareKeys (RegPath path1, SystemView view1, RegPath path2, SystemView view2, out KeyCompareResult result)
    {
      WinError error;
      return TryCompareKeys (path1, view1, path2, view2, out result, out error);
    }

    private static bool TryCompareKeys (RegPath path1, SystemView view1, RegPath path2, SystemView view2,
                                        out KeyCompareResult result, out WinError error)
    {
      result = KeyCompareResult.NotAffected;
      RegKey key1, key2;
      if (!TryOpen (path1, view1, out key1, out error))
        return false;
      using (key1)
      {
        if (!TryOpen (path2, view2, out key2, out error))
          return false;
        using (key2)
        {
          if (key1.IsIdenticalTo (key2))
            return true;
        }
      }

      // The keys differ: the split is here if the parents are the same key, else higher up.
      if (path1.IsHiveRoot || path2.IsHiveRoot)
      {
        result = KeyCompareResult.Affected;
        return true;
      }
      KeyCompareResult parent;
      if (!TryCompareKeys (path1.Parent, view1, path2.Parent, view2, out parent, out error))
        return false;
      result = parent == KeyCompareResult.NotAffected ? KeyCompareResult.Affected : KeyCompareResult.ChildAffected;
      return true;
    }

    /// <summary>Read the target of a registry symbolic link, in NT syntax.</summary>
    /// <returns>False if the key is no link.</returns>
    public static bool TryGetSymlinkTarget (RegPath path, out string target)
    {
      target = null;
      IntPtr hkey;
      if (!TryOpenLink (path, out hkey))
        return false;
      try
      {
        RegValueKind kind;
        byte[] data;
        if (Registry.RegQueryValueEx (hkey, "SymbolicLinkValue", out kind, out data) != WinError.ERROR_SUCCESS
        ||  kind != RegValueKind.Link)
          return false;
        target = new RegLink ("SymbolicLinkValue", data).StringValue;
        return true;
      }
      finally
      {
        Registry.RegCloseKey (hkey);
      }
    }

    /// <summary>The last write time of the link key itself; throws Win32Exception if it cannot be opened.</summary>
    public static DateTime GetSymlinkModifiedTime (RegPath path)
    {
      IntPtr hkey;
      WinError error = OpenLink (path, out hkey);
      if (error != WinError.ERROR_SUCCESS)
        throw new Win32Exception ((int)error);
      using (var key = new RegKey (hkey, path, SystemView.Native, SystemView.Native))
        return key.LastModifiedTime;
    }

    private static bool TryOpenLink (RegPath path, out IntPtr hkey)
    {
      return OpenLink (path, out hkey) == WinError.ERROR_SUCCESS;
    }

    private static WinError OpenLink (RegPath path, out IntPtr hkey)
    {
      return Registry.RegOpenKeyEx (path.Hive.ToHandle(), path.KeyPath, (int)Registry.RegistryOptions.REG_OPTION_OPEN_LINK,
                                    Registry.RegistrySam.KEY_READ | Registry.RegistrySam.KEY_WOW64_64KEY, out hkey);
    }

    private static DateTime FiletimeToDateTime (System.Runtime.InteropServices.ComTypes.FILETIME ft)
    {
      long value = ((long)ft.dwHighDateTime << 32) | (uint)ft.dwLowDateTime;
      return value == 0 ? DateTime.MinValue : DateTime.FromFileTime (value);
    }

    protected void AssertOpen ()
    {
      if (m_hkey == IntPtr.Zero)
        throw new ObjectDisposedException ("RegKey", "The registry key is closed.");
    }

    /// <summary>Close the handle; hive roots are predefined handles and are not closed.</summary>
    public void Close ()
    {
      if (m_hkey != IntPtr.Zero && !Path.IsHiveRoot)
        Registry.RegCloseKey (m_hkey);
      m_hkey = IntPtr.Zero;
    }

    public void Dispose ()
    {
      Close();
    }

    public override string ToString ()
    {
      return Path.ToString();
    }
  }
}
