using System;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// Filters strings that represent file or directory paths.  This class can be used to determine if 
	/// a specific directory or file name matches a filter.  The filter can use fnmatch(3) style wildcards 
	/// (similar to shell globbing).
	/// </summary>
	/// <remarks>
	/// <para>
	/// In addition to fnmatch(3) wildcards, PathFilter supports double-star (<c>**</c>) patterns to match multiple 
	/// components in a path.  For example, the filter <c>**\Logs</c> will match all directories that 
	/// end in <c>\Logs</c>.  The pattern <c>**\*log*\**</c> will match all directories where there is a component 
	/// that contains <c>log</c>.
	/// </para>
	/// <para>
	/// By default the filter is always checked against a full path which is anchored at the drive root.  This means 
	/// the directory <c>C:\Logs</c> will match the filter <c>C:\*log*</c> but not the filter <c>*log*</c>.  For 
	/// this reason, when partial patterns are allowed, the PathFilter constructor prefixes a pattern 
	/// that doesn't seem to match a fully qualified path with <c>**\</c>.
	/// </para>
	/// </remarks>
    public class PathFilter
    {
        /// <summary>
        /// Characters that switch a component from exact comparison to wildcard matching.
        /// </summary>
        private static char[] wildcards = new char[] { '*', '?' };
        private string[] parts;

		/// <summary>
		/// Creates a new PathFilter.
		/// </summary>
		/// <param name="filter">A path filter with shell or Windows style wildcard support.</param>
		/// <param name="allow_partial_patterns">If false, the filter is used as given.  
		/// If true and the filter does not begin with a slash or drive letter then it will prefix the pattern 
		/// with <c>**\</c>.</param>
		/// <exception cref="NullReferenceException">filter is null.</exception>
        public PathFilter(string filter, bool allow_partial_patterns = false) {
            // Both filter and path are normalised to forward slashes and lower case, so matching
            // is case-insensitive and separator-agnostic.
            filter = filter.Replace('\\', '/');
            filter = filter.ToLowerInvariant();

            bool anchored = filter.StartsWith("//") || IsDriveRooted(filter);
            if (allow_partial_patterns && !anchored) {
                filter = "**/" + filter;
            }

            filter = filter.ReplaceRecursive("//", "/");
            filter = filter.ReplaceRecursive("/**/**/", "/**/");
            if (filter.StartsWith("**/**/"))
                filter = filter.Substring(3);

            // Components are matched one to one against the path components; "**" alone as a
            // component matches zero or more path components.
            parts = filter.Split('/');
            for (int i=0; i<parts.Length; ++i) {
                if (parts[i] == "**") continue;

                // Really we want to treat a ** wildcard as a single * wildcard now
                parts[i].ReplaceRecursive("**", "*");
            }
        }

		/// <summary>
		/// Determines whether or not a specified string matches the filter rule specified in the PathFilter constructor.
		/// </summary>
		/// <param name="s">The string to check.</param>
		/// <returns>Returns true if the filter matches the specified string.</returns>
		/// <exception cref="NullReferenceException">If the specified string is null.</exception>
		public bool Matches(string s) {
            s = s.Replace('\\', '/');
            s = s.ReplaceRecursive("//", "/");
            s = s.ToLowerInvariant();

            string[] s_parts = s.Split('/');

            // The path must be consumed completely; e.g. filter c:/logs does not match
            // c:/logs/a.txt.
            return MatchFilter(parts, 0, s_parts, 0);
        }

        private static bool MatchFilter(string[] filter, int filter_index, string[] path, int path_index) {
            while (true) {
                if (filter_index == filter.Length) {
                    if (path_index == path.Length) {
                        return true; // we are at the end of both the filter and the path
                    } else {
                        return false; // we are at the end of the filter but still have more to match on the path
                    }
                }

                if (path_index == path.Length) {
                    return false; // we've reached the end of the path but not the filter
                }

                string f_component = filter[filter_index];
                string path_component = path[path_index];
                
                if (f_component == "**") {
                    // reset the filter to after the * and try to match on all remaining iterations 
                    // of the path

                    for (int i=path_index; i<=path.Length; ++i) {
                        if (MatchFilter(filter, filter_index + 1, path, i)) return true;
                    }
                    return false;
                }

                if (MatchFilter(f_component, path_component)) {
                    ++filter_index;
                    ++path_index;
                } else {
                    return false;
                }
            }
        }

        private static bool MatchFilter(string f, string p) {
            if (f.IndexOfAny(wildcards) < 0) {
                return f == p;
            } else {
                return MatchFilter(f, 0, p, 0);
            }
        }

        private static bool MatchFilter(string filter, int filter_index, string path, int path_index) {
            while (true) {
                if (filter_index == filter.Length) {
                    if (path_index == path.Length) {
                        return true; // we are at the end of both the filter and the path
                    } else {
                        return false; // we are at the end of the filter but still have more to match on the path
                    }
                }

                if (path_index == path.Length) {
                    return false; // we've reached the end of the path but not the filter
                }

                char f = filter[filter_index];
                char p = path[path_index];

                if (f == '*') {
                    // '*' stays within one component and may match zero characters, e.g. *log*
                    // matches "log" and "mylogs".
                    for (int i=path_index; i<=path.Length; ++i) {
                        if (MatchFilter(filter, filter_index + 1, path, i)) return true;
                    }
                    return false;
                }

                // '?' matches exactly one character of the component.
                if (f == '?' || f == p) {
                    ++filter_index;
                    ++path_index;
                } else {
                    return false;
                }                
            }
        }

        private static bool IsDriveRooted(string path) {
            path = path.ToLowerInvariant();
            // Only an ASCII letter followed by ':' counts as a drive, e.g. "c:"; the case is
            // already folded to lower.
            return path.Length >= 2 && 
                   path[1] == ':' &&
                   path[0] >= 'a' &&
                   path[0] <= 'z';
        }
    }
}
