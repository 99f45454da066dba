using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Alvovio.Diag.Framework.NativeApi
{
    /// <summary>
    /// A command that runs in the NativeApi host process. The client calls Run; the host makes the same
    /// command from its id (FromId) and calls ExecuteCommand. Commands of one instance (ServerThread) share
    /// PersistentState in the host, so a connection opened by one command is there for the next.
    /// </summary>
    public abstract class NativeApiCmd
    {
        private static int s_last_instance;
        private static readonly Dictionary<int, Type> s_types = new Dictionary<int, Type>();
        private volatile bool m_canceled;

        protected NativeApiCmd()
        {
            ServerThread = Interlocked.Increment(ref s_last_instance);
        }

        /// <summary>The id of the command type, the same in every process: a hash of the type's full name.</summary>
        public int CmdId
        {
            get { return IdOf(GetType()); }
        }

        /// <summary>The instance the command runs for.</summary>
        public int ServerThread { get; private set; }

        /// <summary>State the host keeps between commands of the same instance.</summary>
        public object PersistentState { get; set; }

        public bool IsCanceled
        {
            get { return m_canceled; }
        }

        public void Cancel()
        {
            m_canceled = true;
        }

        /// <summary>Do the work in the host.</summary>
        protected abstract object Execute(object parameter);

        public T ExecuteCommand<T>(object parameter)
        {
            return (T)Execute(parameter);
        }

        /// <summary>Run the command in the host that server started; throws if it fails or times out.</summary>
        public void Run<T>(NativeApiServer server, object parameter, out T result, int timeout_ms)
        {
            result = (T)server.Execute(this, parameter, timeout_ms);
        }

        public void Run<T>(out T result, int timeout_ms)
        {
            Run(NativeApiServer.Current, null, out result, timeout_ms);
        }

        /// <summary>Make the command of the given id, for the given instance (host side).</summary>
        public static NativeApiCmd FromId(int cmdId, int instanceId)
        {
            Type type = FindType(cmdId);
            if (type == null)
                throw new ArgumentException("Unknown NativeApi command id " + cmdId, "cmdId");
            var cmd = (NativeApiCmd)Activator.CreateInstance(type, true);
            cmd.ServerThread = instanceId;
            return cmd;
        }

        internal static int IdOf(Type type)
        {
            // FNV-1a: string.GetHashCode differs between 32- and 64-bit processes.
            uint hash = 2166136261;
            foreach (char c in type.FullName)
                hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        /// <summary>Look for the command type in the loaded assemblies, then in the assemblies beside the program.</summary>
        private static Type FindType(int cmdId)
        {
            lock (s_types)
            {
                Type type;
                if (s_types.TryGetValue(cmdId, out type))
                    return type;

                IEnumerable<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies();
                type = assemblies.SelectMany(CommandTypes).FirstOrDefault(t => IdOf(t) == cmdId);
                if (type == null)
                {
                    var loaded = new HashSet<string>(assemblies.Where(a => !a.IsDynamic).Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
                    foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                    {
                        if (loaded.Contains(Path.GetFileNameWithoutExtension(file)))
                            continue;
                        try
                        {
                            type = CommandTypes(Assembly.LoadFrom(file)).FirstOrDefault(t => IdOf(t) == cmdId);
                        }
                        catch (Exception)
                        {
                            continue; // not a .NET assembly, or one that does not load here
                        }
                        if (type != null)
                            break;
                    }
                }
                if (type != null)
                    s_types[cmdId] = type;
                return type;
            }
        }

        private static IEnumerable<Type> CommandTypes(Assembly assembly)
        {
            // only assemblies that can hold a command: loading every type of others can overflow Mono's stack (ZstdSharp)
            Assembly own = typeof(NativeApiCmd).Assembly;
            if (assembly != own && !assembly.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name))
                return new Type[0];
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            catch (Exception)
            {
                return new Type[0];
            }
            return types.Where(t => t != null && !t.IsAbstract && typeof(NativeApiCmd).IsAssignableFrom(t));
        }
    }
}
