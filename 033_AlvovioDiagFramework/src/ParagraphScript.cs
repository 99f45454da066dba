/*
 * Compiles its script and invokes the script entry point with the paragraph as the only argument,
 * discarding any exception.
 */
using System;
using System.Windows;
using System.Windows.Documents;

namespace Alvovio.Diag.Framework
{
    public class ParagraphScript : ScriptSharpEx
    {
        public void Run(System.Windows.Documents.Paragraph paragraph)
        {
            try
            {
                Object[] args = { (Object)paragraph };
                Compile().Invoke(IScriptSharpRun, args);

            }
            catch (Exception) { }
        }
    }
}
