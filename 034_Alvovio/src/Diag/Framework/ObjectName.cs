using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Names the source of a database row, log entry or translation: the full type name of an
    /// object (plus an optional sub-name) and the method that made it. ToString gives Name, so
    /// lookups by Name and by ToString match.
    /// </summary>
    public class ObjectName
    {
        public string Name { get; set; }
        public string NameSpace { get; set; }
        public string FunctionName { get; set; }

        /// <summary>
        /// Named after the calling method's type and method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ObjectName()
        {
            SetMethod(new StackFrame(1, false).GetMethod(), true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ObjectName(object source)
        {
            Init(source, new StackFrame(1, false).GetMethod());
        }

        public ObjectName(string name)
        {
            Name = name;
        }

        /// <summary>
        /// "Name.subName", where Name is built as by ObjectName(object).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ObjectName(object source, string subName)
        {
            Init(source, new StackFrame(1, false).GetMethod());
            Name = Name + "." + subName;
        }

        /// <summary>
        /// The caller of the method that reads this property.
        /// </summary>
        public static ObjectName ParentMethod
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                ObjectName name = new ObjectName((string)null);
                name.SetMethod(new StackFrame(2, false).GetMethod(), true);
                return name;
            }
        }

        /// <summary>
        /// The methods above the caller, innermost first, as "Type.Method &lt; Type.Method".
        /// </summary>
        public static string ParentMethodsAsString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                List<string> names = new List<string>();
                foreach (StackFrame frame in new StackTrace(2, false).GetFrames() ?? new StackFrame[0])
                {
                    MethodBase method = frame.GetMethod();
                    if (method != null)
                        names.Add((method.DeclaringType == null ? "" : method.DeclaringType.FullName + ".") + method.Name);
                }
                return string.Join(" < ", names.ToArray());
            }
        }

        public ObjectName Clone()
        {
            return new ObjectName(this);
        }

        /// <summary>
        /// Also appended to Name, which tells one named command's rows from another's.
        /// </summary>
        public void AppendToFunctionName(string name)
        {
            FunctionName = string.IsNullOrEmpty(FunctionName) ? name : FunctionName + "." + name;
            if (!string.IsNullOrEmpty(name))
                Name = Name + "." + name;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Another ObjectName is copied and a string is taken as the name; any other object gives
        /// its full type name and namespace.
        /// </summary>
        private void Init(object source, MethodBase caller)
        {
            ObjectName other = source as ObjectName;
            if (other != null)
            {
                Name = other.Name;
                NameSpace = other.NameSpace;
                FunctionName = other.FunctionName;
            }
            else if (source == null || source is string)
                Name = (string)source;
            else
            {
                Name = source.GetType().FullName;
                NameSpace = source.GetType().Namespace;
                SetMethod(caller, false);
            }
        }

        private void SetMethod(MethodBase method, bool setName)
        {
            if (method == null)
                return;
            FunctionName = method.Name;
            if (setName && method.DeclaringType != null)
            {
                Name = method.DeclaringType.FullName;
                NameSpace = method.DeclaringType.Namespace;
            }
        }
    }
}
