/*
 * Stores and loads objects of type T through SdVarClass. Static lookups build a throwaway T only
 * to derive its key. Instance methods write or update the object, tagged with its assembly file
 * name and an ObjectName.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Framework;

#endregion

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Every lookup calls Activator.CreateInstance, so T needs a public parameterless constructor.
    /// </summary>
    public abstract class DbVarClass<T>
    {
        protected virtual string Dll
        {
            get
            {
                // CodeBase is a URI; GetFileName keeps its last segment, the assembly file name.
                return Path.GetFileName(typeof (T).Assembly.CodeBase);
            }
        }

        protected virtual ObjectName Source
        {
            get
            {
                return new ObjectName(this);
            }
        }

        public static T Lookup(Db db, string executionDir)
        {
            var value = (T) Activator.CreateInstance(typeof (T));
            // The new instance serves only to build the ObjectName key.
            return SdVarClass.Lookup<T>(db, new ObjectName(value), executionDir);
        }

        public static T Lookup(Db db, string executionDir, long rowid)
        {
            var value = (T) Activator.CreateInstance(typeof (T));
            return SdVarClass.Lookup<T>(db, rowid, executionDir);
        }

        public static List<T> LookupList(Db db, string executionDir)
        {
            var cls = (T) Activator.CreateInstance(typeof (T));

            var list = new List<T>();

            var where = new SqlWhere();
            where.And(SdVarClassTbl.Source, SqlWhere.Operator.Eq, cls.GetType().FullName);

            var lookup = SdVarClass.LookupList(db, where);

            foreach (var lookupItem in lookup)
            {
                // Each row is rebuilt from executionDir and cast to T; a row that is not a T
                // throws on the cast.
                list.Add((T) lookupItem.GetObject(executionDir));
            }

            return list;
        }


        public long Write(Db db)
        {
            var varClass = new SdVarClass(Dll, this, Source);
            return varClass.Write(db);
        }

        public void Set(Db db, string executionDir)
        {
            var sdVarClass = new SdVarClass(Dll, this, Source);
            var cls = default (T);
            // A NullReferenceException from the lookup is taken to mean nothing is stored yet, so
            // cls stays default.
            try
            {
                cls = Lookup(db, executionDir);
            }
            catch (NullReferenceException)
            {
            }

            // Nothing found means an insert; otherwise the existing record is updated.
            if (Equals(cls, null))
            {
                sdVarClass.Write(db);
            }
            else
            {
                sdVarClass.Update(db);
            }
        }
    }
}
