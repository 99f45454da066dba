/*
 * Keeps a script file path and name, and loads them as a WordScript through the base loader's
 * generic LoadScript, tagging the call WordScriptLoader and passing the name twice.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xaml;

namespace Alvovio.Diag.Framework
{
    public class WordScriptLoader : ScriptFileLoader
    {
        public string File { get; set; }
        public string Name { get; set; }

        public WordScriptLoader(string file, string name)
        {
            this.File = file;
            this.Name = name;
        }

        public WordScript Load()
        {
            return LoadScript<WordScript>(File, Name, "WordScriptLoader", Name);
        }
    }
}
