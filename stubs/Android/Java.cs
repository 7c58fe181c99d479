// Stand-in for the Java types of Xamarin's Mono.Android: only the members the library and the app
// call. Java reflection maps the Java names asked for onto the stand-in's own classes and members.
using System;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        internal object value;

        public Class Class { get { return new Class(GetType()); } }

        public virtual void Dispose() { }

        internal static Object Wrap(object v) { return v as Object ?? (v == null ? null : new Object { value = v }); }
        internal static object Unwrap(Object o) { return o == null ? null : o.value ?? o; }

        public static implicit operator Object(int v) { return Wrap(v); }
        public static implicit operator Object(bool v) { return Wrap(v); }
        public static implicit operator Object(string v) { return Wrap(v); }
        public static implicit operator Object(byte[] v) { return Wrap(v); }
        public static explicit operator byte[](Object o) { return (byte[])Unwrap(o); }
    }

    public class Class : Object
    {
        static readonly System.Collections.Generic.Dictionary<string, Type> known = new System.Collections.Generic.Dictionary<string, Type>
        {
            { "java.lang.String", typeof(string) }, { "[B", typeof(byte[]) },
            { "android.bluetooth.BluetoothDevice", typeof(Android.Bluetooth.BluetoothDevice) },
            { "android.hardware.usb.UsbRequest", typeof(Android.Hardware.Usb.UsbRequest) },
        };

        internal readonly Type type;

        internal Class(Type type) { this.type = type; }

        public static Class ForName(string name)
        {
            Type t;
            if (!known.TryGetValue(name, out t))
                throw new ClassNotFoundException(name);
            return new Class(t);
        }

        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            Type[] types = parameterTypes.Select(c => c.type).ToArray();
            MethodInfo m = type.GetMethods(All).FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)
                && x.GetParameters().Select(p => p.ParameterType).SequenceEqual(types));
            if (m == null)
                throw new NoSuchMethodException(name);
            return new Reflect.Method(m);
        }

        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes) { return GetMethod(name, parameterTypes); }

        public Reflect.Field GetDeclaredField(string name)
        {
            FieldInfo f = type.GetField(name, All);
            if (f == null)
                throw new NoSuchFieldException(name);
            return new Reflect.Field(f);
        }
    }

    public sealed class Integer { public static Class Type { get { return new Class(typeof(int)); } } }
    public sealed class Boolean { public static Class Type { get { return new Class(typeof(bool)); } } }

    public static class JavaSystem
    {
        public static long NanoTime() { return System.Diagnostics.Stopwatch.GetTimestamp() * (1000000000L / System.Diagnostics.Stopwatch.Frequency); }
    }

    public class Exception : System.Exception { public Exception(string message = null) : base(message) { } }
    public class ReflectiveOperationException : Exception { public ReflectiveOperationException(string message) : base(message) { } }
    public class ClassNotFoundException : ReflectiveOperationException { public ClassNotFoundException(string message) : base(message) { } }
    public class NoSuchMethodException : ReflectiveOperationException { public NoSuchMethodException(string message) : base(message) { } }
    public class NoSuchFieldException : ReflectiveOperationException { public NoSuchFieldException(string message) : base(message) { } }
}

namespace Java.Lang.Reflect
{
    public class AccessibleObject : Java.Lang.Object
    {
        public bool Accessible { get; set; }
    }

    public class Method : AccessibleObject
    {
        readonly MethodInfo method;

        internal Method(MethodInfo method) { this.method = method; }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            try
            {
                return Java.Lang.Object.Wrap(method.Invoke(obj, args.Select(Java.Lang.Object.Unwrap).ToArray()));
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }

    public class Field : AccessibleObject
    {
        readonly FieldInfo field;

        internal Field(FieldInfo field) { this.field = field; }

        public void Set(Java.Lang.Object obj, Java.Lang.Object value) { field.SetValue(obj, Java.Lang.Object.Unwrap(value)); }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception { public IOException(string message = null) : base(message) { } }
}

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        readonly sbyte[] data;

        ByteBuffer(int capacity) { data = new sbyte[capacity]; }

        public static ByteBuffer Allocate(int capacity) { return new ByteBuffer(capacity); }
        public sbyte Get(int index) { return data[index]; }
        public ByteBuffer Put(int index, sbyte b) { data[index] = b; return this; }
    }
}

// Only imported by the library; each namespace holds one type so that it exists.
namespace Java.Util { public sealed class UUID : Java.Lang.Object { } }
namespace Java.Util.Regex { public sealed class Pattern : Java.Lang.Object { } }
namespace Java.Security.Cert { public abstract class Certificate : Java.Lang.Object { } }
