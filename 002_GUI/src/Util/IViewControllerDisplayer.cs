/*
 * Contract for objects exposing an NSView, with layout setup and teardown hooks.
 */
using AppKit;

namespace Util
{
	public interface IViewControllerDisplayer
	{
		void PrepareLayout ();

		void PrepareToRemoveLayout ();

		NSView View { get; }
	}
}
