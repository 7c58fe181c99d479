// Stand-in for Xamarin's Android.Runtime and the Mono.Android System.IO extension: only what the code calls.
using System;

namespace Android.Runtime
{
    public interface IJavaObject { }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace System.IO
{
    public static class AndroidExtensions
    {
        /// <summary>Whether bytes wait to be read, so that a read does not block.</summary>
        public static bool IsDataAvailable(this Stream stream)
        {
            var input = stream as Android.Runtime.InputStreamInvoker;
            return input != null ? input.IsDataAvailable : stream.CanSeek && stream.Position < stream.Length;
        }
    }
}

