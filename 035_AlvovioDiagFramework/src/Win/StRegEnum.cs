/*
 * Extension methods that translate registry enums to and from their Windows names, handles and
 * .NET types, plus a byte-array comparison and registry-view checks. The five hives that IsValid
 * lists are the only ones GetFullName, GetShortName, ParseHive and ToHandle treat as real. Any
 * other hive yields "Unknown", an exception or IntPtr.Zero.
 */
using System;
using Alvovio.Diag.Framework.WinApi;
using OsArchitecture = Alvovio.Diag.Framework.SdOs.OsArchitecture;

namespace Alvovio.Diag.Framework.Win
{
  public static class StRegEnum
  {
    public static string GetFullName (this RegHive hive)
    {
      switch (hive)
      {
        case RegHive.ClassesRoot:    return "HKEY_CLASSES_ROOT";
        case RegHive.CurrentConfig:  return "HKEY_CURRENT_CONFIG";
        case RegHive.CurrentUser:    return "HKEY_CURRENT_USER";
        case RegHive.LocalMachine:   return "HKEY_LOCAL_MACHINE";
        case RegHive.Users:          return "HKEY_USERS";
        default: return "Unknown";
      }
    }

    public static string GetShortName (this RegHive hive)
    {
      switch (hive)
      {
        case RegHive.ClassesRoot:    return "HKCR";
        case RegHive.CurrentConfig:  return "HKCC";
        case RegHive.CurrentUser:    return "HKCU";
        case RegHive.LocalMachine:   return "HKLM";
        case RegHive.Users:          return "HKU";
        default: return "Unknown";
      }
    }

    public static bool IsValid (this RegHive hive)
    {
      switch (hive)
      {
        case RegHive.ClassesRoot:
        case RegHive.CurrentConfig:
        case RegHive.CurrentUser:
        case RegHive.LocalMachine:
        case RegHive.Users:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// The receiver is ignored. The name is matched case-insensitively against the short or full
    /// form, so "HKLM" and "hkey_local_machine" both give LocalMachine. Null throws
    /// ArgumentNullException, and any other unknown name throws ArgumentException quoting the
    /// lowered name.
    /// </summary>
    public static RegHive ParseHive (this RegHive hive, string name)
    {
      if (name == null)
        throw new ArgumentNullException("name");

      name = name.ToLowerInvariant();
      if (name == "hklm" || name == "hkey_local_machine")
        return RegHive.LocalMachine;
      else if (name == "hkcu" || name == "hkey_current_user")
        return RegHive.CurrentUser;
      else if (name == "hku" || name == "hkey_users")
        return RegHive.Users;
      else if (name == "hkcr" || name == "hkey_classes_root")
        return RegHive.ClassesRoot;
      else if (name == "hkcc" || name == "hkey_current_config")
        return RegHive.CurrentConfig;
      else
        throw new ArgumentException("'" + name + "' is not a valid hive name.", "name");
    }

    /// <summary>
    /// The hive's numeric value itself becomes the handle; invalid hives give IntPtr.Zero instead.
    /// </summary>
    public static IntPtr ToHandle (this RegHive hive)
    {
      if (!hive.IsValid())
        return IntPtr.Zero;

      return new IntPtr ((int)hive);
    }

    /// <summary>
    /// BinaryDate shares REG_BINARY with Binary, and a kind not listed is rendered as its number,
    /// such as "42".
    /// </summary>
    public static string GetApiName (this RegValueKind kind)
    {
      switch(kind)
      {
        case RegValueKind.Unknown:                  return "REG_NONE";
        case RegValueKind.String:                   return "REG_SZ";
        case RegValueKind.ExpandString:             return "REG_EXPAND_SZ";
        case RegValueKind.Binary:                   return "REG_BINARY";
        case RegValueKind.BinaryDate:               return "REG_BINARY";
        case RegValueKind.Dword:                    return "REG_DWORD";
        case RegValueKind.DwordBigEndian:           return "REG_DWORD_BIG_ENDIAN";
        case RegValueKind.Link:                     return "REG_LINK";
        case RegValueKind.MultiString:              return "REG_MULTI_SZ";
        case RegValueKind.ResourceList:             return "REG_RESOURCE_LIST";
        case RegValueKind.FullResourceDescriptor:   return "REG_FULL_RESOURCE_DESCRIPTOR";
        case RegValueKind.ResourceRequirementsList: return "REG_RESOURCE_REQUIREMENTS_LIST";
        case RegValueKind.Qword:                    return "REG_QWORD";
        default:                                    return ((uint)kind).ToString();
      }
    }

    /// <summary>
    /// Both DWORD kinds map to int and Qword maps to long. Unknown, Binary, BinaryDate, the
    /// resource lists and unlisted kinds fall back to byte[].
    /// </summary>
    public static Type GetDataType (this RegValueKind kind)
    {
      switch(kind)
      {
        case RegValueKind.String:       return typeof(string);
        case RegValueKind.ExpandString: return typeof(string);
        case RegValueKind.Link:         return typeof(string);
        case RegValueKind.Dword:          return typeof(int);
        case RegValueKind.DwordBigEndian: return typeof(int);
        case RegValueKind.MultiString: return typeof(string[]);
        case RegValueKind.Qword:    return typeof(long);
        default: return typeof(byte[]);
      }
    }

    public static bool IsNumeric (this RegValueKind kind)
    {
      switch (kind)
      {
        case RegValueKind.Dword:
        case RegValueKind.DwordBigEndian:
        case RegValueKind.Qword:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Two nulls or the same array compare equal, and one null alone does not. Otherwise the
    /// lengths and then the bytes in order must match, so {1,2} against {1,3} fails at index 1.
    /// </summary>
    public static bool DataEquals (this Byte[] a, Byte[] b)
    {
      if (Object.ReferenceEquals(a, b))
        return true;
      if (a == null || b == null)
        return false;
      if (a.Length != b.Length)
        return false;

      for (int index = 0; index < a.Length; index++)
        if (a[index] != b[index])
          return false;

      return true;
    }

    /// <summary>
    /// True for a view that names one registry view; Both names two.
    /// </summary>
    public static bool IsSingle (this SystemView view)
    {
      return view != SystemView.Both;
    }

    /// <summary>
    /// Only Force64 on a 64-bit OS counts; Force64 on x86 Windows and Both give false.
    /// </summary>
    public static bool Is64Bit (this SystemView view)
    {
      return view == SystemView.Force64 && SdOs.Architecture == OsArchitecture.x64;
    }
  }
}
