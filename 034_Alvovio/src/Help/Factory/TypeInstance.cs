/*
 * Registers existing objects against base types and returns the same object on each request
 * instead of creating new ones. An object can be registered under an explicit type, under its own
 * runtime type, under each interface it implements, or under each class in its inheritance chain
 * whose namespace starts with a given prefix. The bulk forms need a compile-time type argument, so
 * they close the private generic RegisterForAllInterfaces over each discovered type by reflection
 * and invoke it, which registers the object unnamed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Alvovio.Diag;


namespace Alvovio.Help.Factory
{
    [UnitTests(UnitTests.Type.AllMethods)]
    public class TypeInstance : TypeDictionary<TypeInfoInstance>
    {
        /// <summary>
        /// A static cache of the reflected helper, shared by all instances.
        /// </summary>
        private static MethodInfo _MiRegisterAllInterfaces;


        public void Register<TBaseType>(object instance)
        {
            Register<TBaseType>(instance, null);
        }

        public void Register(Type type, object instance)
        {
            Register(type, instance, string.Empty);
        }

        public void Register(Type type, object instance, string name)
        {
            TypeInfoInstance typeInfoInstance = new TypeInfoInstance()
            {
                Type = instance.GetType(),
                Name = name,
                Instance = instance
            };
            Register(type, name, typeInfoInstance);
        }

        public void Register<TBaseType>(object instance, string name)
        {
            TypeInfoInstance typeInfoInstance = new TypeInfoInstance()
            {
                Type = instance.GetType(),
                Name = name,
                Instance = instance
            };
            Register<TBaseType>(name, typeInfoInstance);
        }

        public void Register(object instance)
        {
            Register(instance, string.Empty);
        }

        public void Register(object instance, string name)
        {
            TypeInfoInstance typeInfoInstance = new TypeInfoInstance()
            {
                Type = instance.GetType(),
                Name = name,
                Instance = instance
            };
            Register(instance.GetType(), name, typeInfoInstance);
        }

        public void RegisterAllInterfaces(object instance)
        {
            foreach (var intf in instance.GetType().GetInterfaces())
            {
                MethodInfo miRegisterAllInterfaces = MiRegisterAllInterfaces.MakeGenericMethod(intf);
                // Each interface gets an unnamed entry. If an interface already has an unnamed
                // entry, the call throws, wrapped by reflection in a TargetInvocationException,
                // after the earlier interfaces have been registered.
                miRegisterAllInterfaces.Invoke(this, new[] { instance });
            }
        }

        public void RegisterAllClasses(object instance, IEnumerable<string> inNameSpaces)
        {
            var nameSpacesList = inNameSpaces.ToList();

            // Walks from the runtime type up the base chain and stops at the type whose BaseType
            // is null, so System.Object is never registered. For a class C derived from B, both C
            // and B are checked against the namespace list.
            for (Type type = instance.GetType();
                type.BaseType != null;
                type = type.BaseType)
            {
                if (ShouldRegister(type, nameSpacesList))
                {
                    // The following does: RegisterForAllInterfaces<TBaseType>(instance);
                    MethodInfo miRegisterAllInterfaces = MiRegisterAllInterfaces.MakeGenericMethod(type);
                    miRegisterAllInterfaces.Invoke(this, new[] { instance });
                }
            }
        }

        public void Deregister<TBaseType>(string name)
        {
            base.Deregister<TBaseType>(name);
        }
        public void Deregister(object instance)
        {
            // Removes entries under the instance's runtime type only, not under the interfaces or
            // base classes the bulk methods registered it with.
            base.Deregister(instance, string.Empty);
        }
        // The name is given with the instance
        public void Deregister(object instance, string name)
        {
            base.Deregister(instance, name);
        }

        private bool ShouldRegister(Type type, IEnumerable<string> inNameSpaces)
        {
            foreach (var s in inNameSpaces)
            {
                // Prefix match on the namespace, so "Alvovio.Diag" also accepts
                // "Alvovio.Diagnostics".
                if (type.Namespace.StartsWith(s))
                    return true;
            }
            return false;
        }

        protected override TBaseType OnReturn<TBaseType>(TypeInfo typeInfo)
        {
            // Returns the stored object itself. If the cast fails, TypeDictionary catches the
            // error and reports it through ex.
            return (TBaseType)((TypeInfoInstance)typeInfo).Instance;
        }

        private void RegisterForAllInterfaces<TBaseType>(object instance)
        {
            // We assume an empty name unless proven otherwise
            Register<TBaseType>(instance, null);
        }
        private MethodInfo MiRegisterAllInterfaces
        {
            get { return _MiRegisterAllInterfaces ?? (_MiRegisterAllInterfaces = FindPrivateMiByName("RegisterForAllInterfaces")); }
        }


        public object ReturnMapped(Type type)
        {
            object obj;
            Exception ex;
            // The base TryReturnMapped calls OnReturnMapped, which this class does not override.
            // The result is therefore a new object built with the parameterless constructor of the
            // registered instance's type, or null on failure.
            TryReturnMapped(type, out obj, out ex);
            return obj;
        }
    }
}
