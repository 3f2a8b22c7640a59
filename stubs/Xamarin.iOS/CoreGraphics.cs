// Stand-in for Apple's CoreGraphics as Xamarin.iOS names it: the geometry value types work for real,
// drawing into a context does nothing visible. nfloat is System.Double here (a project-wide alias).
using System;

namespace CoreGraphics
{
	public struct CGPoint : IEquatable<CGPoint>
	{
		public nfloat X, Y;

		public CGPoint (nfloat x, nfloat y) { X = x; Y = y; }

		public static readonly CGPoint Empty;

		public static bool operator == (CGPoint a, CGPoint b) => a.X == b.X && a.Y == b.Y;
		public static bool operator != (CGPoint a, CGPoint b) => !(a == b);
		public bool Equals (CGPoint other) => this == other;
		public override bool Equals (object obj) => obj is CGPoint p && this == p;
		public override int GetHashCode () => HashCode.Combine (X, Y);
		public override string ToString () => $"{{X={X}, Y={Y}}}";
	}

	public struct CGSize : IEquatable<CGSize>
	{
		public nfloat Width, Height;

		public CGSize (nfloat width, nfloat height) { Width = width; Height = height; }

		public static readonly CGSize Empty;

		public static bool operator == (CGSize a, CGSize b) => a.Width == b.Width && a.Height == b.Height;
		public static bool operator != (CGSize a, CGSize b) => !(a == b);
		public bool Equals (CGSize other) => this == other;
		public override bool Equals (object obj) => obj is CGSize s && this == s;
		public override int GetHashCode () => HashCode.Combine (Width, Height);
		public override string ToString () => $"{{Width={Width}, Height={Height}}}";
	}

	public struct CGRect : IEquatable<CGRect>
	{
		public CGPoint Location;
		public CGSize Size;

		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height)
		{
			Location = new CGPoint (x, y);
			Size = new CGSize (width, height);
		}

		public CGRect (CGPoint location, CGSize size) { Location = location; Size = size; }

		public static readonly CGRect Empty;

		public nfloat X { get => Location.X; set => Location.X = value; }
		public nfloat Y { get => Location.Y; set => Location.Y = value; }
		public nfloat Width { get => Size.Width; set => Size.Width = value; }
		public nfloat Height { get => Size.Height; set => Size.Height = value; }
		public nfloat Left => X;
		public nfloat Top => Y;
		public nfloat Right => X + Width;
		public nfloat Bottom => Y + Height;
		public nfloat GetMidX () => X + Width / 2;
		public nfloat GetMidY () => Y + Height / 2;
		/// <summary>
		/// A negative width or height counts as empty here. CoreGraphics treats only zero sizes (or
		/// the null rect) as empty and standardizes negative ones.
		/// </summary>
		public bool IsEmpty => Width <= 0 || Height <= 0;

		public static bool operator == (CGRect a, CGRect b) => a.Location == b.Location && a.Size == b.Size;
		public static bool operator != (CGRect a, CGRect b) => !(a == b);
		public bool Equals (CGRect other) => this == other;
		public override bool Equals (object obj) => obj is CGRect r && this == r;
		public override int GetHashCode () => HashCode.Combine (Location, Size);
		public override string ToString () => $"{{X={X},Y={Y},Width={Width},Height={Height}}}";
	}

	public class CGColor
	{
		public CGColor (nfloat red, nfloat green, nfloat blue, nfloat alpha = 1)
		{
			Components = new[] { red, green, blue, alpha };
		}

		/// <summary>
		/// This keeps four RGB components, while a CoreGraphics gray colour has two, gray and
		/// alpha.
		/// </summary>
		public CGColor (nfloat gray, nfloat alpha) : this (gray, gray, gray, alpha) { }

		public nfloat[] Components { get; }

		public nfloat Alpha => Components[3];

		public void Dispose () { }
	}
}
