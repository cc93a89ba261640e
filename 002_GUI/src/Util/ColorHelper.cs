/*
 * Holds three fixed NSColor values, built from hex strings, that ConnectButton uses for its green,
 * amber and red looks.
 */
using AppKit;


namespace Util
{
    public static class ColorHelper
    {
        public static readonly NSColor GREEN_COLOR = NSColor.Clear.FromHex("#23cb7e");
        public static readonly NSColor AMBER_COLOR = NSColor.Clear.FromHex("#fd992d");
        public static readonly NSColor RED_COLOR = NSColor.Clear.FromHex("#ed5565");
    }
}
