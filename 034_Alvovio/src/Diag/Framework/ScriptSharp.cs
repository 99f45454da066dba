using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.CSharp;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// C# source carried in a flow doc or plug-in, compiled in memory. Its first class with a public
    /// Run method is made once per Compile; Compile hands back that method and leaves the instance in
    /// IScriptSharpRun. DllsNet are framework assemblies by name, DllsBrileRo this program's own
    /// assemblies beside it.
    /// </summary>
    public class ScriptSharpEx
    {
        public string Code { get; set; }

        public List<string> DllsNet { get; set; } = new List<string>();

        public List<string> DllsBrileRo { get; set; } = new List<string>();

        protected object IScriptSharpRun { get; private set; }

        protected MethodInfo Compile()
        {
            var parameters = new CompilerParameters { GenerateInMemory = true, GenerateExecutable = false };
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add(typeof(ScriptSharpEx).Assembly.Location);
            foreach (string dll in DllsNet ?? new List<string>())
                parameters.ReferencedAssemblies.Add(dll);

            string dir = Path.GetDirectoryName(typeof(ScriptSharpEx).Assembly.Location);
            foreach (string dll in DllsBrileRo ?? new List<string>())
                parameters.ReferencedAssemblies.Add(Path.Combine(dir, dll));

            CompilerResults results;
            using (var provider = new CSharpCodeProvider())
            {
                results = provider.CompileAssemblyFromSource(parameters, Code ?? string.Empty);
            }

            foreach (CompilerError error in results.Errors)
            {
                if (!error.IsWarning)
                    throw new InvalidOperationException(string.Format("Script line {0}: {1}", error.Line, error.ErrorText));
            }

            foreach (Type type in results.CompiledAssembly.GetTypes())
            {
                MethodInfo run = type.IsAbstract ? null : type.GetMethod("Run");
                if (run != null)
                {
                    IScriptSharpRun = run.IsStatic ? null : Activator.CreateInstance(type);
                    return run;
                }
            }

            throw new InvalidOperationException("The script has no class with a public Run method");
        }
    }

    /// <summary>
    /// The older form: the script's Run takes the arguments as one array (IScriptSharp).
    /// </summary>
    public class ScriptSharp : ScriptSharpEx
    {
        public object Run(params object[] list)
        {
            return Compile().Invoke(IScriptSharpRun, new object[] { list });
        }
    }
}
