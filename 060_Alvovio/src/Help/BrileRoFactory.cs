using System;
using System.Collections.Generic;
namespace Alvovio.Help
{
	public static class BrileRoFactory {
		public static T Create<T>()
		{
			Type t;
			// Each call builds a new instance through the parameterless constructor of the
			// registered type; a type without one fails here.
			if (_TypeDictionary.TryGetValue(typeof(T), out t)) {
				return (T)Activator.CreateInstance(t);
			}
			throw new InvalidOperationException("Cannot create instance of " + typeof(T).FullName + " - concrete type not registered");
		}
		public static void Register(Type basetype, Type actualtype)
		{
			// A base type may be registered only once, so a second implementation loaded from
			// another assembly stops start-up instead of silently replacing the first.
			if (_TypeDictionary.ContainsKey(basetype)) { throw new InvalidProgramException("Error: multiple implementations of type " + basetype.FullName + " registered"); }

			_TypeDictionary[basetype] = actualtype;
		}

        /// <summary>
        /// Not synchronized; registration is expected to finish before Create is called from other
        /// threads.
        /// </summary>
        private static Dictionary<Type, Type> _TypeDictionary = new Dictionary<Type, Type>();
    }
}
