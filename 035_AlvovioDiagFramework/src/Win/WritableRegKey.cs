using System;
using System.Collections.Generic;
using System.ComponentModel;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win
{
  /// <summary>
  /// Represents a registry key that may be opened for both reading and writing.
  /// </summary>
  public class WritableRegKey : RegKey
  {
    /// <summary>
    /// Several of these masks combine more than one registry access bit, so they can overlap. Test
    /// them as whole masks, not as single bits.
    /// </summary>
    [Flags]
    public enum DesiredAccess : int
    {
      // the names the Selsarex autofixes open their keys with
      AllAccess         = Full, AllPermissions = Full,
      CreateValue       = 0x0003,
      CreateSubkey      = 0x002C,
      ListSubkeys       = 0x0009,
      Delete            = 0x10000,
      SetPermissions    = 0x60000,
      SetOwner          = 0xA0000,
      Write             = CreateValue | CreateSubkey,
      // the name the EPClient debug switch uses
      Write_and_EnumKeySubKeys = Write | ListSubkeys,

      Full              = 0xF003F,
      ReadKey           = 0x20019, SetValue = 0x0002, DeleteKey = Delete,
    }

    internal WritableRegKey (IntPtr hkey, RegPath path,
                       SystemView apparent_view, SystemView actual_view)
      : base (hkey, path, apparent_view, actual_view)
    {}

    /// <summary>Open a registry key.</summary>
    /// <param name="hive">The hive that contains the key.</param>
    /// <param name="key_path">The path, rooted in the given hive, to the key.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <param name="access">The access requested.</param>
    /// <param name="create_if_not_exist">
    /// True to create the key and all its parents if the key does not exist.
    /// </param>
    /// <returns>The open key, or null if the key could not be opened.</returns>
    public static WritableRegKey Open (RegHive hive, string key_path,
                                       SystemView view,
                                       DesiredAccess access = DesiredAccess.Full,
                                       bool create_if_not_exist = false)
    {
      return Open (new RegPath (hive, key_path), view, access,
                   create_if_not_exist);
    }

    /// <summary>Open a registry key.</summary>
    /// <param name="full_path">The full path to the key.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <param name="access">The access requested.</param>
    /// <param name="create_if_not_exist">
    /// True to create the key and all its parents if the key does not exist.
    /// </param>
    /// <returns>The open key, or null if the key could not be opened.</returns>
    public static WritableRegKey Open (string full_path, SystemView view,
                                       DesiredAccess access = DesiredAccess.Full,
                                       bool create_if_not_exist = false)
    {
      return Open (new RegPath (full_path), view, access, create_if_not_exist);
    }

    /// <summary>Open a registry key.</summary>
    /// <param name="path">The path to the key.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <param name="access">The access requested.</param>
    /// <param name="create_if_not_exist">
    /// True to create the key and all its parents if the key does not exist.
    /// </param>
    /// <returns>The open key, or null if the key could not be opened.</returns>
    public static WritableRegKey Open (RegPath path, SystemView view,
                                       DesiredAccess access = DesiredAccess.Full,
                                       bool create_if_not_exist = false)
    {
      if (path == null)
        throw new ArgumentNullException("path");
      if (path.KeyPath == "")
        throw new ArgumentException("Key path cannot be empty.  Use RegKey.Open() instead.", "path");

      // The root handle is disposed when this block ends. Any key returned is a separate handle
      // that the caller must dispose.
      using (var root = RegKey.Open (path.Hive, view))
      {
        WritableRegKey retval = root.OpenSubkeyForWriting (path.KeyPath, access);

        // When the open fails and creation was not requested, the caller gets null.
        if (retval != null || !create_if_not_exist)
          return retval;

        // Walk up until an ancestor opens for subkey creation, pushing each missing name on the
        // way. For A\B\C where only A exists, the stack holds C then B, and B is created before C.
        Stack<string> stack = new Stack<string>();

        WritableRegKey parent = null;
        while (parent == null && path.KeyPath != "")
        {
          stack.Push (path.KeyName);
          path = path.Parent;
          parent = root.OpenSubkeyForWriting (path.KeyPath, DesiredAccess.CreateSubkey);
        }

        // The walk ends at the hive root. If no ancestor could be opened, nothing is created.
        if (parent == null)
          return null;

        // Each intermediate handle is closed as soon as its child exists, so only the deepest key
        // stays open. Created keys come from TryCreateSubkey with full access, whatever access was
        // requested.
        retval = null;
        while (stack.Count > 0)
        {
          // CreateSubkey throws Win32Exception on failure, and any ancestors already created stay
          // in place.
          retval = parent.CreateSubkey (stack.Pop());
          parent.Close();
          parent = retval;
        }
        return retval;
      }
    }

    /// <summary>Attempt to open a registry key.</summary>
    /// <param name="path">The path to the key.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <param name="access">The access requested.</param>
    /// <param name="key">
    /// The open key if successful, or null if the method returns false.
    /// </param>
    /// <returns>True if the key could be open, or false on failure.</returns>
    public static bool TryOpen (RegPath path, SystemView view, DesiredAccess access, out WritableRegKey key)
    {
      key = null;

      if (path == null)
        return false;
      if (path.KeyPath == "")
        return false;
      // Views that are not a single view and invalid hives give false before anything is opened.
      if (!view.IsSingle())
        return false;
      if (!path.Hive.IsValid())
        return false;

      using (var root = RegKey.Open (path.Hive, view))
      {
        return root.TryOpenSubkeyForWriting (path.KeyPath, access, out key);
      }
    }

    /// <summary>
    /// Create a directly subordinate child key.
    /// </summary>
    /// <param name="name">The name of child key to create.</param>
    /// <returns>The newly created child key.</returns>
    public WritableRegKey CreateSubkey (string name)
    {
      AssertOpen();

      // A subkey name must be exactly one non-empty path segment, so a backslash is rejected.
      if (String.IsNullOrEmpty (name) || name.Contains ("\\"))
        throw new ArgumentException ("Invalid subkey name: " + name, "name");

      WritableRegKey key;
      WinError error;
      if (!TryCreateSubkey (name, out key, out error))
        throw new Win32Exception ((int)error);

      return key;
    }

    /// <summary>
    /// Attempt to create a child key.
    /// </summary>
    /// <param name="name">The name of the child key to create.</param>
    /// <param name="key">A reference to the created key on success.</param>
    /// <returns>True if the key was created, otherwise false.</returns>
    public bool TryCreateSubkey (string name, out WritableRegKey key)
    {
      key = null;
      // Unlike CreateSubkey, a closed key or a bad name returns false instead of throwing, and the
      // Win32 error is discarded.
      if (m_hkey == IntPtr.Zero)
        return false;

      if (String.IsNullOrEmpty (name) || name.Contains ("\\"))
        return false;

      WinError error;
      return TryCreateSubkey (name, out key, out error);
    }

    private bool TryCreateSubkey (string name, out WritableRegKey key, out WinError result)
    {
      IntPtr new_hkey = IntPtr.Zero;
      // RegCreateKeyEx also opens the key when it already exists, so that case counts as success.
      result = Registry.RegCreateKeyEx (m_hkey, name, Registry.RegistrySam.KEY_ALL_ACCESS, out new_hkey);

      if (result != WinError.ERROR_SUCCESS)
      {
        key = null;
        return false;
      }

      // The child keeps both the apparent view and the actual view of this key.
      key = new WritableRegKey (new_hkey, new RegPath (Path, name), View, m_view);
      return true;
    }

    /// <summary>
    /// Create a registry key.
    /// </summary>
    /// <param name="hive">The hive to create the key in.</param>
    /// <param name="key_path">The path to the key to create.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <returns>
    /// The newly created key or null if the key was not created.
    /// </returns>
    public static WritableRegKey CreateKey (RegHive hive, string key_path, SystemView view)
    {
      return CreateKey (new RegPath (hive, key_path), view);
    }

    /// <summary>
    /// Create a registry key.
    /// </summary>
    /// <param name="full_path">The full path to the key to create.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <returns>
    /// The newly created key or null if the key was not created.
    /// </returns>
    public static WritableRegKey CreateKey (string full_path, SystemView view)
    {
      return CreateKey (new RegPath (full_path), view);
    }

    /// <summary>
    /// Create a registry key.
    /// </summary>
    /// <param name="path">The path to the key to create.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <returns>
    /// The newly created key or null if the key was not created.
    /// </returns>
    public static WritableRegKey CreateKey (RegPath path, SystemView view)
    {
      if (path == null)
        throw new ArgumentNullException("path");
      if (path.KeyPath == "")
        throw new ArgumentException("Key path cannot be empty.", "path");

      // Only one level is created, and the parent must already exist because it is opened without
      // creation. A missing parent gives null.
      using (var parent = Open (path.Parent, view, DesiredAccess.CreateSubkey))
      {
        if (parent == null)
          return null;
        return parent.CreateSubkey (path.KeyName);
      }
    }

    /// <summary>
    /// Delete this registry key.
    /// </summary>
    /// <remarks>
    /// The key cannot have any subordinate keys.
    /// </remarks>
    /// <returns>True if the key was successfully deleted.</returns>
    public bool DeleteSelf ()
    {
      AssertOpen();

      // Keys that still have children are refused with an exception. The handle is closed only
      // after a successful delete.
      if (SubkeyNames.Count > 0)
        throw new Exception ("Attempt to delete non-empty key");

      // NtDeleteKey returns an NTSTATUS, and zero means success.
      if (Registry.NtDeleteKey (m_hkey) == IntPtr.Zero)
      {
        Close();
        return true;
      }

      return false;
    }

    /// <summary>
    /// Delete a subordinate key.
    /// </summary>
    /// <remarks>
    /// The subordinate key cannot have any keys subordinate to it.
    /// </remarks>
    /// <param name="name">The subkey's name.</param>
    /// <returns>
    /// True if the subkey was deleted or did not exist, false otherwise.
    /// </returns>
    public bool DeleteSubkey (string name)
    {
      AssertOpen();

      var subkey = OpenSubkeyForWriting (name, DesiredAccess.Delete | DesiredAccess.ListSubkeys);
      // A subkey that cannot be opened, including one that does not exist, counts as deleted.
      return subkey == null || subkey.DeleteSelf();
    }

    /// <summary>
    /// Delete a subordinate key and all keys subordinate to it.
    /// </summary>
    /// <param name="name">The key's name.</param>
    /// <returns>
    /// True if the subkey tree was deleted or did not exist, false otherwise.
    /// </returns>
    public bool DeleteSubkeyTree (string name)
    {
      AssertOpen();

      var subkey = OpenSubkeyForWriting (name, DesiredAccess.Delete | DesiredAccess.ListSubkeys);
      if (subkey == null)
        return true;

      // Children are deleted depth-first and their results are ignored. If any child remains, the
      // DeleteSelf call below throws.
      foreach (var child in subkey.Subkeys)
        subkey.DeleteSubkeyTree (child.Name);

      return subkey.DeleteSelf();
    }

    /// <summary>
    /// Delete a registry key.
    /// </summary>
    /// <remarks>
    /// This method may not be used to delete keys with subordinate keys.
    /// </remarks>
    /// <param name="hive">The hive to delete the key from.</param>
    /// <param name="key_path">The path to the key to delete.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <returns>
    /// True if the key was deleted or did not exist, false otherwise.
    /// </returns>
    public static bool DeleteKey (RegHive hive, string key_path, SystemView view)
    {
      return DeleteKey (new RegPath (hive, key_path), view);
    }

    /// <summary>
    /// Delete a registry key.
    /// </summary>
    /// <remarks>
    /// This method may not be used to delete keys with subordinate keys.
    /// </remarks>
    /// <param name="full_path">The full path to the key to delete.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <returns>
    /// True if the key was deleted or did not exist, false otherwise.
    /// </returns>
    public static bool DeleteKey (string full_path, SystemView view)
    {
      return DeleteKey (new RegPath (full_path), view);
    }

    /// <summary>
    /// Delete a registry key.
    /// </summary>
    /// <remarks>
    /// This method may not be used to delete keys with subordinate keys.
    /// </remarks>
    /// <param name="path">The path to the key to delete.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <returns>
    /// True if the key was deleted or did not exist, false otherwise.
    /// </returns>
    public static bool DeleteKey (RegPath path, SystemView view)
    {
      if (path == null)
        throw new ArgumentNullException("path");
      if (path.KeyPath == "")
        throw new ArgumentException("Key path cannot be empty.", "path");

      using (var key = Open (path, view, DesiredAccess.Delete | DesiredAccess.ListSubkeys))
      {
        return key == null || key.DeleteSelf();
      }
    }

    /// <summary>
    /// Set a value in the key.
    /// </summary>
    /// <param name="value">The value to set.</param>
    public void SetValue (RegValue value)
    {
      AssertOpen();
      // A non-zero result becomes a Win32Exception carrying the Win32 error code.
      var result = Registry.RegSetValueEx (m_hkey, value.Name, value.Kind, value.Data);
      if (result != 0)
        throw new Win32Exception ((int)result);
    }

    /// <summary>
    /// Convenience method to set a dword value in the key.
    /// </summary>
    /// <param name="name">The name of the value to set.</param>
    /// <param name="value">The new value.</param>
    public void SetValue (string name, UInt32 value)
    {
      SetValue (new RegDword (name, value));
    }

    /// <summary>
    /// Convenience method to set a qword value in the key.
    /// </summary>
    /// <param name="name">The name of the value to set.</param>
    /// <param name="value">The new value.</param>
    public void SetValue (string name, UInt64 value)
    {
      SetValue (new RegQword (name, value));
    }

    /// <summary>
    /// Convenience method to set a string value in the key.
    /// </summary>
    /// <param name="name">The name of the value to set.</param>
    /// <param name="value">The new value.</param>
    public void SetValue (string name, string value)
    {
      SetValue (new RegString (name, value));
    }

    /// <summary>
    /// Attempt to set a value in the key.
    /// </summary>
    /// <param name="value">The value to set.</param>
    /// <returns>True if the value was set, otherwise false.</returns>
    public bool TrySetValue (RegValue value)
    {
      AssertOpen();
      return Registry.RegSetValueEx (m_hkey, value.Name, value.Kind, value.Data) == WinError.ERROR_SUCCESS;
    }

    /// <summary>
    /// Convenience method to attempt to set a dword value in the key.
    /// </summary>
    /// <param name="name">The name of the value to set.</param>
    /// <param name="value">The new value.</param>
    /// <returns>True if the value was set, otherwise false.</returns>
    public bool TrySetValue (string name, UInt32 value)
    {
      return TrySetValue (new RegDword (name, value));
    }

    /// <summary>
    /// Convenience method to attempt to set a qword value in the key.
    /// </summary>
    /// <param name="name">The name of the value to set.</param>
    /// <param name="value">The new value.</param>
    /// <returns>True if the value was set, otherwise false.</returns>
    public bool TrySetValue (string name, UInt64 value)
    {
      return TrySetValue (new RegQword (name, value));
    }

    /// <summary>
    /// Convenience method to attempt to set a string value in the key.
    /// </summary>
    /// <param name="name">The name of the value to set.</param>
    /// <param name="value">The new value.</param>
    /// <returns>True if the value was set, otherwise false.</returns>
    public bool TrySetValue (string name, string value)
    {
      return TrySetValue (new RegString (name, value));
    }

    /// <summary>
    /// Set a value in a key.
    /// </summary>
    /// <param name="hive">The hive containing the key.</param>
    /// <param name="key_path">The path, rooted in the hive, of the key.</param>
    /// <param name="value">The value to set.</param>
    /// <param name="view">The view into the system registry to use.</param>
    public static void SetValue (RegHive hive, string key_path,
                                 RegValue value, SystemView view)
    {
      SetValue (new RegPath (hive, key_path), value, view);
    }

    /// <summary>
    /// Set a value in a key.
    /// </summary>
    /// <param name="full_path">
    /// The full path to the value to set, including both key and value name.
    /// </param>
    /// <param name="value">The value to set.</param>
    /// <param name="view">The view into the system registry to use.</param>
    public static void SetValue (string full_path, RegValue value, SystemView view)
    {
      SetValue (new RegPath (full_path), value, view);
    }

    /// <summary>
    /// Set a value in a key.
    /// </summary>
    /// <param name="path">
    /// The path to the value to set, including both key and value name.
    /// </param>
    /// <param name="value">The value to set.</param>
    /// <param name="view">The view into the system registry to use.</param>
    public static void SetValue (RegPath path, RegValue value, SystemView view)
    {
      // Unlike TrySetValue, this overload creates the key and any missing ancestors before
      // writing.
      using (var key = Open (path, view, DesiredAccess.CreateValue, true))
      {
        key.SetValue (value);
      }
    }

    /// <summary>
    /// Attempt to set a value in a key.
    /// </summary>
    /// <param name="hive">The hive containing the key.</param>
    /// <param name="key_path">The path, rooted in the hive, of the key.</param>
    /// <param name="value">The value to set.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <returns>True if the key was opened.</returns>
    public static bool TrySetValue (RegHive hive, string key_path,
                                    RegValue value, SystemView view)
    {
      return TrySetValue (new RegPath (hive, key_path), value, view);
    }

    /// <summary>
    /// Set a value in a key.
    /// </summary>
    /// <param name="full_path">
    /// The full path to the value to set, including both key and value name.
    /// </param>
    /// <param name="value">The value to set.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <returns>True if the key was opened.</returns>
    public static bool TrySetValue (string full_path,
                                    RegValue value, SystemView view)
    {
      return TrySetValue (new RegPath (full_path), value, view);
    }

    /// <summary>
    /// Set a value in a key.
    /// </summary>
    /// <param name="path">
    /// The path to the value to set, including both key and value name.
    /// </param>
    /// <param name="value">The value to set.</param>
    /// <param name="view">The view into the system registry to use.</param>
    /// <returns>True if the key was opened.</returns>
    public static bool TrySetValue (RegPath path, RegValue value, SystemView view)
    {
      WritableRegKey key;
      // The Try overload never creates keys. It returns false when the key cannot be opened or the
      // write fails.
      if (TryOpen (path, view, DesiredAccess.CreateValue, out key))
      {
        using (key)
          return key.TrySetValue (value);
      }

      return false;
    }

    /// <summary>
    /// Delete a value in this key.
    /// </summary>
    /// <param name="name">The value's name.</param>
    public void DeleteValue (string name)
    {
      AssertOpen();
      var result = Registry.RegDeleteValue (m_hkey, name);
      if (result != 0)
        throw new Win32Exception ((int)result);
    }

    /// <summary>
    /// Attempt to delete a key value.
    /// </summary>
    /// <param name="name">The value name.</param>
    /// <returns>True if successful, false otherwise.</returns>
    public bool TryDeleteValue (string name)
    {
      if (m_hkey == IntPtr.Zero)
        return false;

      return Registry.RegDeleteValue (m_hkey, name) == WinError.ERROR_SUCCESS;
    }

    /// <summary>
    /// Delete a value from a key.
    /// </summary>
    /// <param name="hive">The hive containing the key.</param>
    /// <param name="key_path">The path, rooted in the hive, of the key.</param>
    /// <param name="value_name">The name of the value to remove.</param>
    /// <param name="view">The view into the system registry to use.</param>
    public static void DeleteValue (RegHive hive, string key_path,
                                    string value_name, SystemView view)
    {
      DeleteValue (new RegPath (hive, key_path), value_name, view);
    }

    /// <summary>
    /// Delete a value from a key.
    /// </summary>
    /// <param name="full_path">The full path to the value.</param>
    /// <param name="value_name">The name of the value to remove.</param>
    public static void DeleteValue (string full_path, string value_name, SystemView view)
    {
      DeleteValue (new RegPath (full_path), value_name, view);
    }

    /// <summary>
    /// Delete a value from a key.
    /// </summary>
    /// <param name="path">The path to the value.</param>
    /// <param name="value_name">The name of the value to remove.</param>
    public static void DeleteValue (RegPath path, string value_name, SystemView view)
    {
      // The key is opened with full access and is never created.
      using (var key = Open (path, view, DesiredAccess.Full))
      {
        key.DeleteValue (value_name);
      }
    }

    /// <summary>
    /// Attempt to delete a value from a key.
    /// </summary>
    /// <param name="hive">The hive containing the key.</param>
    /// <param name="key_path">The path, rooted in the hive, of the key.</param>
    /// <param name="value_name">The name of the value to remove.</param>
    /// <returns>True if the value was removed or did not exist.</returns>
    public static bool TryDeleteValue (RegHive hive, string key_path,
                                       string value_name, SystemView view)
    {
      return TryDeleteValue (new RegPath (hive, key_path), value_name, view);
    }

    /// <summary>
    /// Attempt to delete a value from a key.
    /// </summary>
    /// <param name="full_path">The full path to the value.</param>
    /// <param name="value_name">The name of the value to remove.</param>
    /// <returns>True if the value was removed or did not exist.</returns>
    public static bool TryDeleteValue (string full_path, string value_name, SystemView view)
    {
      return TryDeleteValue (new RegPath (full_path), value_name, view);
    }

    /// <summary>
    /// Attempt to delete a value from a key.
    /// </summary>
    /// <param name="path">The path to the value.</param>
    /// <param name="value_name">The name of the value to remove.</param>
    /// <returns>True if the value was removed or did not exist.</returns>
    public static bool TryDeleteValue (RegPath path, string value_name, SystemView view)
    {
      WritableRegKey key;
      // A missing key or refused access gives false, the same result as a failed delete.
      if (!TryOpen (path, view, DesiredAccess.Write, out key))
        return false;

      using (key)
        return key.TryDeleteValue (value_name);
    }
  }
}
