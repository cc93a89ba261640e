namespace libVPNNative
{
	// The wrapper types that the [Protocol] attributes name; the generator writes them, nothing here calls through them.
	internal sealed class VPNHelperProtocolWrapper
	{
	}

	/// <summary>
	/// Like the class above, only this type's name is needed.
	/// </summary>
	internal sealed class IVPNHelperStatusProtocolWrapper
	{
	}
}
