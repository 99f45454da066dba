/*
 * Maps a base type to a list of registered entries, each optionally named, and produces objects
 * from them on request. Derived classes call Register and Deregister to change the map under a
 * writer lock. The Return and TryReturn family looks up an entry by base type and name under a
 * reader lock and passes it to OnReturn, or to OnReturnArgs when arguments are supplied. The Try
 * methods report failures through an exception value, and the Return methods throw that value.
 * TryReturnMapped is a non-generic path that uses the first entry for a Type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using Alvovio.Diag;

namespace Alvovio.Help.Factory
{
    [UnitTests(UnitTests.Type.AllMethods)]
    public abstract class TypeDictionary<T>
        where T : TypeInfo, new()
    {
        protected TypeDictionary() { }

        /// <summary>
        ///     This derrived function creates, and returns, a concrete derived type of the type passed in.
        /// </summary>
        /// <typeparam name="TBaseType">An instance of this typeinfo was searched for and found.</typeparam>
        /// <param name="typeInfo"></param>
        /// <returns>An object deriving from TBaseType type</returns>
        protected abstract TBaseType OnReturn<TBaseType>(TypeInfo typeInfo);

        /// <summary>
        /// This assists in removing all generic types inside performReturn,  by helping OnReturnMapped, which is non-generic, limit access
        /// to the current instance of TypeInfo - this is the info to create an instance from.
        /// </summary>
        /// <param name="typeInfo"></param>
        /// <returns>An object having been created by TypeInfo - most often will be a new instance of the same type.  Never null.</returns>
        protected virtual object OnReturnMapped(TypeInfo typeInfo)
        {
            // Uses the type's parameterless constructor. TypeInstance inherits this, so its mapped
            // path builds a new object instead of returning the stored one.
            return Activator.CreateInstance(typeInfo.Type);
        }

        /// <summary>
        ///   See Return(..).  This should be overidden to cause args to  be handled.
        /// </summary>
        /// <typeparam name="TBaseType">An instance deriving from TBaseType, is returned</typeparam>
        protected virtual TBaseType OnReturnArgs<TBaseType>(TypeInfo typeInfo, params object[] args)
        {
            throw new NotImplementedException(
                "Args was not null when TypeDictionary.ReturnOptionalArgs() called this.  The derived class must impelment OnReturnArgs().");
        }

        /// <summary>
        /// Keyed by the base type that callers ask for. Register allows each list at most one
        /// unnamed entry and one entry per distinct name.
        /// </summary>
        private readonly Dictionary<Type, List<T>> _Types = new Dictionary<Type, List<T>>();
        // Reads are frequent, and typically inline with other processing, so we allow multiple SimultaneousRead with this lock
        private readonly ReaderWriterLock _Rwl = new ReaderWriterLock();


        public void Clear()
        {
            // A timeout of -1 waits for the lock indefinitely.
            _Rwl.AcquireWriterLock(-1);
            try
            {
                _Types.Clear();
            }
            finally
            {
                _Rwl.ReleaseWriterLock();
            }
        }

        protected void Register<TBaseType>(string name, T typeInfo)
        {
            Register(typeof(TBaseType), name, typeInfo);
        }

        protected void Register(Type baseType, string name, T typeInfo)
        {
            _Rwl.AcquireWriterLock(-1);
            try
            {
                var elements = GetTypeInfos(baseType);
                // A null or empty name counts as unnamed, so a base type can have only one unnamed
                // entry, and a non-empty name must be unique within that base type. For example,
                // registering the name "a" twice for the same base type throws on the second call.
                T tElem = !string.IsNullOrEmpty(name) ? elements.Find(p => p.Name == name) : elements.Find(p => string.IsNullOrEmpty(p.Name));
                if (elements.Count != 0 && tElem != null)
                {
                    throw new InvalidProgramException(string.Format("Error: multiple implementations of type {0} registered",
                                                                    CreateErrorName(baseType, name)));
                }

                // GetTypeInfos returns a new, unstored empty list when the key is missing, so a
                // new list has to be added to the map. When the key exists but its list has been
                // emptied, the stored list is appended to.
                if (elements.Count == 0 && !_Types.ContainsKey(baseType))
                    _Types.Add(baseType, new List<T>
                    {
                        typeInfo
                    });
                else
                    elements.Add(typeInfo);
            }
            finally
            {
                _Rwl.ReleaseWriterLock();
            }
        }

        protected void Deregister(object instance)
        {
            Deregister(instance, string.Empty);
        }
        protected void Deregister(object instance, string name)
        {
            // The lookup uses the instance's runtime type, so it matches only entries registered
            // under that concrete type.
            Deregister(instance.GetType(), name);
        }
        protected void Deregister<TBaseType>(string name)
        {
            Deregister(typeof(TBaseType), name);
        }
        protected void Deregister(Type type, string name)
        {
            _Rwl.AcquireWriterLock(-1);
            try
            {
                // A named removal deletes every entry that has the name. An unnamed removal clears
                // the list only when it holds exactly one entry, and does nothing while other
                // entries remain. The emptied list stays in the map.
                var elements = GetTypeInfos(type);
                if (elements.Count != 0)
                {
                    if (!string.IsNullOrEmpty(name))
                        elements.RemoveAll(p => p.Name == name);
                    else if (elements.Count == 1)
                        elements.Clear();
                }
            }
            finally
            {
                _Rwl.ReleaseWriterLock();
            }
        }

        public TBaseType Return<TBaseType>()
        {
            return Return<TBaseType>(null);
        }
        public bool TryReturn<TBaseType>(out TBaseType retBaseType)
        {
            return TryReturn(null, out retBaseType);
        }

        public TBaseType Return<TBaseType>(string name)
        {
            // Passing null for the params array makes args itself null, which sends creation to
            // OnReturn instead of OnReturnArgs.
            return ReturnOptionalArgs<TBaseType>(name, null);
        }

        public bool TryReturn<TBaseType>(string name, out TBaseType retBaseType)
        {
            return TryReturnOptionalArgs(name, out retBaseType, null);
        }


        protected TBaseType ReturnOptionalArgs<TBaseType>(string name, params object[] args)
        {
            Exception ex;
            TBaseType obj;
            if (TryReturnOptionalArgs(name, out obj, out ex, args)) return obj;
            // Throws the exception built on the Try path, such as InvalidOperationException when
            // nothing is registered.
            throw ex;
        }

        protected bool TryReturnOptionalArgs<TBaseType>(string name, out TBaseType retBaseType, params object[] args)
        {
            Exception ex;
            return TryReturnOptionalArgs(name, out retBaseType, out ex, args);
        }

        protected MethodInfo FindPrivateMiByName(string uniqueName)
        {
            // Returns the first non-public instance method of the runtime type with this name,
            // which lets a derived class find its own private helpers. Overloads that share the
            // name are not told apart.
            foreach (MethodInfo mi in GetType().GetMethods((BindingFlags.NonPublic | BindingFlags.Instance)))
            {
                if (mi.Name != uniqueName) continue;
                return mi;
            }
            throw new Exception(String.Format("private '{0}' not found", uniqueName));
        }

        private bool TryReturnOptionalArgs<TBaseType>(string name, out TBaseType retBaseType, out Exception ex, params object[] args)
        {
            // The reader lock stays held through OnReturn, so a registration on another thread
            // waits until creation finishes.
            _Rwl.AcquireReaderLock(-1);
            try
            {
                T tElem = !string.IsNullOrEmpty(name) ? GetTypeInfos<TBaseType>().Find(p => p.Name == name) : GetTypeInfos<TBaseType>().Find(p => string.IsNullOrEmpty(p.Name));
                if (tElem != null)
                {
                    try
                    {
                        ex = null;
                        // Any non-null args, even an empty array, go to OnReturnArgs, whose base
                        // version throws NotImplementedException. That exception, like any other
                        // raised during creation, is caught below and returned through ex.
                        retBaseType = args == null ? OnReturn<TBaseType>(tElem) : OnReturnArgs<TBaseType>(tElem, args);
                        return true;
                    }
                    catch (MissingMethodException mme)
                    {
                        // Wraps the missing-constructor error with the argument list, which shows
                        // each argument's type name, or NULL for a null argument, inside
                        // parentheses. The original error is kept as the inner exception.
                        var sbArgs = new StringBuilder();
                        sbArgs.Append("(");
                        if (args != null && args.Length > 0)
                        {
                            foreach (object obj in args)
                            {
                                string strName = obj == null ? "NULL" : obj.GetType().Name;
                                sbArgs.AppendDelimited(strName, ",");
                            }
                        }
                        sbArgs.Append(")");
                        ex = new MissingMethodException
                            ("Args were: " + sbArgs, mme);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                }
                else
                {
                    ex =
                        new InvalidOperationException
                            (string.Format("Cannot create instance of {0} as concrete type not registered",
                                           CreateErrorName<TBaseType>(name)));
                }
            }
            finally
            {
                _Rwl.ReleaseReaderLock();
            }
            // Every failure path reaches this point with ex already set.
            retBaseType = default(TBaseType);
            return false;
        }


        // Used for building dynamic interface wrappers, at runtime
        protected bool TryReturnMapped(Type type, out object obj, out Exception ex)
        {
            _Rwl.AcquireReaderLock(-1);
            try
            {
                List<T> allofType;
                try
                {
                    allofType = GetTypeInfos(type);
                    if (allofType == null || allofType.Count == 0)
                        ex = new InvalidOperationException
                            (string.Format("Cannot create mapped instance of {0} as concrete type not registered",
                                           type));
                    else
                    try
                    {
                        ex = null;
                        // Names are ignored here, and the first entry registered for the type is
                        // used.
                        obj = OnReturnMapped(allofType[0]);
                        return true;
                    }
                    catch (MissingMethodException mme)
                    {
                        var sbArgs = new StringBuilder();
                        sbArgs.Append("(");
                        // This path passes no arguments, so the list is always empty parentheses.
                        sbArgs.Append(")");
                        ex = new MissingMethodException
                            ("Args were: " + sbArgs, mme);
                    }

                    catch (Exception e)
                    {
                        ex = e;
                    }
                }                
                catch (Exception e)
                {
                    ex = e;
                }
            }
            finally
            {
                _Rwl.ReleaseReaderLock();
            }
            // Every failure path reaches here with ex already set, so callers get null for obj and
            // can see why creation failed.
            obj = null;
            return false;
        }

        private List<T> GetTypeInfos<TBaseType>()
        {
            return GetTypeInfos(typeof(TBaseType));
        }

        private List<T> GetTypeInfos(Type type)
        {
            List<T> typeInfos;
            // A missing key yields a new empty list that is not stored, so lookups never add keys
            // to the map.
            return (!_Types.TryGetValue(type, out typeInfos)) ? new List<T>() : typeInfos;
        }

        private static string CreateErrorName<TBaseType>(string name)
        {
            return CreateErrorName(typeof(TBaseType), name);
        }

        private static string CreateErrorName(Type baseType, string name)
        {
            // Builds text such as 'Ns.IFoo' or 'Ns.IFoo' with name 'a' for error messages.
            return string.IsNullOrEmpty(name) ? string.Format("'{0}'", baseType.FullName) : string.Format("'{0}' with name '{1}'", baseType.FullName, name);
        }
    }
}
