using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.ComponentModel;
using System.Threading;
namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Baseclass for type-safe objects that fire property-changed events.
    /// </summary>
    public abstract class NotifyPropertyChanged : IPropertyChanged, INotifyPropertyChanged, IOnPropertyChanged
    {
        /// <summary>
        /// Maps a property name to every property that must also be notified when it changes,
        /// directly or through chains of DependsOn.
        /// </summary>
        private Dictionary<string, HashSet<string>> _dependencies;

        private void MapDependencies()
        {
            Type runtimeClass = this.GetType();
            // Reflect over all properties with dependencies and map each dependency to a property.
            // For example: [DependsOn("A", "B"] public int C { ... } will result in A => {C}, B => {C} 
            Monitor.Enter(_saved_dependencies);
            try
            {
                // Another instance of the same runtime class may already have built the map; that
                // shared dictionary is reused.
                if (_saved_dependencies.TryGetValue(runtimeClass.AssemblyQualifiedName, out _dependencies))
                    return;

                _dependencies = new Dictionary<string, HashSet<string>>();
                var triggers = new Dictionary<string, HashSet<string>>();
                foreach (var prop in runtimeClass.GetProperties())
                {
                    var attribs = prop.GetCustomAttributes(typeof(DependsOnAttribute), false);
                    foreach (var attrib in attribs)
                    {
                        foreach (var dependency in (attrib as DependsOnAttribute).Properties)
                        {
                            AddDependency(prop.Name, dependency, triggers);
                        }
                    }
                }

                foreach (var kvp in _dependencies)
                {
                    // Drops self-references that closure over a cycle can add, e.g. A on B and B
                    // on A would otherwise list A under A.
                    kvp.Value.Remove(kvp.Key);
                }

                // Carefully file away the dependencies - other threads could be initializing simultaneously
                _saved_dependencies[runtimeClass.AssemblyQualifiedName] = _dependencies;
            }
            finally
            {
                Monitor.Exit(_saved_dependencies);
            }
        }

        /// <summary>
        /// a depends on b. triggers holds, per property, the properties it depends on;
        /// _dependencies holds the reverse. Both are kept transitively closed, e.g. C on B then B
        /// on A gives A =&gt; {B, C}.
        /// </summary>
        private void AddDependency(string a, string b, Dictionary<string, HashSet<string>> triggers)
        {
            if (a == b) return; // Ignore cycles of length 1

            var aTriggers = GetOrCreate(triggers, a);
            if (!aTriggers.Contains(b))
            {
                aTriggers.Add(b);
                var bRequiresA = GetOrCreate(_dependencies, b);
                bRequiresA.Add(a);

                // Properties that depend on a must now also depend on b and on everything b
                // depends on.
                var aRequiresUs = Get(_dependencies, a) ?? new HashSet<string>();
                var uRequiresB = Get(triggers, b) ?? new HashSet<string>();

                foreach (var c in uRequiresB)
                {
                    if (a != c)
                    {
                        aTriggers.Add(c);
                        _dependencies[c].Add(a);
                    }
                }

                foreach (var anyUtriggersb in aRequiresUs)
                {
                    var anyUtriggers = triggers[anyUtriggersb];

                    if (b != anyUtriggersb)
                    {
                        bRequiresA.Add(anyUtriggersb);
                        anyUtriggers.Add(b);
                    }

                    foreach (var c in uRequiresB)
                    {
                        if (c != anyUtriggersb)
                        {
                            _dependencies[c].Add(anyUtriggersb);
                            anyUtriggers.Add(c);
                        }
                    }
                }
            }
        }

        private HashSet<string> GetOrCreate(Dictionary<string, HashSet<string>> dict, string key)
        {
            HashSet<string> val;
            if (!dict.TryGetValue(key, out val))
            {
                val = new HashSet<string>();
                dict[key] = val;
            }
            return val;
        }

        private HashSet<string> Get(Dictionary<string, HashSet<string>> dict, string key)
        {
            HashSet<string> val;
            if (!dict.TryGetValue(key, out val))
            {
                return null;
            }
            return val;
        }

        // This dictionary is used to store the dependency graph (i.e., the property changed event dependencies) for different run time classes. 
        // By sharing this dictionary between all instances of the various run time classes, we can avoid building the graph each time a new object
        // is instantiated (and thereby aliviate some performance overhead).
        private static Dictionary<string, Dictionary<string, HashSet<string>>> _saved_dependencies = new Dictionary<string, Dictionary<string, HashSet<string>>>();

        #region INotifyPropertyChanged
        private PropertyChangedEventHandler _property_changed;
        /// <summary>
        /// Lock-free add and remove: retries the compare-exchange until no other thread changed the
        /// delegate in between, so no subscription is lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged {
            add {
                PropertyChangedEventHandler old_val;
                PropertyChangedEventHandler current_val = _property_changed;

                do {
                    old_val = current_val;
                    PropertyChangedEventHandler new_val = (PropertyChangedEventHandler) Delegate.Combine(old_val, value);
                    current_val = System.Threading.Interlocked.CompareExchange(ref _property_changed, new_val, old_val);
                } while (current_val != old_val);
            }
            remove {
                PropertyChangedEventHandler old_val;
                PropertyChangedEventHandler current_val = _property_changed;

                do {
                    old_val = current_val;
                    PropertyChangedEventHandler new_val = (PropertyChangedEventHandler) Delegate.Remove(old_val, value);
                    current_val = System.Threading.Interlocked.CompareExchange(ref _property_changed, new_val, old_val);
                } while (current_val != old_val);
            }
        }
        #endregion

        #region IPropertyChanged
        /// <summary>
        /// Fires a property changed event for the property with the given name, as well as any property dependent upon it, if any.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            // The dependency map is built lazily and only once there are subscribers.
            PropertyChangedEventHandler handler = _property_changed;
            if (handler != null) // if no subscribers, then there is nothing to do!
            {
                // Build the dependency graph between properties the first time OnPropertyChanged is called
                if (_dependencies == null)
                    MapDependencies();

                handler(this, new PropertyChangedEventArgs(propertyName));

                HashSet<string> properties;
                // Each dependent is notified once, since the map is already transitive;
                // notification order follows the HashSet and is not fixed.
                if (_dependencies.TryGetValue(propertyName, out properties))
                {
                    foreach (var prop in properties)
                        handler(this, new PropertyChangedEventArgs(prop));
                }
            }
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Raises the change event only when the value really differs; null to null is not a
        /// change.
        /// </summary>
        protected void Set<T>(string name, ref T field, T value) where T : IEquatable<T>
        {
            bool update = false;
            if (field == null)
            {
                update = (value != null);
            }
            else
            {
                update = !field.Equals(value);
            }

            if (update)
            {
                field = value;
                OnPropertyChanged(name);
            }
        }
        #endregion
    }
}
