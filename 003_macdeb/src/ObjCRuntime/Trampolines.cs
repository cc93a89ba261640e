/*
 * Bridges Objective-C blocks and managed delegates for the callback shapes used by the VPN helper
 * protocol. Each shape has three parts. An unmanaged delegate type describes the block's invoke
 * function, with the block pointer as its first argument. A static class exposes a Handler
 * delegate. An NIDxxx class holds a native block pointer plus its invoke function, so managed code
 * can call the block. Calls through an NIDxxx wrapper reduce managed objects to raw handles, and
 * its finalizer releases the block with _Block_release.
 */
using System;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;
namespace ObjCRuntime {
	internal static partial class Trampolines {
		/// <summary>
		/// _Block_copy and _Block_release are the C blocks runtime entry points. A block copied to
		/// the heap must be released once per copy, and the NIDxxx finalizers perform that release.
		/// </summary>
		[DllImport ("/usr/lib/libobjc.dylib", EntryPoint="_Block_copy")]
		static extern IntPtr _Block_copy (IntPtr ptr);

		[DllImport ("/usr/lib/libobjc.dylib", EntryPoint="_Block_release")]
		static extern void _Block_release (IntPtr ptr);

		/// <summary>
		/// Cdecl matches the C calling convention of a block's invoke function. The double is
		/// passed by value, so this shape needs no handle conversion.
		/// </summary>
		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		internal delegate void DActionArity1V0 (IntPtr block, Double obj);
		internal static partial class SDActionArity1V0 {
			static DActionArity1V0 cachedHandler;
			internal static readonly DActionArity1V0 Handler = Invoke;
		}
		/// <summary>
		/// Pairs a native block pointer with its invoke function, so the block can be called with a
		/// double from managed code.
		/// </summary>
		internal class NIDActionArity1V0 {
			IntPtr blockPtr;
			DActionArity1V0 invoker;

			[Preserve (Conditional = true)]
			~NIDActionArity1V0 () {
				_Block_release (blockPtr);
			}

			[Preserve (Conditional = true)]
			void Invoke (Double obj)
			{
				// The block itself goes in as the first argument, as the blocks ABI requires for
				// every invoke function.
				invoker (blockPtr, obj);
			}
		}

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		internal delegate void DActionArity1V1 (IntPtr block, IntPtr obj);
		internal static partial class SDActionArity1V1 {
			static DActionArity1V1 cachedHandler;
			internal static readonly DActionArity1V1 Handler = Invoke;
		}
		internal class NIDActionArity1V1 {
			IntPtr blockPtr;
			DActionArity1V1 invoker;

			[Preserve (Conditional = true)]
			~NIDActionArity1V1 () {
				_Block_release (blockPtr);
			}

			[Preserve (Conditional = true)]
			void Invoke (NSError obj)
			{
				// A null NSError becomes IntPtr.Zero, so native code receives nil; otherwise the
				// object's Handle is passed.
				invoker (blockPtr, obj == null ? IntPtr.Zero : obj.Handle);
			}
		}

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		internal delegate void DActionArity2V0 (IntPtr block, libVPNNative.VPNConnectionStatus arg1, IntPtr arg2);
		internal static partial class SDActionArity2V0 {
			static DActionArity2V0 cachedHandler;
			internal static readonly DActionArity2V0 Handler = Invoke;
		}
		internal class NIDActionArity2V0 {
			IntPtr blockPtr;
			DActionArity2V0 invoker;

			[Preserve (Conditional = true)]
			~NIDActionArity2V0 () {
				_Block_release (blockPtr);
			}

			[Preserve (Conditional = true)]
			void Invoke (libVPNNative.VPNConnectionStatus arg1, NSError arg2)
			{
				// The status enum crosses by value, while the error is reduced to its handle or to
				// zero.
				invoker (blockPtr, arg1, arg2 == null ? IntPtr.Zero : arg2.Handle);
			}
		}

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		internal delegate void DActionArity2V1 (IntPtr block, IntPtr arg1, IntPtr arg2);
		internal static partial class SDActionArity2V1 {
			static DActionArity2V1 cachedHandler;
			internal static readonly DActionArity2V1 Handler = Invoke;
		}
		internal class NIDActionArity2V1 {
			IntPtr blockPtr;
			DActionArity2V1 invoker;

			[Preserve (Conditional = true)]
			~NIDActionArity2V1 () {
				_Block_release (blockPtr);
			}

			[Preserve (Conditional = true)]
			void Invoke (NSString arg1, NSError arg2)
			{
				// Each argument is reduced independently. For example, a null hostname with a
				// non-null error reaches native code as nil plus the error's handle.
				invoker (blockPtr, arg1 == null ? IntPtr.Zero : arg1.Handle, arg2 == null ? IntPtr.Zero : arg2.Handle);
			}
		}

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		internal delegate void DActionArity2V2 (IntPtr block, IntPtr arg1, IntPtr arg2);
		internal static partial class SDActionArity2V2 {
			static DActionArity2V2 cachedHandler;
			internal static readonly DActionArity2V2 Handler = Invoke;
		}
		internal class NIDActionArity2V2 {
			IntPtr blockPtr;
			DActionArity2V2 invoker;

			[Preserve (Conditional = true)]
			~NIDActionArity2V2 () {
				_Block_release (blockPtr);
			}

			[Preserve (Conditional = true)]
			void Invoke (NSDate arg1, NSError arg2)
			{
				invoker (blockPtr, arg1 == null ? IntPtr.Zero : arg1.Handle, arg2 == null ? IntPtr.Zero : arg2.Handle);
			}
		}

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		internal delegate void DStatusCallback (IntPtr block, libVPNNative.VPNConnectionStatus arg0, IntPtr arg1);
		internal static partial class SDStatusCallback {
			static DStatusCallback cachedHandler;
			internal static readonly DStatusCallback Handler = Invoke;
		}
		internal class NIDStatusCallback {
			IntPtr blockPtr;
			DStatusCallback invoker;

			[Preserve (Conditional = true)]
			~NIDStatusCallback () {
				_Block_release (blockPtr);
			}

			[Preserve (Conditional = true)]
			void Invoke (libVPNNative.VPNConnectionStatus arg0, NSError arg1)
			{
				invoker (blockPtr, arg0, arg1 == null ? IntPtr.Zero : arg1.Handle);
			}
		}

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		internal delegate void DInterruptedCallback (IntPtr block);
		internal static partial class SDInterruptedCallback {
			static DInterruptedCallback cachedHandler;
			internal static readonly DInterruptedCallback Handler = Invoke;
		}
		internal class NIDInterruptedCallback {
			IntPtr blockPtr;
			DInterruptedCallback invoker;

			[Preserve (Conditional = true)]
			~NIDInterruptedCallback () {
				_Block_release (blockPtr);
			}

			[Preserve (Conditional = true)]
			void Invoke ()
			{
				// Only the block pointer is passed, since InterruptedCallback carries no data.
				invoker (blockPtr);
			}
		}
	}
}
