using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    /// <summary>
    /// The debug values of several products' debug models (product short name to model), kept in the
    /// session database as one DbVar: a line per value, "product, name, type, value" separated by
    /// tabs. Load puts the stored values into copies of the given models.
    /// </summary>
    public class DebugValueCollection
    {
        private readonly Dictionary<string, Dictionary<string, object>> _Values = new Dictionary<string, Dictionary<string, object>>();

        private DebugValueCollection()
        {
        }

        public DebugValueCollection(Dictionary<string, DebugModel> models)
        {
            foreach (var model in models)
            {
                var values = new Dictionary<string, object>();
                model.Value.SaveValues(values);
                _Values[model.Key] = values;
            }
        }

        public void SaveToDb(Db db, string name)
        {
            var text = new StringBuilder();
            foreach (var product in _Values)
                foreach (var value in product.Value)
                {
                    Type type = value.Value == null ? typeof(string) : value.Value.GetType();
                    string str = value.Value == null ? string.Empty : TypeDescriptor.GetConverter(type).ConvertToInvariantString(value.Value);
                    text.Append(string.Join("\t", Escape(product.Key), Escape(value.Key), Escape(type.AssemblyQualifiedName), Escape(str))).Append('\n');
                }
            DbVar.Set(db, name, text.ToString());
        }

        /// <summary>Null when nothing is stored under name.</summary>
        public static DebugValueCollection LoadFromDb(Db db, string name)
        {
            string text = DbVar.Get<string>(db, name, null);
            if (text == null)
                return null;
            var collection = new DebugValueCollection();
            foreach (string line in text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split('\t');
                Type type = Type.GetType(Unescape(parts[2]), false);
                string str = Unescape(parts[3]);
                object value = type == null ? str
                    : type == typeof(NoChangeValue) ? DebugOption.NoChange
                    : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(str);
                Dictionary<string, object> values;
                if (!collection._Values.TryGetValue(Unescape(parts[0]), out values))
                    collection._Values[Unescape(parts[0])] = values = new Dictionary<string, object>();
                values[Unescape(parts[1])] = value;
            }
            return collection;
        }

        /// <summary>
        /// Copies of the models of the stored products that models holds, with the stored values; a
        /// product that models lacks is left out. Null when models is null.
        /// </summary>
        public Dictionary<string, DebugModel> Load(Dictionary<string, DebugModel> models)
        {
            if (models == null)
                return null;
            var loaded = new Dictionary<string, DebugModel>();
            foreach (var product in _Values)
            {
                DebugModel model;
                if (!models.TryGetValue(product.Key, out model))
                    continue;
                model = model.Clone();
                model.LoadValues(product.Value);
                loaded[product.Key] = model;
            }
            return loaded;
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        }

        private static string Unescape(string text)
        {
            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    c = text[++i];
                    c = c == 't' ? '\t' : c == 'n' ? '\n' : c;
                }
                result.Append(c);
            }
            return result.ToString();
        }
    }
}
