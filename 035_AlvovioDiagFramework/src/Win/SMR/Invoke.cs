using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// Calls a native vtable slot: the first argument is the object (this), the rest are the method's arguments.
    /// Strings go as UTF-16 and bools as one byte, as the engine's C++ interfaces take them.
    /// </summary>
    internal static class Invoke
    {
        /// <summary>The engine's progress callback.</summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressFn(IntPtr cookie, SmrStatusCode code, IntPtr messageText, IntPtr messageParam, SmrReturnCode result);

        /// <summary>A native pointer to the callback; the caller keeps the delegate alive while the engine may call it.</summary>
        public static IntPtr CreateProgressCallback(ProgressFn fn)
        {
            return Marshal.GetFunctionPointerForDelegate(fn);
        }

        public static SmrReturnCode HResult(IntPtr fn, IntPtr inst)
        { return (SmrReturnCode)Call(fn, typeof(SmrReturnCode), inst); }
        public static SmrReturnCode HResult<A>(IntPtr fn, IntPtr inst, A a)
        { return (SmrReturnCode)Call(fn, typeof(SmrReturnCode), inst, Arg.Of(a)); }
        public static SmrReturnCode HResult<A, B>(IntPtr fn, IntPtr inst, A a, B b)
        { return (SmrReturnCode)Call(fn, typeof(SmrReturnCode), inst, Arg.Of(a), Arg.Of(b)); }
        public static SmrReturnCode HResult<A, B, C>(IntPtr fn, IntPtr inst, A a, B b, C c)
        { return (SmrReturnCode)Call(fn, typeof(SmrReturnCode), inst, Arg.Of(a), Arg.Of(b), Arg.Of(c)); }
        public static SmrReturnCode HResult<A, B, C, D>(IntPtr fn, IntPtr inst, A a, B b, C c, D d)
        { return (SmrReturnCode)Call(fn, typeof(SmrReturnCode), inst, Arg.Of(a), Arg.Of(b), Arg.Of(c), Arg.Of(d)); }
        public static SmrReturnCode HResult<A, B, C, D, E>(IntPtr fn, IntPtr inst, A a, B b, C c, D d, E e)
        { return (SmrReturnCode)Call(fn, typeof(SmrReturnCode), inst, Arg.Of(a), Arg.Of(b), Arg.Of(c), Arg.Of(d), Arg.Of(e)); }
        public static SmrReturnCode HResult<A, B, C, D, E, F>(IntPtr fn, IntPtr inst, A a, B b, C c, D d, E e, F f)
        { return (SmrReturnCode)Call(fn, typeof(SmrReturnCode), inst, Arg.Of(a), Arg.Of(b), Arg.Of(c), Arg.Of(d), Arg.Of(e), Arg.Of(f)); }

        public static SmrReturnCode HResult<T>(IntPtr fn, IntPtr inst, out T ret)
        {
            var args = new Arg[] { inst, Arg.ByRef<T>() };
            var result = (SmrReturnCode)CallArgs(fn, typeof(SmrReturnCode), args);
            ret = (T)args[1].Value;
            return result;
        }

        public static SmrReturnCode HResult<A, T>(IntPtr fn, IntPtr inst, A a, out T ret)
        {
            var args = new Arg[] { inst, Arg.Of(a), Arg.ByRef<T>() };
            var result = (SmrReturnCode)CallArgs(fn, typeof(SmrReturnCode), args);
            ret = (T)args[2].Value;
            return result;
        }

        public static SmrReturnCode HResult<A, B, T>(IntPtr fn, IntPtr inst, A a, B b, out T ret)
        {
            var args = new Arg[] { inst, Arg.Of(a), Arg.Of(b), Arg.ByRef<T>() };
            var result = (SmrReturnCode)CallArgs(fn, typeof(SmrReturnCode), args);
            ret = (T)args[3].Value;
            return result;
        }

        public static SmrReturnCode HResult<A, B, C, T>(IntPtr fn, IntPtr inst, A a, B b, C c, out T ret)
        {
            var args = new Arg[] { inst, Arg.Of(a), Arg.Of(b), Arg.Of(c), Arg.ByRef<T>() };
            var result = (SmrReturnCode)CallArgs(fn, typeof(SmrReturnCode), args);
            ret = (T)args[4].Value;
            return result;
        }

        public static SmrReturnCode HResult(IntPtr fn, IntPtr inst, ref Guid iid, out IntPtr ret)
        {
            var args = new Arg[] { inst, Arg.ByRef(iid), Arg.ByRef<IntPtr>() };
            var result = (SmrReturnCode)CallArgs(fn, typeof(SmrReturnCode), args);
            iid = (Guid)args[1].Value;
            ret = (IntPtr)args[2].Value;
            return result;
        }

        public static SmrReturnCode HResult(IntPtr fn, IntPtr inst, ref WinHttpProxyInfo value)
        {
            var args = new Arg[] { inst, Arg.ByRef(value) };
            var result = (SmrReturnCode)CallArgs(fn, typeof(SmrReturnCode), args);
            value = (WinHttpProxyInfo)args[1].Value;
            return result;
        }

        public static SmrReturnCode HResult(IntPtr fn, IntPtr inst, byte[] data, ref int n_bytes)
        {
            var args = new Arg[] { inst, Arg.Of(data), Arg.ByRef(n_bytes) };
            var result = (SmrReturnCode)CallArgs(fn, typeof(SmrReturnCode), args);
            n_bytes = (int)args[2].Value;
            return result;
        }

        public static bool Bool<A>(IntPtr fn, IntPtr inst, A a)
        { return (bool)Call(fn, typeof(bool), inst, Arg.Of(a)); }
        public static bool Bool<A, B>(IntPtr fn, IntPtr inst, A a, B b)
        { return (bool)Call(fn, typeof(bool), inst, Arg.Of(a), Arg.Of(b)); }

        public static bool Bool<A, T>(IntPtr fn, IntPtr inst, A a, out T ret)
        {
            var args = new Arg[] { inst, Arg.Of(a), Arg.ByRef<T>() };
            var result = (bool)CallArgs(fn, typeof(bool), args);
            ret = (T)args[2].Value;
            return result;
        }

        public static bool Bool(IntPtr fn, IntPtr inst, int key, ref long value)
        {
            var args = new Arg[] { inst, key, Arg.ByRef(value) };
            var result = (bool)CallArgs(fn, typeof(bool), args);
            value = (long)args[2].Value;
            return result;
        }

        public static int Int(IntPtr fn, IntPtr inst) { return (int)Call(fn, typeof(int), inst); }
        public static long Long(IntPtr fn, IntPtr inst) { return (long)Call(fn, typeof(long), inst); }
        public static IntPtr Ptr(IntPtr fn, IntPtr inst) { return (IntPtr)Call(fn, typeof(IntPtr), inst); }
        public static void Void(IntPtr fn, IntPtr inst) { Call(fn, typeof(void), inst); }

        public static System.Runtime.InteropServices.ComTypes.FILETIME Filetime(IntPtr fn, IntPtr inst)
        {
            return (System.Runtime.InteropServices.ComTypes.FILETIME)Call(fn, typeof(System.Runtime.InteropServices.ComTypes.FILETIME), inst);
        }

        /// <summary>An argument with the type the native slot takes (enums go as their underlying type).</summary>
        private class Arg
        {
            public Type Type;
            public object Value;

            public static Arg Of<T>(T value)
            {
                return new Arg { Type = typeof(T).IsEnum ? Enum.GetUnderlyingType(typeof(T)) : typeof(T), Value = value };
            }

            public static Arg ByRef<T>(T value = default(T))
            {
                return new Arg { Type = typeof(T).MakeByRefType(), Value = value };
            }

            public static implicit operator Arg(IntPtr value) { return Of(value); }
            public static implicit operator Arg(int value) { return Of(value); }
        }

        private static object Call(IntPtr fn, Type ret, IntPtr inst, params Arg[] args)
        {
            return CallArgs(fn, ret, new Arg[] { inst }.Concat(args).ToArray());
        }

        private static object CallArgs(IntPtr fn, Type ret, Arg[] args)
        {
            if (fn == IntPtr.Zero)
                throw new COMException("Missing SMR interface method.", (int)SmrReturnCode.E_NoInterface);
            object[] values = args.Select(a => a.Value).ToArray();
            Delegate method = Marshal.GetDelegateForFunctionPointer(fn, DelegateType(ret, args.Select(a => a.Type).ToArray()));
            try
            {
                object result = method.DynamicInvoke(values);
                for (int i = 0; i < args.Length; i++)
                    args[i].Value = values[i];
                return result;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        private static ModuleBuilder s_module;

        /// <summary>A delegate type for the native signature, made once per signature.</summary>
        private static Type DelegateType(Type ret, Type[] types)
        {
            string key = ret + "(" + string.Join(",", types.Select(t => t.ToString())) + ")";
            lock (s_types)
            {
                Type type;
                if (s_types.TryGetValue(key, out type))
                    return type;

                if (s_module == null)
                    s_module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("SmrInvoke"), AssemblyBuilderAccess.Run)
                        .DefineDynamicModule("SmrInvoke");

                TypeBuilder tb = s_module.DefineType("SmrFn" + s_types.Count, TypeAttributes.Public | TypeAttributes.Sealed, typeof(MulticastDelegate));
                tb.SetCustomAttribute(new CustomAttributeBuilder(
                    typeof(UnmanagedFunctionPointerAttribute).GetConstructor(new[] { typeof(CallingConvention) }),
                    new object[] { CallingConvention.StdCall }));
                tb.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.RTSpecialName,
                    CallingConventions.Standard, new[] { typeof(object), typeof(IntPtr) })
                    .SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
                MethodBuilder mb = tb.DefineMethod("Invoke", MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual,
                    ret, types);
                mb.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
                MarshalAs(mb.DefineParameter(0, ParameterAttributes.Retval, null), ret);
                for (int i = 0; i < types.Length; i++)
                    MarshalAs(mb.DefineParameter(i + 1, ParameterAttributes.None, "a" + i), types[i]);

                type = tb.CreateType();
                s_types[key] = type;
                return type;
            }
        }

        private static void MarshalAs(ParameterBuilder pb, Type type)
        {
            if (type.IsByRef)
                type = type.GetElementType();
            UnmanagedType how;
            if (type == typeof(string))
                how = UnmanagedType.LPWStr;
            else if (type == typeof(bool))
                how = UnmanagedType.U1;
            else
                return;
            pb.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(MarshalAsAttribute).GetConstructor(new[] { typeof(UnmanagedType) }), new object[] { how }));
        }
    }
}
