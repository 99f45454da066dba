/*
 * Static front over three registries: one shared instance registry and two type factories, one per
 * TranslationContext. Each type-factory method compares the context with TranslationContext.Sdb,
 * which is also every default, so Sdb selects the Sdb factory and any other value selects the
 * local one. The instance methods (Register(object), Return, TryReturn, ClearInstance) always go
 * to the single instance registry and take no context. A pair registered in only one factory is
 * visible only to Create calls made with the matching context.
 */
using Alvovio.Help.Factory;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag
{
    public static class SdFactory
    {
        /// <summary>
        /// One registry for both contexts; it holds ready objects, which the Current properties of
        /// the Globals classes read through Return.
        /// </summary>
        private static readonly TypeInstance            _TypeInstance         = new TypeInstance();
        private static readonly TypeFactory             _TypeFactorySdb       = new TypeFactory();
        /// <summary>
        /// Receives every non-Sdb context, so a type registered only here is not found by calls
        /// that keep the default context.
        /// </summary>
        private static readonly TypeFactory             _TypeFactoryLocal     = new TypeFactory();

        #region TypeFactory

        /// <summary>
        /// RegisterTypes finds this overload by reflection as the only public static Register with
        /// two generic arguments and one parameter; adding another overload of that shape would
        /// change what it finds.
        /// </summary>
        public static void          Register<TBaseType, TActualType>(TranslationContext context = TranslationContext.Sdb)
        {
            if (context == TranslationContext.Sdb)
                _TypeFactorySdb.Register<TBaseType, TActualType>();
            else
                _TypeFactoryLocal.Register<TBaseType, TActualType>();
        }
        public static void          Register<TBaseType, TActualType>(string name, TranslationContext context = TranslationContext.Sdb)
        {
            if (context == TranslationContext.Sdb)
                _TypeFactorySdb.Register<TBaseType, TActualType>(name);
            else
                _TypeFactoryLocal.Register<TBaseType, TActualType>(name);
        }
        /// <summary>
        /// Each pair maps Key as the base type to Value as the actual type.
        /// </summary>
        public static void          Register(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<System.Type, System.Type>> list, TranslationContext context = TranslationContext.Sdb)
        {
            if (context == TranslationContext.Sdb)
                _TypeFactorySdb.Register(list);
            else
                _TypeFactoryLocal.Register(list);
        }

        /// <summary>
        /// Semi-singleton instance per type (e.g. SymDiag.Current)
        /// </summary>
        public static void          Register(object instance)                       { Register(instance, string.Empty); }
        /// <summary>
        /// The one-argument form passes string.Empty as the name, while the generic
        /// Register&lt;TBaseType&gt;(object) below passes null.
        /// </summary>
        public static void          Register(object instance, string name)          { _TypeInstance.Register(instance, name); }

        /// <summary>
        /// Builds through the factory of the given context, not from the instance registry; Return
        /// is the lookup for registered objects.
        /// </summary>
        public static TBaseType         Create<TBaseType>(TranslationContext context = TranslationContext.Sdb)              { return context == TranslationContext.Sdb ? _TypeFactorySdb.Return<TBaseType>() : _TypeFactoryLocal.Return<TBaseType>(); }
        public static bool              TryCreate<TBaseType>(out TBaseType retBaseType, TranslationContext context = TranslationContext.Sdb)  { return context == TranslationContext.Sdb ? _TypeFactorySdb.TryReturn(out retBaseType) : _TypeFactoryLocal.TryReturn(out retBaseType); }
        public static TBaseType         Create<TBaseType>(string name, TranslationContext context = TranslationContext.Sdb) { return context == TranslationContext.Sdb ? _TypeFactorySdb.Return<TBaseType>(name) : _TypeFactoryLocal.Return<TBaseType>(name); }
        public static bool              TryCreate<TBaseType>(string name, out TBaseType retBaseType, TranslationContext context = TranslationContext.Sdb) { return context == TranslationContext.Sdb ? _TypeFactorySdb.TryReturn(name, out retBaseType) : _TypeFactoryLocal.TryReturn(name, out retBaseType); }

        /// <summary>
        /// The name is string.Empty here; because args follow the optional context, positional
        /// arguments can only be given after an explicit context value, unless they are passed by
        /// name.
        /// </summary>
        public static TBaseType         CreateArgs<TBaseType>(TranslationContext context = TranslationContext.Sdb, params object[] args)                                 { return context == TranslationContext.Sdb ? _TypeFactorySdb.ReturnArgs<TBaseType>(string.Empty, args)     : _TypeFactoryLocal.ReturnArgs<TBaseType>(string.Empty, args); }
        public static bool              TryCreateArgs<TBaseType>(out TBaseType retBaseType, TranslationContext context = TranslationContext.Sdb, params object[] args)  { return context == TranslationContext.Sdb ? _TypeFactorySdb.TryReturnArgs(string.Empty, out retBaseType, args)  : _TypeFactoryLocal.TryReturnArgs(string.Empty, out retBaseType, args); }
        public static bool              TryCreateArgs<TBaseType>(string name, out TBaseType retBaseType, TranslationContext context = TranslationContext.Sdb, params object[] args)    { return context == TranslationContext.Sdb ? _TypeFactorySdb.TryReturnArgs(name, out retBaseType, args)         : _TypeFactoryLocal.TryReturnArgs(name, out retBaseType, args); }
        public static TBaseType         CreateNamedArgs<TBaseType>(string name, TranslationContext context = TranslationContext.Sdb, params object[] args)               { return context == TranslationContext.Sdb ? _TypeFactorySdb.ReturnArgs<TBaseType>(name, args)             : _TypeFactoryLocal.ReturnArgs<TBaseType>(name, args); }

        /// <summary>
        /// Has no default context and clears only the chosen factory; registered instances stay.
        /// </summary>
        public static void          ClearTypes(TranslationContext context)              { if (context == TranslationContext.Sdb) _TypeFactorySdb.Clear(); else _TypeFactoryLocal.Clear(); }

        #endregion

        #region TypeInstance

        /// <summary>
        /// Registers the object under TBaseType with a null name.
        /// </summary>
        public static void          Register<TBaseType>(object instance)                    { _TypeInstance.Register<TBaseType>(instance, null); }
        public static void          Register<TBaseType>(object instance, string name)       { _TypeInstance.Register<TBaseType>(instance, name); }
        public static void          ClearInstance<TBaseType>(string name)                   { _TypeInstance.Deregister<TBaseType>(name); }

        public static void          ClearInstance(object instance)                          { _TypeInstance.Deregister(instance); }
        public static void          ClearInstance(object instance, string name)             { _TypeInstance.Deregister(instance, name); }

        public static void          RegisterAllInterfaces(object instance)                  { _TypeInstance.RegisterAllInterfaces(instance); }
        public static void          RegisterAllClasses(object instance, System.Collections.Generic.IEnumerable<string> inNameSpaces)    { _TypeInstance.RegisterAllClasses(instance, inNameSpaces); }
        /// <summary>
        /// Looks up the instance registry only; type pairs registered in either factory are not
        /// consulted.
        /// </summary>
        public static TBaseType         Return<TBaseType>()                                     { return _TypeInstance.Return<TBaseType>(); }
        public static bool              TryReturn<TBaseType>(out TBaseType retBaseType)         { return _TypeInstance.TryReturn(out retBaseType); }
        public static TBaseType         Return<TBaseType>(string name)                          { return _TypeInstance.Return<TBaseType>(name); }
        public static bool              TryReturn<TBaseType>(string name, out TBaseType retBaseType) { return _TypeInstance.TryReturn(name, out retBaseType); }

        /// <summary>
        /// Falls back to default_value when the unnamed lookup fails, e.g.
        /// TryReturn&lt;UiSdb&gt;(null) yields null if no UiSdb is registered.
        /// </summary>
        public static TBaseType         TryReturn<TBaseType>(TBaseType default_value)           { TBaseType retBaseType; return _TypeInstance.TryReturn(out retBaseType) ? retBaseType : default_value; }
        #endregion
    }
}
