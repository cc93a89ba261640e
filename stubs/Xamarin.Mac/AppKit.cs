// Stand-in of Xamarin.Mac's AppKit.
using Foundation;

namespace AppKit
{
    public class NSApplication : NSObject
    {
    }
}
