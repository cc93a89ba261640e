// Stand-in of Xamarin.Mac's ObjCRuntime: native objects, blocks and dlopen.
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using Foundation;

namespace ObjCRuntime
{
    public interface INativeObject
    {
        IntPtr Handle { get; }
    }

    public static class Runtime
    {
        static long _lastHandle;
        static readonly ConcurrentDictionary<IntPtr, WeakReference> Objects = new ConcurrentDictionary<IntPtr, WeakReference>();

        internal static IntPtr Register(NSObject obj, IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
            Objects[handle] = new WeakReference(obj);
            return handle;
        }

        public static T GetNSObject<T>(IntPtr handle) where T : NSObject
        {
            // For a handle that was never registered, or whose object has been collected, this
            // stub returns null, whereas Xamarin.Mac creates a new managed wrapper for a live
            // native object.
            return handle != IntPtr.Zero && Objects.TryGetValue(handle, out var obj) ? obj.Target as T : null;
        }
    }

    /// <summary>A block is a handle of the managed delegate it calls.</summary>
    public struct BlockLiteral
    {
        public static T GetTarget<T>(IntPtr block) where T : class
        {
            return GCHandle.FromIntPtr(block).Target as T;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class BlockProxyAttribute : Attribute
    {
        public BlockProxyAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; set; }
    }

    public static class Dlfcn
    {
        [DllImport("libdl.so.2", EntryPoint = "dlopen")]
        static extern IntPtr native_dlopen(string path, int mode);

        /// <summary>This system's dlopen (RTLD_LAZY when no mode is given).</summary>
        public static IntPtr dlopen(string path, int mode)
        {
            return native_dlopen(path, mode == 0 ? 1 : mode);
        }
    }
}
