/*
 * Normalizes and creates file-system paths. It rewrites Windows system paths into
 * environment-variable form, creates a directory chain one level at a time, picks unused file or
 * directory names, and converts backslashes to the local separator. The methods are static and
 * independent of one another.
 */
using System;
using System.IO;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Win
{
    [TESTED]
    public class SdPath 
    {
        /// <summary>
        /// Lowercases the whole path, then replaces every \systemroot\ and \windows\. Only when the
        /// path starts with system32\ does it replace every system32\, so system32\drivers\x.sys
        /// becomes %windir%\system32\drivers\x.sys. Null or empty input comes back as is.
        /// </summary>
        [TESTED]
        public static string CorrectApiPathSpec(string filePath)
        {

            if (true == String.IsNullOrEmpty(filePath))
            {
                return filePath;
            }

            string ready = filePath.ToLower();

            ready = ReplaceFilePathString(ready, @"\systemroot\", @"%systemroot%\");
            ready = ReplaceFilePathString(ready, @"\windows\", @"%windir%\");

            if (ready.StartsWith(@"system32\"))
                ready = ReplaceFilePathString(ready, @"system32\", @"%windir%\system32\");

            return ready;

        }

        private static string ReplaceFilePathString(string file, string searchfor, string replaceWith)
        {
            if (file.IndexOf(searchfor) != -1)
            {
                file = file.Replace(searchfor, replaceWith);
            }
            return file;
        }

      /// <summary>
      /// Returns true at once if dirPath names an existing file. The first segment, such as a
      /// drive, must already exist, so a path starting with a separator fails on its empty first
      /// segment. Each later missing level is created, and a creation error is judged only by
      /// whether the directory exists afterwards.
      /// </summary>
      [TESTED]
      public static bool CreateDirPath(string dirPath)
      {
        if (File.Exists(dirPath))
          return true;
            
        string[] dirlist = dirPath.Split(System.IO.Path.DirectorySeparatorChar);
        string dir = string.Empty;

        foreach (var element in dirlist)
        {
          if (String.IsNullOrEmpty(dir))
          {
            if (!Directory.Exists(element))
            {
              return false;
            }
            dir = element + System.IO.Path.DirectorySeparatorChar;
          }
          else
          {
            dir = Path.Combine(dir, element);
            if (!Directory.Exists(dir))
            {
              try
              {
                Directory.CreateDirectory(dir);
              }
              catch (Exception)
              {
              }
              if (!Directory.Exists(dir))
              {
                  return false;
              }
            }
          }
        }
        return true;
      }

      /// <summary>
      /// Inserts _1, _2, ... before the extension until no file has that name, so log.txt becomes
      /// log_1.txt; only files are checked, not directories.
      /// </summary>
      public static string ResolveCollision(string path, string filename)
      {
        var result = Path.Combine(path, filename);

        // If the file already exists, mangle the name until it's unique.
        int number = 0;
        while (File.Exists (result))
        {
          number++;
          string candidate = System.IO.Path.GetFileNameWithoutExtension(filename) + "_" + number + System.IO.Path.GetExtension(filename);
          result = Path.Combine(path, candidate);
        }

        return result;
      }

      /// <summary>
      /// Appends the counter directly, starting at 0: out becomes out0, then out1.
      /// </summary>
      public static string ResolveCollisionDir(string path, string directory)
      {
        var result = Path.Combine(path, directory);

        // If the directory already exists, mangle the name until it's unique.
        int number = 0;
        while (Directory.Exists (result))
        {
            result = Path.Combine(path, directory + (number++));
        }

        return result;
      }

      /// <summary>
      /// Turns the backslashes of a path written for Windows into this system's separator.
      /// </summary>
      public static string ConvertDirectorySeparatorChar(string path, bool convert = true)
      {
        return convert && path != null ? path.Replace('\\', Path.DirectorySeparatorChar) : path;
      }
    }
}
