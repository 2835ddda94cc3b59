// Stand-in of the device: Java.Lang exceptions (Throwable and the ones the app catches or the stand-in throws).
using System;

namespace Java.Lang
{
    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }

        /// <summary>
        /// There is no Java peer: the handle is always zero and Dispose does nothing, unlike a
        /// bound throwable.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }

        /// <summary>The .NET exception as a Java throwable (the original is the inner exception).</summary>
        public static Throwable FromException(System.Exception e) =>
            e as Throwable ?? new Throwable(e?.Message, e);

        /// <summary>The .NET exception this throwable wraps (FromException), else itself.</summary>
        internal System.Exception Original => InnerException ?? this;
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException() { }
        public SecurityException(string message) : base(message) { }
    }

    public class UnsupportedOperationException : RuntimeException
    {
        public UnsupportedOperationException() { }
        public UnsupportedOperationException(string message) : base(message) { }
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException() { }
        public IndexOutOfBoundsException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }
}
