/*
 * Binds an Objective-C protocol so native code can report VPN status changes to managed code
 * through its single required selector, statusChanged:, which passes a VPNConnectionStatus.
 */
using System;
using ObjCRuntime;
using Foundation;
using AppKit;

namespace libVPNNative
{
	[Protocol (Name = "IVPNHelperStatusProtocol", WrapperType = typeof (IVPNHelperStatusProtocolWrapper))]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "StatusChanged", Selector = "statusChanged:", ParameterType = new Type [] { typeof (VPNConnectionStatus) }, ParameterByRef = new bool [] { false })]
	public interface IIVPNHelperStatusProtocol : INativeObject, IDisposable
	{
		// Conditional Preserve keeps this member from linker removal only when the protocol type
		// itself is kept.
		[Export ("statusChanged:")]
		[Preserve (Conditional = true)]
		void StatusChanged (VPNConnectionStatus status);
	}
}
