/*
 * Declares the managed view of the Objective-C protocol VPNHelperProtocol, so C# code can call a
 * helper object that creates, deletes, connects, disconnects and queries named VPN connections.
 * Every operation is asynchronous: results come back through a callback block rather than a return
 * value, and most callbacks also receive an NSError. The Protocol attribute ties the interface to
 * its runtime name and a wrapper type. The ProtocolMember attributes register each selector with
 * its parameter types, and each interface method repeats that selector in Export. The two
 * delegates at the end match the status and interruption block signatures handled in Trampolines.
 */
using System;
using ObjCRuntime;
using Foundation;
using AppKit;

namespace libVPNNative
{
	// All fourteen ProtocolMember entries are required, and none is a property or static. Each
	// ParameterType array must list the same types, in the same order, as the matching interface
	// method, and ParameterByRef needs exactly one entry per parameter.
	[Protocol (Name = "VPNHelperProtocol", WrapperType = typeof (VPNHelperProtocolWrapper))]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "GetVersionWithCallback", Selector = "getVersionWithCallback:", ParameterType = new Type [] { typeof (Action<double>) }, ParameterByRef = new bool [] { false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "CreateConnectionWithHost", Selector = "createConnectionWithHost:withUsername:withPassword:using:called:withCallback:", ParameterType = new Type [] { typeof (string), typeof (string), typeof (string), typeof (VPNConnectionType), typeof (string), typeof (Action<NSError>) }, ParameterByRef = new bool [] { false, false, false, false, false, false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "CreateConnectionWithHost", Selector = "createConnectionWithHost:withUsername:withPassword:using:withSharedSecret:called:withCallback:", ParameterType = new Type [] { typeof (string), typeof (string), typeof (string), typeof (VPNConnectionType), typeof (string), typeof (string), typeof (Action<NSError>) }, ParameterByRef = new bool [] { false, false, false, false, false, false, false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "CreateConnectionWithHost", Selector = "createConnectionWithHost:withUsername:withPassword:using:withOverride:called:withCallback:", ParameterType = new Type [] { typeof (string), typeof (string), typeof (string), typeof (VPNConnectionType), typeof (bool), typeof (string), typeof (Action<NSError>) }, ParameterByRef = new bool [] { false, false, false, false, false, false, false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "CreateConnectionWithHost", Selector = "createConnectionWithHost:withUsername:withPassword:using:withOverride:withSharedSecret:called:withCallback:", ParameterType = new Type [] { typeof (string), typeof (string), typeof (string), typeof (VPNConnectionType), typeof (bool), typeof (string), typeof (string), typeof (Action<NSError>) }, ParameterByRef = new bool [] { false, false, false, false, false, false, false, false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "DeleteConnectionWithName", Selector = "deleteConnectionWithName:withCallback:", ParameterType = new Type [] { typeof (string), typeof (Action<NSError>) }, ParameterByRef = new bool [] { false, false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "ConnectServiceWithName", Selector = "connectServiceWithName:withCallback:", ParameterType = new Type [] { typeof (string), typeof (Action<NSError>) }, ParameterByRef = new bool [] { false, false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "DisconnectServiceWithName", Selector = "disconnectServiceWithName:withCallback:", ParameterType = new Type [] { typeof (string), typeof (Action<NSError>) }, ParameterByRef = new bool [] { false, false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "DisconnectServiceWithName", Selector = "disconnectServiceWithName:withForceDisconnect:withCallback:", ParameterType = new Type [] { typeof (string), typeof (bool), typeof (Action<NSError>) }, ParameterByRef = new bool [] { false, false, false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "AddCallback", Selector = "addCallback:toConnectionWithName:", ParameterType = new Type [] { typeof (Action<VPNConnectionStatus, NSError>), typeof (string) }, ParameterByRef = new bool [] { false, false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "GetConnectionStatusForConnectionWithName", Selector = "getConnectionStatusForConnectionWithName:withCallback:", ParameterType = new Type [] { typeof (string), typeof (Action<VPNConnectionStatus, NSError>) }, ParameterByRef = new bool [] { false, false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "GetConnectionHostnameForConnectionWithName", Selector = "getConnectionHostnameForConnectionWithName:withCallback:", ParameterType = new Type [] { typeof (string), typeof (Action<NSString, NSError>) }, ParameterByRef = new bool [] { false, false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "GetConnectionStartForConnectionWithName", Selector = "getConnectionStartForConnectionWithName:withCallback:", ParameterType = new Type [] { typeof (string), typeof (Action<NSDate, NSError>) }, ParameterByRef = new bool [] { false, false })]
	[ProtocolMember (IsRequired = true, IsProperty = false, IsStatic = false, Name = "Destroy", Selector = "destroy")]
	public interface IVPNHelperProtocol : INativeObject, IDisposable
	{
		// The version arrives as a double through the block. BlockProxy names the trampoline type
		// that turns a native block of this signature into a managed Action when Objective-C calls
		// a managed implementation. Preserve with Conditional set keeps the member through linking
		// only when the interface itself is kept.
		[Export ("getVersionWithCallback:")]
		[Preserve (Conditional = true)]
		void GetVersionWithCallback ([BlockProxy (typeof (Trampolines.NIDActionArity1V0))] Action<double> callback);

		// Four overloads map to four selectors: the base form, one adding withSharedSecret, one
		// adding withOverride, and one with both. In every form the override and shared secret
		// come before connectionName, and the callback is always last.
		[Export ("createConnectionWithHost:withUsername:withPassword:using:called:withCallback:")]
		[Preserve (Conditional = true)]
		void CreateConnectionWithHost (string host, string username, string password, VPNConnectionType connectionType, string connectionName, [BlockProxy (typeof (Trampolines.NIDActionArity1V1))] Action<NSError> callback);

		// sharedSecret and connectionName are both strings in adjacent positions, so swapping them
		// still compiles; the selector order puts sharedSecret first.
		[Export ("createConnectionWithHost:withUsername:withPassword:using:withSharedSecret:called:withCallback:")]
		[Preserve (Conditional = true)]
		void CreateConnectionWithHost (string host, string username, string password, VPNConnectionType connectionType, string sharedSecret, string connectionName, [BlockProxy (typeof (Trampolines.NIDActionArity1V1))] Action<NSError> callback);

		// override_ carries a trailing underscore because override is a C# keyword; it fills the
		// withOverride: part of the selector.
		[Export ("createConnectionWithHost:withUsername:withPassword:using:withOverride:called:withCallback:")]
		[Preserve (Conditional = true)]
		void CreateConnectionWithHost (string host, string username, string password, VPNConnectionType connectionType, bool override_, string connectionName, [BlockProxy (typeof (Trampolines.NIDActionArity1V1))] Action<NSError> callback);

		// With both options, the argument order follows the selector: override, then shared
		// secret, then connection name.
		[Export ("createConnectionWithHost:withUsername:withPassword:using:withOverride:withSharedSecret:called:withCallback:")]
		[Preserve (Conditional = true)]
		void CreateConnectionWithHost (string host, string username, string password, VPNConnectionType connectionType, bool override_, string sharedSecret, string connectionName, [BlockProxy (typeof (Trampolines.NIDActionArity1V1))] Action<NSError> callback);

		[Export ("deleteConnectionWithName:withCallback:")]
		[Preserve (Conditional = true)]
		void DeleteConnectionWithName (string connectionName, [BlockProxy (typeof (Trampolines.NIDActionArity1V1))] Action<NSError> callback);

		[Export ("connectServiceWithName:withCallback:")]
		[Preserve (Conditional = true)]
		void ConnectServiceWithName (string connectionName, [BlockProxy (typeof (Trampolines.NIDActionArity1V1))] Action<NSError> callback);

		[Export ("disconnectServiceWithName:withCallback:")]
		[Preserve (Conditional = true)]
		void DisconnectServiceWithName (string serviceName, [BlockProxy (typeof (Trampolines.NIDActionArity1V1))] Action<NSError> callback);

		// The forceDisconnect form is a distinct selector, so the runtime treats it as a separate
		// required method rather than a default-argument variant of the two-argument form.
		[Export ("disconnectServiceWithName:withForceDisconnect:withCallback:")]
		[Preserve (Conditional = true)]
		void DisconnectServiceWithName (string serviceName, bool forceDisconnect, [BlockProxy (typeof (Trampolines.NIDActionArity1V1))] Action<NSError> callback);

		// Unlike the other methods, the block comes first and the connection name second, matching
		// addCallback:toConnectionWithName:. The block takes a status and an NSError, the same
		// shape as StatusCallback.
		[Export ("addCallback:toConnectionWithName:")]
		[Preserve (Conditional = true)]
		void AddCallback ([BlockProxy (typeof (Trampolines.NIDActionArity2V0))] Action<VPNConnectionStatus, NSError> callback, string connectionName);

		// Uses the same two-argument trampoline as AddCallback, so status and error reach the
		// caller together in one invocation.
		[Export ("getConnectionStatusForConnectionWithName:withCallback:")]
		[Preserve (Conditional = true)]
		void GetConnectionStatusForConnectionWithName (string connectionName, [BlockProxy (typeof (Trampolines.NIDActionArity2V0))] Action<VPNConnectionStatus, NSError> callback);

		// The hostname comes back as NSString rather than string, so the caller converts it. The
		// trampoline passes a zero handle for whichever argument is null.
		[Export ("getConnectionHostnameForConnectionWithName:withCallback:")]
		[Preserve (Conditional = true)]
		void GetConnectionHostnameForConnectionWithName (string connectionName, [BlockProxy (typeof (Trampolines.NIDActionArity2V1))] Action<NSString, NSError> callback);

		// The start time arrives as NSDate, and any conversion to a managed date type is left to
		// the callback.
		[Export ("getConnectionStartForConnectionWithName:withCallback:")]
		[Preserve (Conditional = true)]
		void GetConnectionStartForConnectionWithName (string connectionName, [BlockProxy (typeof (Trampolines.NIDActionArity2V2))] Action<NSDate, NSError> callback);

		// destroy is the only member that takes no parameters and no callback.
		[Export ("destroy")]
		[Preserve (Conditional = true)]
		void Destroy ();
	}

	/// <summary>
	/// Mirrors the status block's parameters, a VPNConnectionStatus followed by an NSError, and has
	/// a matching DStatusCallback trampoline.
	/// </summary>
	public delegate void StatusCallback (VPNConnectionStatus status, NSError error);

	/// <summary>
	/// Takes no arguments, matching the DInterruptedCallback trampoline signature.
	/// </summary>
	public delegate void InterruptedCallback ();
}
