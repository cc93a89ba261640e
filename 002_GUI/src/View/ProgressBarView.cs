/*
 * Draws a horizontal bar as a light gray, pill-shaped, layer-backed view holding a green sublayer
 * whose width follows Progress. Both constructors call Initialize, which creates the sublayer that
 * the Progress setter later resizes.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

using Util;

namespace View
{
    

	[Register ("ProgressBarView")]
	public class ProgressBarView : NSView
	{
		CoreAnimation.CALayer BarLayer;
		public ProgressBarView (IntPtr handle) : base (handle) 
		{
			Initialize ();
		}

		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public ProgressBarView (NSCoder coder) : base(coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
			// Layer backing is switched on first because the following lines read and modify
			// Layer.
			WantsLayer = true;

			Layer.BackgroundColor = NSColor.LightGray.CGColor;
			Layer.CornerRadius = Layer.Frame.Height / 2;

			BarLayer = new CoreAnimation.CALayer {
				Frame = Layer.Bounds,
			   	BackgroundColor = ColorHelper.GREEN_COLOR.CGColor,
				CornerRadius = Layer.Bounds.Height / 2
			};

			Layer.AddSublayer (BarLayer);

			Progress = 0.0f;
		}

		float _progress;
		public float Progress
		{
			get
			{
				return _progress;
			}

			set
			{
				_progress = value;

				// The width scales linearly with the fraction, so Progress 0.25 on a
				// 200-point-wide view gives a 50-point bar; the value is used as is, with no
				// clamping.
				BarLayer.Frame =  new CGRect(Layer.Bounds.X,Layer.Bounds.Y,Layer.Bounds.Width*_progress,Layer.Bounds.Height);	
				BarLayer.SetNeedsDisplay ();
			}
		}
	}
}
