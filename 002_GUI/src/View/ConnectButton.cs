/*
 * Drives a round, layer-backed button view whose caption, icon and background colour are switched
 * together by a set of mode methods. AwakeFromNib rounds the layer, centres the icon's anchor
 * point and starts in the disconnected look. setState maps each connection state to a caption, an
 * icon and a ColorHelper colour, while the login, sign-up and install modes take their colours
 * from Config. A spinning icon is a Core Animation rotation stored under the key "spin", added and
 * removed only through SetImageSpinning, and every mouse-up is reported through the Clicked event.
 */
using AppKit;
using Foundation;
using System;

using Util;
using VPNShared;
using CoreGraphics;
using System.Runtime.InteropServices;
using CoreAnimation;

namespace View
{
	[Register ("ConnectButton")]
	public class ConnectButton : NSView
	{
        /// <summary>
        /// Binds AppKit's C function directly so StartLoading can fill a rect with a chosen
        /// compositing operation, passed as its integer value, while an image has focus.
        /// </summary>
        [DllImport("/System/Library/Frameworks/AppKit.framework/AppKit", EntryPoint = "NSRectFillUsingOperation")]
        private static extern void NSRectFillUsingOperation(CGRect rect, int op);

		public ConnectButton (IntPtr handle) : base (handle) { Initialize (); }

	    [Export ("initWithCoder:")]
	    public ConnectButton (NSCoder coder) : base (coder) { Initialize (); }

	    // Shared initialization code
	    void Initialize() {}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

			// Using half the height as the corner radius makes the ends semicircles: a button 40
			// points high gets a radius of 20.
			Layer.CornerRadius = Frame.Height / 2;
			Layer.BackgroundColor = NSColor.Clear.FromHex(Config.Instance.LoginButtonColour).CGColor;
            // Setting the position to the frame midpoint before moving the anchor to 0.5,0.5 keeps
            // the icon where it was while making it rotate about its centre.
            image.Layer.Position = new CoreGraphics.CGPoint(image.Frame.GetMidX(), image.Frame.GetMidY());
            image.Layer.AnchorPoint = new CoreGraphics.CGPoint(0.5f, 0.5f);

			setState(ConnectionState.DISCONNECTED);
        }

        public void setState(ConnectionState state)
        {
            // DISCONNECTING looks the same as DISCONNECTED, and a state with no case leaves the
            // button unchanged.
            switch (state)
            {
                case ConnectionState.CONNECTED:
                    title.StringValue = GetText.L._("DISCONNECT");
                    image.Image = NSImage.ImageNamed("button_block");
                    Layer.BackgroundColor = ColorHelper.RED_COLOR.CGColor;
                    SetImageSpinning(false);
                    break;

                case ConnectionState.CONNECTING:
                    title.StringValue = GetText.L._("CONNECTING");
                    Layer.BackgroundColor = ColorHelper.AMBER_COLOR.CGColor;
                    image.Image = NSImage.ImageNamed("button_loading");
                    SetImageSpinning(true);
                    break;

                case ConnectionState.DISCONNECTED:
                case ConnectionState.DISCONNECTING:
                    title.StringValue = GetText.L._("CONNECT");
                    Layer.BackgroundColor = ColorHelper.GREEN_COLOR.CGColor;
                    image.Image = NSImage.ImageNamed("button_arrow");
                    SetImageSpinning(false);
                break;
            }
        }
			
		public void SetUpgradeMode()
		{
			title.StringValue = GetText.L._("UPGRADE");
			image.Image = NSImage.ImageNamed("button_arrow");
			SetImageSpinning(false);
			Layer.BackgroundColor = ColorHelper.GREEN_COLOR.CGColor;
		}
			
		/// <summary>
		/// The text colour set here and in the next two modes is not reset by setState or the other
		/// modes, so it carries over into them.
		/// </summary>
		public void MakeLoginMode()
		{
			title.StringValue = GetText.L._("LOGIN");
			title.TextColor = NSColor.Clear.FromHex(Config.Instance.LoginButtonTextColour);
			image.Image = NSImage.ImageNamed("login_button_arrow");
			SetImageSpinning(false);
			Layer.BackgroundColor = NSColor.Clear.FromHex(Config.Instance.LoginButtonColour).CGColor;
		}

