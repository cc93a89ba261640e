/*
 * Each nested Invoke is the managed entry point that a native block call reaches. It takes the
 * block pointer and the raw arguments, recovers the managed delegate stored in the block with
 * BlockLiteral.GetTarget, and calls that delegate. Object pointers are first turned into managed
 * wrappers with Runtime.GetNSObject, while a double or a VPNConnectionStatus passes through
 * unchanged.
 */
using System;
using Foundation;
using libVPNNative;

namespace ObjCRuntime {
	// The generated halves of the trampolines: a native block call lands on the managed delegate it wraps.
	internal static partial class Trampolines {
		static partial class SDActionArity1V0 {
			static void Invoke (IntPtr block, Double obj)
			{
				BlockLiteral.GetTarget<Action<double>> (block) (obj);
			}
		}

		static partial class SDActionArity1V1 {
			static void Invoke (IntPtr block, IntPtr obj)
			{
				// A nil NSError from native code arrives as IntPtr.Zero, which GetNSObject turns
				// into null, so each delegate receiving an NSError must accept null.
				BlockLiteral.GetTarget<Action<NSError>> (block) (Runtime.GetNSObject<NSError> (obj));
			}
		}

		static partial class SDActionArity2V0 {
			static void Invoke (IntPtr block, VPNConnectionStatus arg1, IntPtr arg2)
			{
				BlockLiteral.GetTarget<Action<VPNConnectionStatus, NSError>> (block) (arg1, Runtime.GetNSObject<NSError> (arg2));
			}
		}

		static partial class SDActionArity2V1 {
			static void Invoke (IntPtr block, IntPtr arg1, IntPtr arg2)
			{
				BlockLiteral.GetTarget<Action<NSString, NSError>> (block) (Runtime.GetNSObject<NSString> (arg1), Runtime.GetNSObject<NSError> (arg2));
			}
		}

		static partial class SDActionArity2V2 {
			static void Invoke (IntPtr block, IntPtr arg1, IntPtr arg2)
			{
				BlockLiteral.GetTarget<Action<NSDate, NSError>> (block) (Runtime.GetNSObject<NSDate> (arg1), Runtime.GetNSObject<NSError> (arg2));
			}
		}

		static partial class SDStatusCallback {
			static void Invoke (IntPtr block, VPNConnectionStatus arg0, IntPtr arg1)
			{
				BlockLiteral.GetTarget<StatusCallback> (block) (arg0, Runtime.GetNSObject<NSError> (arg1));
			}
		}

		static partial class SDInterruptedCallback {
			static void Invoke (IntPtr block)
			{
				BlockLiteral.GetTarget<InterruptedCallback> (block) ();
			}
		}
	}
}
