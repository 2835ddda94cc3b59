// Stand-in of the device: Java.Lang.Object, the base of every bound Java type, and the Java.Lang value wrappers.
using System;
using System.Globalization;

namespace Java.Lang
{
    /// <summary>What every bound Java object is; disposable like the bindings.</summary>
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    /// <summary>Base of every bound Java type; wraps a plain .NET value where the bindings box one.</summary>
    public class Object : IJavaObject
    {
        internal object Boxed { get; }

        public Object()
        {
        }

        protected Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        internal Object(object boxed)
        {
            Boxed = boxed;
        }

        /// <summary>
        /// The handle is always zero and Dispose does nothing, unlike the Xamarin.Android bindings,
        /// where a live object has a JNI handle that Dispose releases.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public virtual void Dispose()
        {
        }

        public override string ToString() => Boxed is null ? base.ToString() : Convert.ToString(Boxed, CultureInfo.InvariantCulture);

        public override bool Equals(object obj)
        {
            if (Boxed is null) return ReferenceEquals(this, obj);
            return obj is Object other && Equals(Boxed, other.Boxed);
        }

        public override int GetHashCode() => Boxed is null ? base.GetHashCode() : Boxed.GetHashCode();

        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(string value) => value is null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        /// <summary>
        /// A long or a double becomes a plain Object here, not a Java.Lang.Long or Java.Lang.Double
        /// as in the bindings, so a type test on the result fails, though the explicit casts still
        /// read the value back.
        /// </summary>
        public static implicit operator Object(long value) => new Object(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(double value) => new Object(value);
        public static explicit operator bool(Object value) => Convert.ToBoolean(value.Boxed, CultureInfo.InvariantCulture);
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator int(Object value) => Convert.ToInt32(value.Boxed, CultureInfo.InvariantCulture);
        public static explicit operator long(Object value) => Convert.ToInt64(value.Boxed, CultureInfo.InvariantCulture);
        public static explicit operator float(Object value) => Convert.ToSingle(value.Boxed, CultureInfo.InvariantCulture);
        public static explicit operator double(Object value) => Convert.ToDouble(value.Boxed, CultureInfo.InvariantCulture);
    }

    /// <summary>A .NET type seen as a Java class.</summary>
    public sealed class Class : Object
    {
        private Class(System.Type type) { Type = type; }
        internal System.Type Type { get; }
        public string Name => Type.FullName;
        /// <summary>
        /// Any .NET type is accepted, and Name gives its .NET full name, unlike the bindings, where
        /// FromType looks up the Java class and Name is the Java class name.
        /// </summary>
        public static Class FromType(System.Type type) => new Class(type);
        public override bool Equals(object obj) => obj is Class c && c.Type == Type;
        public override int GetHashCode() => Type.GetHashCode();
        public override string ToString() => "class " + Type.FullName;
    }

    /// <summary>Text as the bindings pass it (titles, summaries).</summary>
    public interface ICharSequence : IJavaObject
    {
        int Length();
        char CharAt(int index);
    }

    public sealed class String : Object, ICharSequence
    {
        public String(string value) : base(value ?? string.Empty) { }
        public int Length() => ToString().Length;
        public char CharAt(int index) => ToString()[index];
    }

    public abstract class Number : Object, IConvertible
    {
        internal Number(object value) : base(value) { }

        public virtual int IntValue() => Convert.ToInt32(Boxed, CultureInfo.InvariantCulture);
        public virtual float FloatValue() => Convert.ToSingle(Boxed, CultureInfo.InvariantCulture);

        private IConvertible Value => (IConvertible)Boxed;
        TypeCode IConvertible.GetTypeCode() => Value.GetTypeCode();
        bool IConvertible.ToBoolean(IFormatProvider provider) => Value.ToBoolean(provider);
        byte IConvertible.ToByte(IFormatProvider provider) => Value.ToByte(provider);
        char IConvertible.ToChar(IFormatProvider provider) => Value.ToChar(provider);
        DateTime IConvertible.ToDateTime(IFormatProvider provider) => Value.ToDateTime(provider);
        decimal IConvertible.ToDecimal(IFormatProvider provider) => Value.ToDecimal(provider);
        double IConvertible.ToDouble(IFormatProvider provider) => Value.ToDouble(provider);
        short IConvertible.ToInt16(IFormatProvider provider) => Value.ToInt16(provider);
        int IConvertible.ToInt32(IFormatProvider provider) => Value.ToInt32(provider);
        long IConvertible.ToInt64(IFormatProvider provider) => Value.ToInt64(provider);
        sbyte IConvertible.ToSByte(IFormatProvider provider) => Value.ToSByte(provider);
        float IConvertible.ToSingle(IFormatProvider provider) => Value.ToSingle(provider);
        string IConvertible.ToString(IFormatProvider provider) => Value.ToString(provider);
        object IConvertible.ToType(System.Type conversionType, IFormatProvider provider) => Value.ToType(conversionType, provider);
        ushort IConvertible.ToUInt16(IFormatProvider provider) => Value.ToUInt16(provider);
        uint IConvertible.ToUInt32(IFormatProvider provider) => Value.ToUInt32(provider);
        ulong IConvertible.ToUInt64(IFormatProvider provider) => Value.ToUInt64(provider);
    }

    public sealed class Float : Number
    {
        public Float(float value) : base(value) { }
        public Float(short value) : base((float)value) { }
        public Float(double value) : base((float)value) { }
        public static explicit operator float(Float value) => value.FloatValue();
    }

    public sealed class Integer : Number
    {
        public Integer(int value) : base(value) { }
        public static explicit operator int(Integer value) => value.IntValue();
    }

    public sealed class Boolean : Object
    {
        public Boolean(bool value) : base(value) { }
        public override string ToString() => (bool)Boxed ? "true" : "false";
    }

    public interface IRunnable : IJavaObject
    {
        void Run();
    }

    /// <summary>An action as a Java runnable.</summary>
    public class Runnable : Object, IRunnable
    {
        private readonly Action _action;
        public Runnable(Action action) { _action = action; }
        public virtual void Run() => _action?.Invoke();
    }
}
