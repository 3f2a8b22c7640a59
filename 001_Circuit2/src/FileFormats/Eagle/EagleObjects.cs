/*
 * Object model for an EAGLE file: libraries with device sets and packages, a board with placed
 * instances, signals and loose shapes, the layers, and the shapes drawn on them. Containers take
 * children through AddElement. Each override picks a list by the child's runtime type and, for any
 * other type, either throws or passes it to the base, whose version does nothing. Shapes keep the
 * LayerIndex read from the file and a Layer object that the readers resolve from it. Package,
 * Instance, Device and Layer point at one another through references that are filled in during
 * reading.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UIKit;
using CoreGraphics;
using Circuit;

namespace Circuit2.FileFormats.Eagle {
	/// <summary>
	/// A named library. The readers append its packages straight to Packages, because AddElement
	/// accepts only device sets.
	/// </summary>
	public class Library : EagleElement {
		private List<DeviceSet> deviceSets = new List<DeviceSet>();
		private List<Package> packages = new List<Package> ();
		
        public List<DeviceSet> DeviceSets {
			get => deviceSets;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => deviceSets = value;
		}

		public List<Package> Packages {
			get => packages;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => packages = value;
		}

		/// <summary>
		/// Anything but a DeviceSet, a Package included, throws. A null child fails the type test
		/// and throws too, and its message ends in an empty string.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override void AddElement (EagleElement se) {
			if (se is DeviceSet) {
				deviceSets.Add ((DeviceSet)se);
			} else {
				throw new Exception ("Element Type not supported: " + se);
			}
		}
	}
	/// <summary>
	/// Plain holds the board's loose shapes, Elements the placed instances and Signals the nets.
	/// Libraries starts as an empty list.
	/// </summary>
	public class Board : EagleElement {
		private List<Library> libraries = new List<Library>();
		private List<Instance> elements = new List<Instance>();
		private List<Signal> signals = new List<Signal> ();
		private Drawing plain = new Drawing ();

		public List<Library> Libraries {
			get => libraries;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => libraries = value;
		}

		public List<Instance> Elements {
			get => elements;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => elements = value;
		}
        
        public List<Signal> Signals {
			get => signals;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => signals = value;
		}
		
        public Drawing Plain {
			get => plain;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => plain = value;
		}

		/// <summary>
		/// Signal is tested first. A Signal is a Drawing, not a DrawingElement, so a child can
		/// match at most one of the two branches. Any other type, null included, throws.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override void AddElement (EagleElement se) {
			if (se is Signal) {
                this.signals.Add((Signal) se);
			}
			else if (se is Instance) { 
				this.elements.Add((Instance)se);
			} else {
				throw new Exception ("Element Type not supported: " + se);
			}
		}
	}

	/// <summary>
	/// One placement on the board. PackageName is the name as read from the file, and Package is
	/// the object a reader looks up by that name. X and Y are doubles, unlike the float coordinates
	/// of the shapes.
	/// </summary>
	public class Instance : DrawingElement {
		private Package package;
		private double x;
		private double y;
		private String value;
		public Package Package {
			get => package;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => package = value;
		}

		public double X {
			get => x;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => x = value;
		}

		public double Y {
			get => y;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => y = value;
		}

		public string PackageName { get; set; }

		public string Value {
			get => value;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => this.value = value;
		}
	}

	/// <summary>
	/// Number is the key the readers use to match shapes to layers. Other is a partner layer that
	/// the readers find by Name.
	/// </summary>
	public class Layer : EagleElement {
		private int number;
		private int color;
		private Layer other;

		public int Number {
			get => number;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => number = value;
		}

		/// <summary>
		/// The layer's colour as EAGLE numbers it in its palette.
		/// </summary>
		public int Color {
			get => color;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => color = value;
		}

		public Layer Other {
			get => other;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => other = value;
		}
	}

	/// <summary>
	/// A net made of its contact references plus any drawn shapes, since it is itself a Drawing.
	/// </summary>
	public class Signal : Drawing {
		private List<ContactRef> contactRefs = new List<ContactRef>();

		public List<ContactRef> ContactRefs {
			get => contactRefs;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => contactRefs = value;
		}

		/// <summary>
		/// ContactRefs go to their own list. Other children go to Drawing.AddElement, which keeps
		/// DrawingElements and throws on the rest.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override void AddElement (EagleElement se) {
			if (se is ContactRef) {
				contactRefs.Add ((ContactRef)se);
			} else {
				base.AddElement (se);
			}
		}
	}

	/// <summary>
	/// One pad joined by a signal. EagleXmlReader sets ElementIndex instead of PadName when the
	/// element attribute parses as an integer.
	/// </summary>
	public class ContactRef : EagleElement {
		private string elementName;
		private int elementIndex;
		private string padName;

		public string ElementName {
			get => elementName;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => elementName = value;
		}

		public int ElementIndex {
			get => elementIndex;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => elementIndex = value;
		}

		public string PadName {
			get => padName;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => padName = value;
		}
	}

	/// <summary>
	/// A footprint drawing. Library points back to its owner, and Element holds an instance that
	/// the stream reader meets inside the package.
	/// </summary>
	public class Package : Drawing
	{
		private Library library;
		private Instance element;

		public Library Library {
			get => library;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => library = value;
		}

		public Instance Element {
			get => element;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => element = value;
		}
	}

	/// <summary>
	/// Package is looked up by name when the device is read.
	/// </summary>
	public class Device : EagleElement {
		private Package package;

		public Package Package {
			get => package;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => package = value;
		}
	}

	public class DeviceSet : EagleElement {
		private List<Device> devices = new List<Device>();

		public List<Device> Devices {
			get => devices;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => devices = value;
		}

		/// <summary>
		/// Devices are kept. Anything else goes to EagleElement.AddElement, which does nothing, so
		/// other children are dropped without an error, unlike in Library and Drawing.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override void AddElement (EagleElement se) {
			if (se is Device) {
				devices.Add ((Device)se);
			}
			else
			{
				base.AddElement(se);
			}
		}
	}

	/// <summary>
	/// Package, Signal and Board.Plain are all Drawings, so the readers fill each of them through
	/// this one AddElement.
	/// </summary>
	public class Drawing : EagleElement
	{
		private List<DrawingElement> children = new List<DrawingElement>();

		public List<DrawingElement> Children {
			get => children;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => children = value;
		}

		/// <summary>
		/// Only DrawingElement subclasses are kept, in the order added. Anything else, null
		/// included, throws.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public override void AddElement (EagleElement se) {
			if (se is DrawingElement) {
				children.Add ((DrawingElement)se);
			} else {
				throw new Exception ("Element Type not supported: " + se);
			}
		}
	}

	/// <summary>
	/// Base of the shapes that sit on a layer. Drawing is a back-reference to a container, and
	/// AddElement does not set it.
	/// </summary>
	public abstract class DrawingElement : EagleElement {
		private Drawing drawing;
		private Layer layer;
		private Rotation rotation;

		/// <summary>
		/// A member-wise copy: the copy shares the layer and drawing.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public virtual DrawingElement Clone () => (DrawingElement)MemberwiseClone ();

		/// <summary>
		/// The layer's number as the file gives it; the readers look the Layer up by it.
		/// </summary>
		public int LayerIndex { get; set; }

		public Drawing Drawing {
			get => drawing;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => drawing = value;
		}

		public Layer Layer {
			get => layer;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => layer = value;
		}

		public Rotation Rotation {
			get => rotation;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => rotation = value;
		}
	}

	public class Circle : DrawingElement
	{
        private float x;
		private float y;
		private float radius;
		private float width;

		public float X {
			get => x;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => x = value;
		}

		public float Y {
			get => y;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => y = value;
		}

		public float Radius {
			get => radius;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => radius = value;
		}

		public float Width {
			get => width;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => width = value;
		}
    }
    
    /// <summary>
    /// The two corners are kept as read, with no ordering enforced between them.
    /// </summary>
    public class Rectangle : DrawingElement {
		private float x1;
		private float y1;
		private float x2;
		private float y2;

		public float X1 {
			get => x1;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => x1 = value;
		}

		public float Y1 {
			get => y1;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => y1 = value;
		}

		public float X2 {
			get => x2;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => x2 = value;
		}

		public float Y2 {
			get => y2;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => y2 = value;
		}
	}

	public class Polygon : DrawingElement {
		private float width;

		/// <summary>
		/// Filled by EagleProperties.ParseVector in the readers. Clone copies only the reference,
		/// so a cloned polygon shares this list with the original.
		/// </summary>
		public List<CGPoint> Vertices {
			get;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set;
		} = new List<CGPoint>();

		public float Width {
			get => width;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => width = value;
		}
	}

	/// <summary>
	/// Extent is kept as the raw string from the file.
	/// </summary>
	public class Via : DrawingElement {
		private float x;
		private float y;
		private string extent;

		public float X {
			get => x;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => x = value;
		}

		public float Y {
			get => y;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => y = value;
		}

		public string Extent {
			get => extent;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => extent = value;
		}
        
        private float drill;

		public float Drill {
			get => drill;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => drill = value;
		}
	}

	/// <summary>
	/// CalculateCoordinate is static and reads none of these fields, so callers pass the endpoints
	/// and curve themselves. Clockwise plays no part in it.
	/// </summary>
	public class Wire : DrawingElement {
		private float x1;
		private float y1;
		private float x2;
		private float y2;
		private float width;
		private float? curve;
		private bool clockwise;

		public float X1 {
			get => x1;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => x1 = value;
		}

		public float Y1 {
			get => y1;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => y1 = value;
		}

		public float X2 {
			get => x2;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => x2 = value;
		}

		public float Y2 {
			get => y2;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => y2 = value;
		}

		public float Width {
			get => width;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => width = value;
		}
        
        public float? Curve {
			get => curve;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => curve = value;
		}
        
        public bool Clockwise {
			get => clockwise;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => clockwise = value;
		}

		/// <summary>
		/// The arc from (x1, y1) to (x2, y2) turning counter-clockwise through curve degrees: its
		/// centre, radius and the angles (radians) of its ends.
		/// </summary>
		public static (double X, double Y, double Ray, double StartAngle, double EndAngle) CalculateCoordinate (double x1, double y1, double x2, double y2, double curve)
		{
			// Degrees to radians, so 90 becomes π/2.
			var sweep = curve * Math.PI / 180;
			var chord = Math.Sqrt ((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
			// The radius is half the chord over sin(sweep / 2). A negative curve gives a negative
			// ray, which moves the centre to the other side below and is made positive on return.
			// A curve of 0 divides by zero and a zero-length chord gives 0/0, so either way the
			// results are not finite.
			var ray = chord / 2 / Math.Sin (sweep / 2);
			// The centre lies on the chord's perpendicular bisector, ray cos(sweep / 2) away.
			var d = ray * Math.Cos (sweep / 2) / chord;
			// Example: from (0, 0) to (1, 1) with curve 90, the chord is √2, ray is 1 and d is
			// 0.5, so the centre is (0.5 − 0.5, 0.5 + 0.5) = (0, 1).
			var x = (x1 + x2) / 2 - (y2 - y1) * d;
			var y = (y1 + y2) / 2 + (x2 - x1) * d;
			// The start angle is the direction from the centre to the first point. In the example
			// atan2(−1, 0) = −π/2, and the end is −π/2 + π/2 = 0, which points at (1, 1).
			var start = Math.Atan2 (y1 - y, x1 - x);
			return (x, y, Math.Abs (ray), start, start + sweep);
		}
	}

	/// <summary>
	/// Dimension and Frame add no fields, so only the name, description, layer and rotation are
	/// kept for them.
	/// </summary>
	public class Dimension : DrawingElement {
	}

	/// <summary>
	/// Not an EagleElement, so it cannot go through AddElement. EagleXmlReader writes properties
	/// into eagleFile.Grid instead.
	/// </summary>
	public class Grid {
	}

	public class Frame : DrawingElement {
	}

	public class Smd : DrawingElement {
        private float x;
		private float y;
		private float dx;
		private float dy;

		public float X {
			get => x;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => x = value;
		}

		public float Y {
			get => y;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => y = value;
		}

		public float DX {
			get => dx;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => dx = value;
		}

		public float DY {
			get => dy;
			[MethodImpl (MethodImplOptions.NoInlining)]
			set => dy = value;
		}
	}
}
