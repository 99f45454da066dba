using System.IO;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>
    /// Paths as Windows writes them in command lines and the registry (service ImagePath, uninstall
    /// strings): quoted when they hold spaces, followed by arguments.
    /// </summary>
    public static class Path
    {
        /// <summary>The path without the quotes around it; what follows a closing quote is dropped.</summary>
        public static string UnquoteSpaces(string path)
        {
            if (path == null)
                return null;
            path = path.Trim();
            if (!path.StartsWith("\""))
                return path;
            int end = path.IndexOf('"', 1);
            return end < 0 ? path.Substring(1) : path.Substring(1, end - 1);
        }

        /// <summary>
        /// Split a command line into the file it runs and its arguments. A quoted file keeps its quotes;
        /// an unquoted one is the whole line if that file exists, else it ends, as CreateProcess looks
        /// for it, at the first space before which a file (or that name with .exe) exists, else at the
        /// first space. False for an empty line or an unclosed quote.
        /// </summary>
        public static bool SplitFileCmdLine(string cmdline, out string file, out string args)
        {
            file = args = "";
            string line = (cmdline ?? "").Trim();
            if (line.Length == 0)
                return false;
            int end;
            if (line[0] == '"')
            {
                end = line.IndexOf('"', 1) + 1;
                if (end == 0)
                    return false;
            }
            else
            {
                end = line.Length;
                int first = line.IndexOf(' ');
                if (first >= 0 && !File.Exists(line))
                {
                    end = first;
                    for (int i = first; i >= 0; i = line.IndexOf(' ', i + 1))
                    {
                        string name = line.Substring(0, i);
                        if (File.Exists(name) || File.Exists(name + ".exe"))
                        {
                            end = i;
                            break;
                        }
                    }
                }
            }
            file = line.Substring(0, end);
            args = line.Substring(end).Trim();
            return true;
        }
    }
}