		public void MakeSignupMode()
		{
			title.StringValue = GetText.L._("SIGN UP");
			title.TextColor = NSColor.Clear.FromHex(Config.Instance.LoginButtonTextColour);
			image.Image = NSImage.ImageNamed("login_button_arrow");
			SetImageSpinning(false);
			Layer.BackgroundColor = NSColor.Clear.FromHex(Config.Instance.LoginButtonColour).CGColor;
		} 

		public void MakeInstallMode()
		{
			title.StringValue = GetText.L._("INSTALL");
			title.TextColor = NSColor.Clear.FromHex(Config.Instance.LoginButtonTextColour);
			image.Image = NSImage.ImageNamed("login_button_arrow");
			SetImageSpinning(false);
			Layer.BackgroundColor = NSColor.Clear.FromHex(Config.Instance.LoginButtonColour).CGColor;
		}

        /// <summary>
        /// Only the caption and icon change here; the background keeps the last mode's colour. A
        /// tinted image is drawn on a copy so the shared named image stays as it was, and
        /// SourceAtop paints only where the icon already has pixels, which keeps its shape.
        /// </summary>
        public void StartLoading(string title, NSColor tintColor = null)
        {
            this.title.StringValue = title;

            if (tintColor != null)
            {
                var tintedImage = ((NSImage)NSImage.ImageNamed("button_loading").Copy());
                tintedImage.LockFocus();
                tintColor.SetFill();
                NSRectFillUsingOperation(new CGRect(0, 0, tintedImage.Size.Width, tintedImage.Size.Height), (int)NSCompositingOperation.SourceAtop);
                tintedImage.UnlockFocus();
                image.Image = tintedImage;
            } else {
                image.Image = NSImage.ImageNamed("button_loading");
            }

            SetImageSpinning(true);
        }

		public void SetQuickConnectMode()
		{
			title.StringValue = GetText.L._("QUICK CONNECT");
			image.Image = NSImage.ImageNamed("button_arrow");
			SetImageSpinning(false);
			Layer.BackgroundColor = ColorHelper.GREEN_COLOR.CGColor;
		}

        /// <summary>
        /// The rotation runs from 0 to 2π once a second and repeats float.MaxValue times. Adding it
        /// again under "spin" replaces the running animation, and removing that key stops it. The
        /// position and anchor are set again because the frame may have moved since AwakeFromNib.
        /// </summary>
        private void SetImageSpinning(bool spinning)
        {
            if (!spinning)
            {
                image.Layer.RemoveAnimation("spin");
            }
            else
            {
                image.Layer.Position = new CoreGraphics.CGPoint(image.Frame.GetMidX(), image.Frame.GetMidY());
                image.Layer.AnchorPoint = new CoreGraphics.CGPoint(0.5f, 0.5f);
                
                CABasicAnimation rotate = new CABasicAnimation();
                rotate.KeyPath = "transform.rotation";
                rotate.To = NSNumber.FromDouble(2 * Math.PI);
                rotate.From = NSNumber.FromFloat(0);
                rotate.RepeatCount = float.MaxValue;
                rotate.Duration = 1;
                image.Layer.AddAnimation(rotate, "spin");
            }
        }
        

	    public event EventHandler Clicked;

	    /// <summary>
	    /// Clicked is raised with null EventArgs, so handlers must not read e.
	    /// </summary>
	    public override void MouseUp(NSEvent theEvent)
	    {
            base.MouseUp(theEvent);

		    if (Clicked != null)
		    {
			    Clicked(this, null);
		    }
	    }

        [Outlet]
        private NSImageView image { get; set; }

        [Outlet]
        private NSTextField title { get; set; }

        /// <summary>
        /// Each outlet is disposed and set to null, so a second call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (title != null)
            {
                title.Dispose();
                title = null;
            }

            if (image != null)
            {
                image.Dispose();
                image = null;
            }
        }
	}
}
