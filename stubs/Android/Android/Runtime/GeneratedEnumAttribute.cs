// Stand-in of the device: Android.Runtime, the attributes and helpers of the Xamarin.Android bindings.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Names the app's resource designer class (the app's Resource class).</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    /// <summary>Resource ids are fixed at build time here; nothing to update.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    public static class Extensions
    {
        /// <summary>The object seen as another of its Java interfaces: a plain cast here.</summary>
        public static TResult JavaCast<TResult>(this Java.Lang.IJavaObject instance) where TResult : class, Java.Lang.IJavaObject
            => instance is null ? null : (TResult)instance;
    }
}
