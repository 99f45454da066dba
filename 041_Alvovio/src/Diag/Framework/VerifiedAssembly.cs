/*
 * Loads assemblies through Assembly.LoadFile or LoadFrom after it resolves bare names against the
 * directory of this assembly and hands the path to an optional verifier. Current holds one static
 * instance whose Verify override runs before each load. When Current is null no check is made, and
 * the base Verify does nothing.
 */
using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace Alvovio.Diag.Framework
{
    public abstract class VerifiedAssembly
    {
        static public Assembly LoadFileInExeDir(string filename)
        {
            return LoadFile(Path.Combine(ExecutionDir, filename));
        }

        static public Assembly LoadFromExeDir(string filename)
        {
            return LoadFrom(Path.Combine(ExecutionDir, filename));
        }

        static public Assembly LoadFile(string path)
        {
            path = NormalizeExtension(path);

            // Verify runs before the load, so an override that throws stops the assembly from
            // being loaded.
            if (Current != null)
                Current.Verify(path);

            return Assembly.LoadFile(path);
        }

        static public Assembly LoadFrom(string path)
        {
            path = NormalizeExtension(path);

            if (Current != null)
                Current.Verify(path);

            return Assembly.LoadFrom(path);
        }

        /// <summary>
        /// A name with no slash or backslash is taken as relative to ExecutionDir, and the path is
        /// then tried as is, with .dll and with .exe. For example, "Tools" becomes
        /// ExecutionDir\Tools.dll if only that file exists. If no candidate exists, or a check
        /// throws, the last path is returned unchanged.
        /// </summary>
        static string NormalizeExtension(string path)
        {
            try
            {
                if (!path.Contains("/") && !path.Contains(@"\"))
                {
                    path = Path.Combine(ExecutionDir, path);
                }

                if (File.Exists(path))
                {
                    return path;
                }

                string newPath = path + ".dll";
                if (File.Exists(newPath))
                {
                    return newPath;
                }

                newPath = path + ".exe";
                if (File.Exists(newPath))
                {
                    return newPath;
                }
            }
            catch {
                // ignore all
            }

            return path;
        }

        static protected VerifiedAssembly Current
        {
            get;
            set;
        }

        virtual protected void Verify(string path)
        {
        }

        static public string ExecutionDir
        {
            get
            {
                return Path.GetDirectoryName(typeof(VerifiedAssembly).Assembly.Location);
            }
        }
    }
}
