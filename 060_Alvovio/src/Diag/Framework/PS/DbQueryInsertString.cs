/*
 * Fills a shared key-to-text map of query insert strings. DbQueryInsertString adds one Key/Content
 * pair, with Content taken from the XAML element body. DbQueryInsertStringLibrary loads a named
 * assembly from the executable's folder, creates an instance of a named class, and copies its
 * public string fields and then its public string properties into the map by member name. Both
 * overwrite an existing entry with the same key, so the order in which Compile is called decides
 * which value survives.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using System.Reflection;

namespace Alvovio.Diag.Framework.PS
{
    [ContentProperty("Content")]
    public class DbQueryInsertString : IDbQueryInsertStrings
    {
        public string Key { get; set; }
        public string Content { get; set; }

        public void Compile(Dictionary<string, string> map)
        {
            map[Key] = Content;
        }
    }

    public class DbQueryInsertStringLibrary : IDbQueryInsertStrings
    {
        public string Assembly { get; set; }
        public string Class { get; set; }

        public void Compile(Dictionary<string, string> map)
        {
            // Any failure while loading, looking up or mapping is reported to the user instead of
            // leaving Compile.
            try
            {
                var library = VerifiedAssembly.LoadFromExeDir(Assembly);
                var type = library.GetType(Class);

                if (type.IsClass)
                {
                    var obj = CreateInstance(type);
                    MapFields(type, obj, map);
                    // Properties run after fields, so a property with the same name as a field
                    // replaces the field's value.
                    MapProperties(type, obj, map);
                }
            }
            catch (Exception ex)
            {
                ex.ReportToUser(null, true);
            }
        }

        private void MapFields(Type t, object o, IDictionary<string, string> map)
        {
            // Static fields are included, and only non-null values are written, so a null value
            // never enters the map.
            foreach (var p in t.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public))
            {
                if (p.FieldType == typeof(string))
                {
                    object v = p.GetValue(o);

                    if (v != null)
                    {
                        map[p.Name] = v.ToString();
                    }
                }
            }
        }

        private void MapProperties(Type t, object o, IDictionary<string, string> map)
        {
            foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public))
            {
                if (p.PropertyType == typeof(string))
                {
                    // A getter that throws is ignored, so the remaining properties are still
                    // mapped.
                    try
                    {
                        object v = p.GetValue(o, null);

                        if (v != null)
                        {
                            map[p.Name] = v.ToString();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for abstract types or when activation fails, for example when there is no
        /// public parameterless constructor.
        /// </summary>
        private object CreateInstance(Type type)
        {
            if (!type.IsAbstract)
            {
                try
                {
                    return Activator.CreateInstance(type);
                }
                catch
                {
                }
            }

            return null;
        }
    }
}
