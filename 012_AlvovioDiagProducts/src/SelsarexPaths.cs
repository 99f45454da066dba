/*
 * Reads the path expansion map under the product's silo registry key and registers each entry as a
 * named directory through the product writer. Path-like values are kept under lower-cased names
 * and may reference other entries between percent signs, which ExpandProductDir resolves
 * recursively with a memo that also stops cycles. Map then registers each expanded entry as
 * Selsarex_<NAME>, the Engine folder and on 64-bit systems Engine64 under BASEDIR, and the 32-bit
 * Program Files folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Framework.Win;
using RegValue = Alvovio.Diag.Framework.Win.RegValue;
using Alvovio.Diag.Os;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Products {
    class SelsarexPaths {
        internal const string Engine = "ENGINE_BYSH";
        internal const string Engine64 = "ENGINE64_BYSH";
        /// <summary>
        /// Supplies MapDir and Db; _Silo is the GUID subkey holding the map.
        /// </summary>
        private readonly ISelsarexProductWrite _Selsarex;
        private readonly string _Silo;
        internal SelsarexPaths(ISelsarexProductWrite selsarex, string silo) {
            _Selsarex = selsarex;
            _Silo = silo;
        }
        /// <summary>
        /// Engine paths need the expanded BASEDIR entry, so GetSelsarexPaths must run before
        /// MapEnginePaths.
        /// </summary>
        internal void Map() {
            Dictionary<string, string> paths = GetSelsarexPaths();
            MapPaths(paths);
            MapEnginePaths(paths);
            // Runs even when no path entries were found.
            Write32BitPrograms();
        }

        private void MapEnginePaths(Dictionary<string, string> paths) {

            string basedir;
            // Keys are lower-cased in GetSelsarexPaths, so the lookup uses the lower-case form;
            // without a basedir entry no engine folders are mapped.
            if (!paths.TryGetValue("BASEDIR".ToLowerInvariant(), out basedir))
                return;
            // Expands again with a fresh memo; basedir "%root%\Prod" with root "C:\P" gives
            // "C:\P\Prod\Engine" below.
            basedir = ExpandProductDir("BASEDIR", paths, new Dictionary<string, string>());
            var path = Path.Combine(basedir, "Engine");
            _Selsarex.MapDir(SystemView.Global, path, MakeKeyName(Engine));
            // On a 32-bit OS only Engine is mapped.
            if (BrileRoProperties.Current.Architecture == OsArchitecture.Bits32)
                return;
            path = Path.Combine(basedir, "Engine64");
            _Selsarex.MapDir(SystemView.Global, path, MakeKeyName(Engine64));
        }

        private Dictionary<string, string> GetSelsarexPaths() {
            Dictionary<string, string> paths = new Dictionary<string, string>();
            try {
                // Read from the 32-bit view of the silo's Common Client\PathExpansionMap key.
                using (RegKey ekRoot = RegKey.Open(@"HKLM\Software\Selsarex\" + _Silo + @"\Common Client\PathExpansionMap", SystemView.Selsarex32)) {
                    foreach (RegValue v in ekRoot.Values) {
                        if (v.Kind != RegValueKind.String) continue;
                        string value = v.StringValue;
                        // Drops strings that are not a drive root, UNC path or percent reference.
                        if (!IsPath(value)) continue;

                        // Names differing only in case collapse to the last one enumerated.
                        paths[v.Name.ToLowerInvariant()] = v.StringValue;
                    }
                }
            } catch {
            }
            // An exception while opening or enumerating keeps whatever entries were gathered,
            // possibly none.
            return paths;
        }

        private void Write32BitPrograms() {
            try {
                var folders = Alvovio.Diag.Os.WinFolder.Lookup(_Selsarex.Db);
                // Falls back to ProgramFiles when no x86 folder is recorded; any failure maps
                // nothing.
                if (!String.IsNullOrEmpty(folders.ProgramFilesX86)) {
                    _Selsarex.MapDir(SystemView.Global, folders.ProgramFilesX86, "ProgramFiles32");
                } else {
                    _Selsarex.MapDir(SystemView.Global, folders.ProgramFiles, "ProgramFiles32");
                }
            } catch {
            }
        }

        private void MapPaths(Dictionary<string, string> paths) {
            // One memo shared across keys, so an entry referenced by several others is expanded
            // once.
            Dictionary<string, string> dest = new Dictionary<string, string>();
            foreach (var keyvalue in paths) {
                string path = ExpandProductDir(keyvalue.Key, paths, dest);
                // Key "basedir" becomes "Selsarex_BASEDIR".
                _Selsarex.MapDir(SystemView.Global, path, MakeKeyName(keyvalue.Key.ToUpperInvariant()));
            }
        }

        public static string MakeKeyName(string key) {
            return "Selsarex_" + key;
        }

        /// <summary>
        /// Expand a string that contains comma-separated references
        /// to other path maps.  It is an error for a map to reference
        /// itself.
        /// </summary>
        /// <param name="id">Lower-cased id of the source map to be expanded.</param>
        /// <param name="source">A dictionary that contains the directory
        /// map used to expand the string.</param>
        /// <param name="destination">A dictionary containing the
        /// expanded directory map.</param>
        private string ExpandProductDir(string id, Dictionary<string, string> source,
            Dictionary<string, string> destination) {
            // References inside values keep their registry case, so they are lower-cased to match
            // the keys.
            id = id.ToLowerInvariant();
            string result;
            // A null memo entry marks an id still being expanded higher in the recursion, a cycle,
            // which expands to an empty string.
            if (destination.TryGetValue(id, out result))
                return result ?? "";
            // Unknown references expand to nothing.
            if (!source.TryGetValue(id, out result))
                return "";
            // Marked in progress before recursing so self or mutual references stop.
            destination[id] = null;
            StringBuilder sb = new StringBuilder(result.Length * 2);
            // Literal text lands at even indexes and reference names at odd ones:
            // "%basedir%\Engine" splits into "", "basedir", "\Engine" and, with basedir "C:\P",
            // yields "C:\P\Engine".
            string[] array = result.Split('%');
            for (int i = 0; i < array.Length; i++) {
                if ((i & 1) == 0) {
                    sb.Append(array[i]);
                    continue;
                }
                sb.Append(ExpandProductDir(array[i], source, destination));
            }
            // The result replaces the in-progress marker.
            destination[id] = sb.ToString();
            return sb.ToString();
        }

        private bool IsPath(string s) {
            // UNC paths and values starting with a reference pass without further checks.
            if (s.StartsWith(@"\\") || s.StartsWith(@"%"))
                return true;
            // Otherwise a drive root such as "C:\" is required; "C:" or "1:\" fails.
            if (s.Length < 3) return false;
            if (s[1] != ':') return false;
            if (s[2] != '\\') return false;
            if (!((s[0] >= 'a'  && s[0] <= 'z') || (s[0] >= 'A' &&  s[0] <= 'Z')))  return false;
            return true;
        }
    }
}
