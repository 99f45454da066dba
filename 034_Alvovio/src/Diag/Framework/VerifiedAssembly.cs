/*
 * Loads assemblies by path, with an optional verification hook. Each load first resolves the file
 * with NormalizeExtension. If a derived class has installed itself as Current, its Verify override
 * then runs before the runtime's LoadFile or LoadFrom, so a Verify that throws prevents the load.
 * The base Verify does nothing.
 */
using System.IO;
using System.Reflection;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Loads DLLs - optionally verifying their signatures first.
    /// </summary>
    public abstract class VerifiedAssembly
    {
        private static VerifiedAssembly _current;

        // Loading assemblies in the directory of the executable
        public static Assembly LoadFileInExeDir(string filename)
        {
            // The combined path already contains a directory, so NormalizeExtension only adds an
            // extension when one is needed.
            return LoadFile(Path.Combine(ExecutionDir, filename));
        }

        public static Assembly LoadFromExeDir(string filename)
        {
            return LoadFrom(Path.Combine(ExecutionDir, filename));
        }
        
        // Full versions for those wanting to mimic Assembly.LoadFrom
        public static Assembly LoadFile(string path)
        {
            path = NormalizeExtension(path);
            if (Current != null)
                Current.Verify(path);
            return Assembly.LoadFile(path);
        }
        
        public static Assembly LoadFrom(string path)
        {
            path = NormalizeExtension(path);
            if (Current != null)
                Current.Verify(path);
            return Assembly.LoadFrom(path);
        }


        // Without an existing file at the path, try the dll extension first, then exe
        private static string NormalizeExtension(string path)
        {
            try
            {
                // A bare name such as Plugin is resolved against ExecutionDir and then tried as
                // is, as Plugin.dll and as Plugin.exe, and the first existing file wins. If none
                // exists, or a check throws, the path is returned with whatever changes were made
                // so far.
                if (!path.Contains("/") && !path.Contains("\\"))
                    path = Path.Combine(ExecutionDir, path);                
                if (File.Exists(path))
                    return path;
                var checkPathDLL = path + ".dll";
                if (File.Exists(checkPathDLL))
                    return checkPathDLL;
                var checkPathExe = path + ".exe";
                if (File.Exists(checkPathExe))
                    return checkPathExe;
            }
            catch 
            {
            }
            return path;
        }

        protected static VerifiedAssembly Current
        {
            get { return _current; }
            set { _current = value; }
        }

        protected virtual void Verify(string path)
        {
        }

        public static string ExecutionDir
        {
            // Taken from the location of the assembly that contains VerifiedAssembly.
            get { return Path.GetDirectoryName(typeof(VerifiedAssembly).Assembly.Location); }
        }
    }
}
