/*
 * Registers concrete types against base types and creates a new instance of the concrete type on
 * each request through Activator.CreateInstance, with or without constructor arguments.
 * Registering from a list of type pairs goes through reflection. The private generic
 * ForRegisterByList is found once, closed over each pair with MakeGenericMethod, and invoked with
 * an empty name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Alvovio.Diag;


namespace Alvovio.Help.Factory
{
    [UnitTests(UnitTests.Type.AllMethods)]
    public class TypeFactory : TypeDictionary<TypeInfo>
    {
        /// <summary>
        /// The field is static, so once the first list registration has found the method, every
        /// instance reuses it.
        /// </summary>
        private static MethodInfo _MiRegister;

        private MethodInfo MiRegister
        {
            get { return _MiRegister ?? (_MiRegister = FindRegisterMiInfo()); }
        }

        public TypeFactory()
        {

        }

        public TypeFactory(IEnumerable<KeyValuePair<Type, Type>> list)
        {
            Register(list);
        }

        public void Register<TBaseType, TActualType>()
        {
            Register<TBaseType, TActualType>(null);
        }

        public void Register<TBaseType, TActualType>(string name)
        {
            TypeInfo typeInfo = new TypeInfo()
            {
                Type = typeof(TActualType),
                Name = name
            };
            Register<TBaseType>(name, typeInfo);
        }

        public void Register(IEnumerable<KeyValuePair<Type, Type>> list)
        {
            foreach (var kv in list)
            {
                MethodInfo miRegister = MiRegister.MakeGenericMethod(kv.Key, kv.Value);
                // Each pair is registered unnamed, so a second pair with the same base type makes
                // the call throw InvalidProgramException. Reflection wraps that exception in a
                // TargetInvocationException.
                miRegister.Invoke(this, new[] { string.Empty });
            }
        }

        public TBaseType ReturnArgs<TBaseType>(string name, params object[] args)
        {
            return ReturnOptionalArgs<TBaseType>(name, args);
        }

        public bool TryReturnArgs<TBaseType>(string name, out TBaseType retBaseType, params object[] args)
        {
            return TryReturnOptionalArgs(name, out retBaseType, args);
        }

        public object ReturnMapped(Type type)
        {
            object obj;
            Exception ex;
            // The exception is discarded, so any failure simply returns null.
            TryReturnMapped(type, out obj, out ex);
            return obj;
        }



        protected override TBaseType OnReturn<TBaseType>(TypeInfo typeInfo)
        {
            return (TBaseType)Activator.CreateInstance(typeInfo.Type);
        }

        protected override TBaseType OnReturnArgs<TBaseType>(TypeInfo typeInfo,
                                                                     params object[] args)
        {
            // Chooses the constructor that matches the runtime types of args. When none matches, a
            // MissingMethodException is raised, and TypeDictionary wraps it with the argument
            // types.
            return (TBaseType)Activator.CreateInstance(typeInfo.Type, args);
        }

        private void ForRegisterByList<TBaseType, TActualType>(string name)
        {
            Register<TBaseType, TActualType>(name);
        }

        private MethodInfo FindRegisterMiInfo()
        {
            foreach (MethodInfo mi in GetType().GetMethods((BindingFlags.NonPublic | BindingFlags.Instance)))
            {
                if (mi.Name != "ForRegisterByList") continue;
                return mi;
            }
            throw new Exception("private ForRegisterByList not found");
        }
    }
}
