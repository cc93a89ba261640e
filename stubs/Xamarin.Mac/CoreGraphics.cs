// Stand-in of Xamarin.Mac's CoreGraphics, CoreAnimation, CoreText and CoreFoundation: values only, nothing drawn.
using System;
using System.Runtime.InteropServices;
using System.Text;
using Foundation;

namespace CoreGraphics
{
    public struct CGPoint
    {
        public static readonly CGPoint Empty = new CGPoint();

        public CGPoint(nfloat x, nfloat y)
        {
            X = x;
            Y = y;
        }

        public nfloat X { get; set; }
        public nfloat Y { get; set; }
    }

    public struct CGSize
    {
        public static readonly CGSize Empty = new CGSize();

        public CGSize(nfloat width, nfloat height)
        {
            Width = width;
            Height = height;
        }

        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
    }

    public struct CGRect
    {
        public static readonly CGRect Empty = new CGRect();

        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public CGRect(CGPoint location, CGSize size) : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public nfloat X { get; set; }
        public nfloat Y { get; set; }
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
        public nfloat Right { get { return X + Width; } }
        public nfloat Top { get { return Y; } }
        public nfloat Bottom { get { return Y + Height; } }
        public CGPoint Location { get { return new CGPoint(X, Y); } }
        public CGSize Size { get { return new CGSize(Width, Height); } }

        public nfloat GetMidX() { return X + Width / 2; }
        public nfloat GetMidY() { return Y + Height / 2; }
        public nfloat GetMaxY() { return Y + Height; }

        /// <summary>
        /// Width and height can turn negative here. CGRectInset instead returns the null rectangle
        /// when that would happen.
        /// </summary>
        public CGRect Inset(nfloat dx, nfloat dy)
        {
            return new CGRect(X + dx, Y + dy, Width - 2 * dx, Height - 2 * dy);
        }

        public void Offset(nfloat dx, nfloat dy)
        {
            X += dx;
            Y += dy;
        }
    }

    public class CGColor
    {
    }
}

namespace CoreAnimation
{
    using CoreGraphics;

    public class CALayer : NSObject
    {
        public CGColor BackgroundColor { get; set; }
        public CGColor BorderColor { get; set; }
        public nfloat CornerRadius { get; set; }
        public nfloat BorderWidth { get; set; }
        public CGRect Frame { get; set; }
        /// <summary>
        /// Bounds is derived from Frame and is read-only, and Position and AnchorPoint never move
        /// Frame. In Core Animation these are linked, and AnchorPoint defaults to the centre (0.5,
        /// 0.5), not zero.
        /// </summary>
        public CGRect Bounds { get { return new CGRect(CGPoint.Empty, Frame.Size); } }
        public CGPoint Position { get; set; }
        public CGPoint AnchorPoint { get; set; }
        public bool Opaque { get; set; }
        /// <summary>
        /// These do nothing here: no sublayer is kept and no animation runs.
        /// </summary>
        public void AddSublayer(CALayer layer) { }
        public void SetNeedsDisplay() { }
        public void AddAnimation(CAAnimation animation, string key) { }
        public void RemoveAnimation(string key) { }
    }

    public class CAAnimation : NSObject
    {
        public double Duration { get; set; }
        public float RepeatCount { get; set; }
    }

    public class CABasicAnimation : CAAnimation
    {
        public string KeyPath { get; set; }
        public NSObject From { get; set; }
        public NSObject To { get; set; }
    }
}

namespace CoreText
{
    public class CTFont
    {
        public CTFont(string name, nfloat size)
        {
        }
    }

    public class CTStringAttributes
    {
        public CTFont Font { get; set; }
    }
}

namespace CoreFoundation
{
    public class CFString : IDisposable
    {
        public CFString(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value + "\0");
            Handle = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, Handle, bytes.Length);
        }

        /// <summary>A native UTF-8 copy of the string.</summary>
        public IntPtr Handle { get; private set; }

        public void Dispose()
        {
            Marshal.FreeHGlobal(Handle);
            Handle = IntPtr.Zero;
        }
    }
}
