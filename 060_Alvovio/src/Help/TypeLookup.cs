using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Alvovio.Help {
	// ======================================
	/// <summary>
	/// Maps each type marked with TAttr in the source assemblies (and any other type looked up) to
	/// the first class in the target assemblies that derives from it. Assemblies are looked for
	/// beside this one; a missing one is skipped.
	/// </summary>
	public abstract class TypeLookup<TAttr> where TAttr : Attribute {
		protected abstract List<String> TargetAssemblies { get; }
		protected abstract List<String> SourceAssemblies { get; }
		Dictionary<Type, Type> _Map;
		List<Type> _Targets;
		// ===============================================================
		/// <summary>The implementation of source, or null when there is none.</summary>
		public Type Lookup (Type source)
		{
			lock (this) {
				if (_Map == null)
					_Map = BuildMap();
				Type impl;
				if (!_Map.TryGetValue(source, out impl))
					_Map[source] = impl = _Targets.FirstOrDefault(t => t != source && source.IsAssignableFrom(t));
				return impl;
			}
		}
		// ---------------------------------------------------------------
		Dictionary<Type, Type> BuildMap ()
		{
			var map = new Dictionary<Type, Type>();
			var sources = SourceAssemblies.SelectMany(LoadTypes).Where(t => t.IsDefined(typeof(TAttr), false)).ToList();
			_Targets = TargetAssemblies.SelectMany(LoadTypes).Where(t => !t.IsAbstract && t.IsClass).ToList();
			foreach (Type type in _Targets) {
				foreach (Type source in sources)
					if (type != source && source.IsAssignableFrom(type) && !map.ContainsKey(source))
						map.Add(source, type);
			}
			return map;
		}
		// ---------------------------------------------------------------
		static IEnumerable<Type> LoadTypes (string fileName)
		{
			string name = Path.GetFileNameWithoutExtension(fileName);
			Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
			if (assembly == null) {
				// CodeBase names the original folder even when the assembly runs from a shadow copy.
				string dir = Path.GetDirectoryName(new Uri(typeof(TypeLookup<TAttr>).Assembly.CodeBase).LocalPath);
				string path = Path.Combine(dir, fileName);
				if (!File.Exists(path))
					return new Type[0];
				assembly = Assembly.LoadFrom(path);
			}
			try {
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e) {
				return e.Types.Where(t => t != null);
			}
		}
	}
	// ======================================
	/// <summary>
	/// Creates objects through the lookup TLookup: the implementation found for T, else T itself.
	/// </summary>
	public class TypeLookupImpl<TLookup, TAttr> where TLookup : TypeLookup<TAttr>, new() where TAttr : Attribute {
		static readonly TLookup _Lookup = new TLookup();
		static readonly Dictionary<Type, object> _Singletons = new Dictionary<Type, object>();
		// ===============================================================
		/// <summary>With singleton, every call for T returns the one instance made first.</summary>
		public static T Create<T> (bool singleton)
		{
			lock (_Singletons) {
				object instance;
				if (singleton && _Singletons.TryGetValue(typeof(T), out instance))
					return (T)instance;
				instance = Activator.CreateInstance(_Lookup.Lookup(typeof(T)) ?? typeof(T));
				if (singleton)
					_Singletons[typeof(T)] = instance;
				return (T)instance;
			}
		}
	}
}
