/*
 * Keeps a script file path and name, and loads them as a ProactiveScript through the base loader's
 * generic LoadScript, tagging the call ProactiveScriptLoader and passing the name twice.
 */
using System.IO;
using System.Xaml;

namespace Alvovio.Diag.Framework
{
    public class ProactiveScriptLoader : ScriptFileLoader
    {
        public string File { get; set; }
        public string Name { get; set; }

        public ProactiveScriptLoader(string file, string name)
        {
            this.File = file;
            this.Name = name;
        }

        public ProactiveScript Load()
        {
            return LoadScript<ProactiveScript>(File, Name, "ProactiveScriptLoader", Name);
        }
    }
}
