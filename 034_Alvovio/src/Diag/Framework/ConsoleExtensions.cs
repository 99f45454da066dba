/*
 * Writes trace lines to the console as extension methods on DebugLog. The entry and exit calls
 * name the calling method's type and method, and Log writes the message as it is given.
 */
using System;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Writes method entry, method exit and log messages to the console.
    /// </summary>
    public static class ConsoleExtensions
    {
        public static void LogMethodEntry(this DebugLog log)
        {
            // Frame 1 is the method that called LogMethodEntry, so a call from Parser.Run prints
            // "Parser::Run [Start]".
            System.Diagnostics.StackFrame stackframe = new System.Diagnostics.StackFrame(1);
            System.Reflection.MethodBase method = stackframe.GetMethod();
            if (null != method)
                Console.WriteLine(string.Format(string.Format("{0}::{1} [Start]", method.ReflectedType.Name, method.Name)));
        }

        public static void LogMethodExit(this DebugLog log)
        {
            System.Diagnostics.StackFrame stackframe = new System.Diagnostics.StackFrame(1);
            System.Reflection.MethodBase method = stackframe.GetMethod();
            if (null != method)
                Console.WriteLine(string.Format(string.Format("{0}::{1} [Exit]", method.ReflectedType.Name, method.Name)));
        }

        public static void Log(this DebugLog log, string message)
        {
            Console.WriteLine(message);
        }
    }
}
