/*
 * Builds a rounded, shadowed tip with a single-line title and a small round dismiss button.
 * PinToView fades the tip into a parent, and Hide fades it out and removes it. The title
 * constructor creates all three subviews at zero size. PinToView must run before the tip is shown,
 * because it sets their frames from the parent's size. The button raises OnDismiss with null args.
 */
using AppKit;
using CoreGraphics;
using System;
using Utilizr;
using Foundation;
using Util;

namespace View
{
    [Register("TipView")]
    public class TipView: NSView
    {
        public event EventHandler OnDismiss;

        public TipView(string title) : base(CGRect.Empty)
        {
            AutoresizesSubviews = true;

            //setup BG
            var bg = new NSView();
            bg.WantsLayer = true;
            // The fully flexible mask lets the background follow the tip's resizes, though
            // PinToView also sets its frame directly.
            bg.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MaxYMargin | NSViewResizingMask.MinXMargin|NSViewResizingMask.MinYMargin|NSViewResizingMask.WidthSizable|NSViewResizingMask.HeightSizable;
            bg.Layer.BackgroundColor = NSColorExtensions.FromHex (NSColor.Clear, "#eff7fb", 1.0f).CGColor;
            bg.Layer.CornerRadius = 5.0f;
            bg.Layer.BorderColor = NSColorExtensions.FromHex (NSColor.Clear, "#aad3fc", 1.0f).CGColor;
            bg.Layer.BorderWidth = 1f;
            var shadow = new NSShadow();
            shadow.ShadowColor = NSColorExtensions.FromHex (NSColor.Clear, "#369af5", 1.0f).ColorWithAlphaComponent(0.5f);
            shadow.ShadowOffset = new CGSize(0, 0);
            shadow.ShadowBlurRadius = 3f;
            bg.Shadow = shadow;
            AddSubview(bg);
            this.Background = bg;

            //button
            var btn = new NSButton (new CGRect(-VIEW_PADDING, -VIEW_PADDING, VIEW_PADDING, VIEW_PADDING));
            btn.Activated += (sender, e) => {
                if(OnDismiss != null){
                    OnDismiss(this, null);
                }
            };
            btn.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin;
            btn.Bordered = false;
            var style = new NSMutableParagraphStyle();
            style.Alignment = NSTextAlignment.Center;
            btn.AttributedTitle = new Foundation.NSAttributedString("×", NSFont.SystemFontOfSize(12), NSColorExtensions.FromHex(NSColor.Clear, "#aad3fc", 1f), null, null, null, null, NSUnderlineStyle.None, NSUnderlineStyle.None, style, 0f, null, null, false, null, NSLigatureType.Default, 1.5f);

            btn.WantsLayer = true;
            btn.Layer.Opaque = true;
            btn.Layer.BackgroundColor = NSColorExtensions.FromHex(NSColor.Clear, "#eff7fb", 1.0f).CGColor;
            // Half of the 12-point width, 6, makes the button a circle.
            btn.Layer.CornerRadius = (btn.Frame.Width / 2f);
            btn.Layer.BorderColor = NSColorExtensions.FromHex (NSColor.Clear, "#aad3fc", 1.0f).CGColor;
            btn.Layer.BorderWidth = 1f;
            AddSubview(btn);

            //setup label
            var label = new NSTextField(CGRect.Empty);
            label.StringValue = title;
            label.Editable = false;
            label.DrawsBackground = false;
            label.TextColor = NSColorExtensions.FromHex (NSColor.Clear, "#369af5", 1.0f);
            label.Font = NSFont.SystemFontOfSize (13);
            label.Cell.UsesSingleLineMode = true;
            label.Alignment = NSTextAlignment.Left;
            label.Bordered = false;
            label.SizeToFit ();
            this.Label = label;
            AddSubview(label);

            Initialize();
        }

        private void Initialize(){
        }

        [Export("initWithCoder:")]
        public TipView(NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        private NSView Background;
        private NSTextField Label;

        private const float HEIGHT = 40f;
        private const float VIEW_PADDING = 12f;
        private const float TEXT_X_PADDING = 11f;

        public void PinToView(NSView view){
            // Insets the tip 12 points from the parent's sides and top in unflipped coordinates;
            // in a 300 by 400 parent the tip gets (12, 348, 276, 40).
            this.Frame = new CGRect (VIEW_PADDING, (view.Frame.Height - HEIGHT - VIEW_PADDING), view.Frame.Width - VIEW_PADDING * 2, HEIGHT);
            // Set after Frame, so this explicit frame overrides the autoresize that assigning
            // Frame just applied.
            this.Background.Frame = this.Bounds.Inset (4, 4);
            // Centers the label one point above exact center in unflipped coordinates, with 11
            // points of padding each side; a 17-point label gets y = 20 - 8.5 + 1 = 12.5.
            this.Label.Frame = new CGRect (TEXT_X_PADDING, (Frame.Height / 2 - this.Label.Frame.Height/2 + 1), Frame.Width - (TEXT_X_PADDING*2), Label.Frame.Height);
            view.AddSubview (this);
            // Starts transparent so the animator can fade the tip in over 0.3 seconds; if the
            // animation throws, the catch shows it at full opacity at once.
            this.AlphaValue = 0;
            try {
                NSAnimationContext.BeginGrouping ();
                NSAnimationContext.CurrentContext.Duration = 0.3;
                NSView animator = (NSView)this.Animator;
                animator.AlphaValue = 1;
                NSAnimationContext.EndGrouping ();
            } catch {
                this.AlphaValue = 1;
            }
        }

        public void Hide(){
            NSAnimationContext.BeginGrouping ();
            NSAnimationContext.CurrentContext.Duration = 0.3;
            try {
                NSView animator = (NSView)this.Animator;
                animator.AlphaValue = 0;
                // Registered before EndGrouping, so removal waits for the fade to finish; if setup
                // throws, the tip is removed at once with no fade.
                NSAnimationContext.CurrentContext.CompletionHandler += () =>
                {
                    RemoveFromSuperview();
                };
            } catch {
                RemoveFromSuperview();
            }
            NSAnimationContext.EndGrouping ();	
        }
    }
}
