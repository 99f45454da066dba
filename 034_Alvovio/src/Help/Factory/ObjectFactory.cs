/*
 * Creates objects of types named at run time. The assembly file is loaded through
 * VerifiedAssembly.LoadFrom and the type is looked up by its full name. Activator then builds an
 * instance with either the parameterless constructor or the one that best matches args, and the
 * result is cast to T.
 */
using System;
using System.Reflection;

using Alvovio.Diag;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.Factory
{
    /// <summary>
    /// Help class provides a method to create an object from any DLL file.
    /// </summary>
    [UnitTests(UnitTests.Type.AllMethods)]
    public class ObjectFactory
    {
        public static T CreateFromFile<T>(string dll, string fullName)
        {
            Assembly assembly = VerifiedAssembly.LoadFrom(dll);
            return (T)Activator.CreateInstance(assembly.GetType(fullName));
        }

        public static T CreateFromFile<T>(string dll, string fullName, params object[] args)
        {
            Assembly assembly = VerifiedAssembly.LoadFrom(dll);
            return (T)Activator.CreateInstance(assembly.GetType(fullName), args);
        }
    }

    public class TypeInfoInstance : TypeInfo
    {
        public object Instance { get; set; }
    }
}
