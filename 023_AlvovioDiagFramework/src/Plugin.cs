using System;
using System.Collections.Generic;
using System.Reflection;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// One plug-in file: Load creates every type in it that is a T, runs its init method and keeps
    /// the instances in PluginList.
    /// </summary>
    public class Plugin<T>
    {
        private readonly List<T> _PluginList = new List<T>();

        public List<T> PluginList { get { return _PluginList; } }

        /// <summary>
        /// initFunction names the method each instance is started with (Init takes the source); a
        /// type without it is kept as created.
        /// </summary>
        public void Load(string file, string initFunction)
        {
            Assembly assembly = VerifiedAssembly.LoadFile(file);
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(T).IsAssignableFrom(type))
                    continue;
                T instance = (T)Activator.CreateInstance(type);
                MethodInfo init = type.GetMethod(initFunction);
                if (init != null)
                {
                    object[] args = new object[init.GetParameters().Length];
                    if (args.Length > 0)
                        args[0] = new ObjectName();
                    init.Invoke(instance, args);
                }
                _PluginList.Add(instance);
            }
        }
    }
}
