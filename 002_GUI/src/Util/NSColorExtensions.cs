/*
 * Turns a color string into an NSColor. Five color names map to system colors. Otherwise every '#'
 * is removed, and 3, 6 or 8 hex digits are parsed into device RGBA components from 0 to 1; any
 * other length gives black. The NSColor it extends is never read, which allows calls like
 * NSColor.Clear.FromHex("#888888").
 */
using System;
using AppKit;
using Foundation;

namespace Util
{
    public static class NSColorExtensions
	{
		public static NSColor FromHex(this NSColor color, string hexValue, float alpha = 1.0f)
		{
			if (hexValue == "White")
				return NSColor.White;
			if (hexValue == "Black")
				return NSColor.Black;
			if (hexValue == "Blue")
				return NSColor.Blue;
			if (hexValue == "Green")
				return NSColor.Green;
			if (hexValue == "Red")
				return NSColor.Red;

			var cleanHex = hexValue.Replace("#", string.Empty);

			// The alpha argument is clamped to the range 0–1, but it is ignored for 8-digit input.
			if (alpha > 1.0f)
			{
				alpha = 1.0f;
			}
			else if (alpha < 0)
			{
				alpha = 0f;
			}

			switch (cleanHex.Length)
			{
				//#RGB
				case 3:
					// Each digit is doubled. For example, "f80" becomes "ff", "88" and "00", which
					// gives 1.0, 0.533 and 0.0. Characters that are not hex make Convert.ToInt32
					// throw FormatException.
					float cr = (Convert.ToInt32(string.Format("{0}{0}", cleanHex.Substring(0, 1)), 16) / 255f);
					float cg = (Convert.ToInt32(string.Format("{0}{0}", cleanHex.Substring(1, 1)), 16) / 255f);
					float cb = (Convert.ToInt32(string.Format("{0}{0}", cleanHex.Substring(2, 1)), 16) / 255f);
					return NSColor.FromDeviceRgba(cr, cg, cb, alpha);

				case 6:
					cr = (Convert.ToInt32(cleanHex.Substring(0, 2), 16) / 255f);
					cg = (Convert.ToInt32(cleanHex.Substring(2, 2), 16) / 255f);
					cb = (Convert.ToInt32(cleanHex.Substring(4, 2), 16) / 255f);
					return NSColor.FromDeviceRgba(cr, cg, cb, alpha);

				case 8:
					// Eight digits are read in ARGB order. "80FF0000" gives alpha 128/255 ≈ 0.502
					// and full red.
					alpha = (Convert.ToInt32(cleanHex.Substring(0, 2), 16) / 255f);
					cr = (Convert.ToInt32(cleanHex.Substring(2, 2), 16) / 255f);
					cg = (Convert.ToInt32(cleanHex.Substring(4, 2), 16) / 255f);
					cb = (Convert.ToInt32(cleanHex.Substring(6, 2), 16) / 255f);
					return NSColor.FromDeviceRgba(cr, cg, cb, alpha);

				default:
					return NSColor.Black;
			}
		}
	}


}
