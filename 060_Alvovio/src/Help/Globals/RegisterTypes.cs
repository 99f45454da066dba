/*
 * Abstract base that registers base-to-actual type pairs in SdFactory. Subclasses supply the pairs
 * through InitalInitTypes and BackgroundInitTypes and add further work in OnInitialRegister and
 * OnBackgroundRegister, which run after their pairs are registered. Each pair is registered by
 * calling SdFactory's generic Register through reflection, with the MethodInfo looked up once and
 * cached in a static field shared by all subclasses. On startup each list goes into the Local
 * factory before the Sdb factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Alvovio.Diag;
using Alvovio.Diag.Framework;


namespace Alvovio.Help.Globals
{
    public class RegisterType
    {
        public System.Type TBaseType { get; set; }
        public System.Type TActualType { get; set; }

        public RegisterType(System.Type tBaseType, System.Type tActualType)
        {
            TBaseType = tBaseType;
            TActualType = tActualType;
        }
    }

    public abstract class RegisterTypes
    {
        private static MethodInfo _MiBrileRoFactory;
        /// <summary>
        /// Looked up on first use; a failed lookup throws and leaves the field null, so the next
        /// use searches again.
        /// </summary>
        private MethodInfo          MiBrileRoFactory                { get { return _MiBrileRoFactory ?? (_MiBrileRoFactory = FindBrileRoFactoryMiInfo()); } }

        /// <summary>
        /// The default getters build a new dictionary on each read, so the startup path, which
        /// reads the property twice, works on two separate copies.
        /// </summary>
        protected virtual IDictionary<System.Type, System.Type> InitalInitTypes => new Dictionary<System.Type, System.Type>();
        protected virtual IDictionary<System.Type, System.Type> BackgroundInitTypes => new Dictionary<System.Type, System.Type>();

        public virtual void             OnInitialRegister()
        {
        }

        public virtual void             OnBackgroundRegister()
        {
        }

        /// <summary>
        /// At startup Db.DbFactory is set and ICopyDatabase and the pairs go to the local factory
        /// first. The pairs then always go to the Sdb factory.
        /// </summary>
        public void                     InitialRegister(bool isStartup)
        {
            if (isStartup)
            {
                // The database provider and the copier of the template database serve every OS.
                Db.DbFactory = DbFactory.Init(AppDomain.CurrentDomain.BaseDirectory, Path.DirectorySeparatorChar == '/' ? PlatformId.Unix : PlatformId.Windows);
                // ICopyDatabase goes only to the Local factory, and only on startup.
                SdFactory.Register<ICopyDatabase, CopyDatabase>(TranslationContext.Local);
                Register(InitalInitTypes, TranslationContext.Local);
            }
            // Runs on every call, so the Sdb factory receives the pairs whether or not this is
            // startup.
            Register(InitalInitTypes);
            OnInitialRegister();
        }
        public void                     BackgroundRegister(bool isStartup = false)
        {
            if (isStartup)
                Register(BackgroundInitTypes, TranslationContext.Local);
            Register(BackgroundInitTypes);
            OnBackgroundRegister();
        }

        void                            Register(IEnumerable<KeyValuePair<System.Type, System.Type>> list, TranslationContext context = TranslationContext.Sdb)
        {
            foreach (KeyValuePair<System.Type, System.Type> pair in list)
            {
                // Closes Register<Key, Value>; the method is static, so the target passed to
                // Invoke is ignored, and the context must be in the array because reflection does
                // not fill optional parameters.
                MethodInfo mi = MiBrileRoFactory.MakeGenericMethod(pair.Key, pair.Value);
                mi.Invoke(this, new object[] { context });
            }
        }

        /// <summary>
        /// Returns SdFactory.Register&lt;TBaseType, TActualType&gt;(TranslationContext), and throws if
        /// it is not found.
        /// </summary>
        private static MethodInfo               FindBrileRoFactoryMiInfo()
        {
            // Selects by name and by counts of generic arguments and parameters only, not by
            // parameter type.
            foreach (MethodInfo mi in typeof(SdFactory).GetMethods(BindingFlags.Public | BindingFlags.Static))
                if (mi.Name == @"Register" && mi.GetGenericArguments().Length == 2 && mi.GetParameters().Length == 1)
                    return mi;
            throw new System.Exception("BrileRoFactory.Register<TBaseType, TActualType>(TranslationContext context = TranslationContext.Sdb) not found");
        }
    }
}
