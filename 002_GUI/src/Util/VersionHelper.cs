using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace Util
{
	/// <summary>
	/// Utility methods for determining which version of OS X is running
	/// </summary>
	public static class VersionHelper
	{
		/// <summary>
		/// Null means not probed yet. Each result is cached for the process lifetime.
		/// </summary>
		static bool? _yosemite = null;
		static bool? _elcap = null;

		#region Methods
		/// <summary>
		/// Determines if we're running OS X 10.10 or higher.
		/// </summary>
		/// <returns><c>true</c>, if is yosemite, is higher else <c>false</c>.</returns>
		public static bool IsYosemiteOrHigher ()
		{
			// After the cache is set, the recursive calls below return through this branch, one
			// level deep.
			if (_yosemite != null) {
				return (bool)_yosemite;
			}
			
			try {	
				// Detects the OS by creating a class added in that release instead of reading a
				// version number.
				NSVisualEffectView vibrantView = new NSVisualEffectView ();//introduced in Yosemite - instantiating throws exception on earlier OS Xs
				if (vibrantView == null) {
					_yosemite = false;
					return IsYosemiteOrHigher ();
				}
			} catch (Exception) {
				_yosemite = false;
				return IsYosemiteOrHigher ();
			}
				
			_yosemite = true;
			return IsYosemiteOrHigher ();
		}

		/// <summary>
		/// Determines if we're running OS X 10.11 or higher.
		/// </summary>
		/// <returns><c>true</c>, if is elcapitan, is higher else <c>false</c>.</returns>
		public static bool IsElCapitanOrHigher ()
		{
			if (_elcap != null) {
				return (bool)_elcap;
			}

			try {	
				NSAlignmentFeedbackFilter filter = new NSAlignmentFeedbackFilter (); //introduced in El Capitan - instantiating throws exception on earlier OS Xs
				if (filter == null) {
					_elcap = false;
					return IsElCapitanOrHigher ();
				}
			} catch (Exception) {
				_elcap = false;
				return IsElCapitanOrHigher ();
			}
				
			_elcap = true;
			return IsElCapitanOrHigher ();
		}
		#endregion
	}
}
