/*
 * Works out once per process whether Windows is 64-bit. On 64-bit Windows it expands environment
 * variables so that Program Files names resolve to the native folders. Architecture caches its
 * answer in a static field, which ExpandNativeEnvironmentVariables reads on each call.
 */
using System;
using Alvovio.Diag.Framework.WinApi;
using OsArchitecture = Alvovio.Diag.Framework.SdOs.OsArchitecture;

namespace Alvovio.Diag.Framework.Win
{
  public class SdOs
  {
    /// <summary>
    /// Null until the first read of Architecture, then holds that answer for the rest of the
    /// process.
    /// </summary>
    static OsArchitecture? s_architecture = null;
    public static OsArchitecture Architecture
    {
      get
      {
        if (s_architecture.HasValue)
          return s_architecture.Value;

        // A 64-bit process means a 64-bit OS. Otherwise the process is 32-bit and counts as x64
        // only when Process.IsWow64Process reports true.
        if (IntPtr.Size == 8)
        {
          s_architecture = OsArchitecture.x64;
          return OsArchitecture.x64;
        }

        if (Process.IsWow64Process(null))
        {
          s_architecture = OsArchitecture.x64;
          return OsArchitecture.x64;
        }

        s_architecture = OsArchitecture.x86;
        return OsArchitecture.x86;
      }
    }

    /// <summary>
    /// Get the ProgramW6432 path if we're running 32-bit code on a 64-bit OS.
    /// </summary>
    /// <param name="s">The string containing environment variables.</param>
    /// <returns>The native equivalent of the string.</returns>
    public static string ExpandNativeEnvironmentVariables(string s)
    {
      if (Architecture == OsArchitecture.x86)
        return Environment.ExpandEnvironmentVariables(s);

      // Splitting on '%' makes every other piece a name: "%ProgramFiles%\x" yields "",
      // "ProgramFiles", "\x". An undefined name is written back with its '%', and the next piece
      // is then tried as a name, so "a%nope%b" stays unchanged when b is undefined too.
      char[] token = { '%' };
      string[] split = s.Split(token);
      string ret_val = "";

      bool is_variable = false;
      foreach (string entry in split)
      {
        if (is_variable)
        {
          string var_name = entry;
          if (var_name.Equals("programfiles", StringComparison.OrdinalIgnoreCase))
            var_name = "programw6432";
          else if (var_name.Equals("commonprogramfiles", StringComparison.OrdinalIgnoreCase))
            var_name = "commonprogramw6432";

          var value = Environment.GetEnvironmentVariable(var_name);
          if (value != null)
          {
            ret_val += value;
            is_variable = false;
          }
          else
          {
            ret_val += ("%" + entry);
          }
        }
        else
        {
          ret_val += entry;
          is_variable = true;
        }
      }
      return ret_val;
    }
  }
}
