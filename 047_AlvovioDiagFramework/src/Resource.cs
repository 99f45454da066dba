/*
 * Lets a script element take its value from the ScriptRoot's Resources dictionary by Key: Lookup
 * fetches the object and hands it to the subclass's Fill.
 */
using Alvovio.Diag.Framework;
using System;
using Alvovio.Diag.Tables;
using System.Windows.Markup;

namespace Alvovio.Diag.Framework
{
    [DictionaryKeyProperty("Key")]
    public abstract class Resource
    {
        protected abstract void Fill(object   resource);

        public string Key { get; set; }
        public void Lookup(ScriptCmd scriptCmd)
        {
            // An empty Key, a missing entry or any failure, including a missing ScriptRoot or an
            // exception from Fill, is ignored and leaves the element unfilled.
            try
            {
                if (!string.IsNullOrEmpty(Key) && scriptCmd.GetScriptRoot().Resources.ContainsKey(Key))
                {
                    object value = null;
                    if (scriptCmd.GetScriptRoot().Resources.TryGetValue(Key, out value))
                        Fill(value);
                }
            }
            catch (Exception) { }
        }
    }
}
