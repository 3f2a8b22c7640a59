// Stand-in for Apple's SceneKit as Xamarin.iOS names it (iOS is not on these machines). Only the members the
// program calls. Nothing is rendered and no physics runs; what the app reads back works for real: vectors,
// matrices and quaternions, the node tree with its transforms, geometries and materials keep their values,
// and each playing SCNView ticks its renderer delegate about 60 times a second on the main run loop.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace SceneKit
{
	public struct SCNVector3 : IEquatable<SCNVector3>
	{
		public float X, Y, Z;

		public SCNVector3 (float x, float y, float z) { X = x; Y = y; Z = z; }

		public SCNVector3 (double x, double y, double z) : this ((float) x, (float) y, (float) z) { }

		public static readonly SCNVector3 Zero = new SCNVector3 (0, 0, 0);
		public static readonly SCNVector3 One = new SCNVector3 (1, 1, 1);
		public static readonly SCNVector3 UnitX = new SCNVector3 (1, 0, 0);
		public static readonly SCNVector3 UnitY = new SCNVector3 (0, 1, 0);
		public static readonly SCNVector3 UnitZ = new SCNVector3 (0, 0, 1);

		public float Length => (float) Math.Sqrt (X * X + Y * Y + Z * Z);

		public float LengthSquared => X * X + Y * Y + Z * Z;

		public void Normalize ()
		{
			var l = Length;
			if (l > 0) { X /= l; Y /= l; Z /= l; }
		}

		public SCNVector3 Normalized () { var v = this; v.Normalize (); return v; }

		public static SCNVector3 Normalize (SCNVector3 v) => v.Normalized ();

		public static float Dot (SCNVector3 a, SCNVector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

		public static SCNVector3 Cross (SCNVector3 a, SCNVector3 b) =>
			new SCNVector3 (a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

		public static SCNVector3 Lerp (SCNVector3 a, SCNVector3 b, float t) => a + (b - a) * t;

		/// <summary>The point times the matrix, translation included (row vectors, as Xamarin's SCNMatrix4).</summary>
		public static SCNVector3 TransformPosition (SCNVector3 v, SCNMatrix4 m) =>
			new SCNVector3 (v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
				v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
				v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);

		/// <summary>The direction times the matrix, without translation.</summary>
		public static SCNVector3 TransformVector (SCNVector3 v, SCNMatrix4 m) =>
			new SCNVector3 (v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
				v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
				v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);

		public static SCNVector3 operator + (SCNVector3 a, SCNVector3 b) => new SCNVector3 (a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static SCNVector3 operator - (SCNVector3 a, SCNVector3 b) => new SCNVector3 (a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static SCNVector3 operator - (SCNVector3 a) => new SCNVector3 (-a.X, -a.Y, -a.Z);
		public static SCNVector3 operator * (SCNVector3 a, float s) => new SCNVector3 (a.X * s, a.Y * s, a.Z * s);
		public static SCNVector3 operator * (SCNVector3 a, SCNVector3 b) => new SCNVector3 (a.X * b.X, a.Y * b.Y, a.Z * b.Z);
		public static SCNVector3 operator / (SCNVector3 a, float s) => new SCNVector3 (a.X / s, a.Y / s, a.Z / s);
		public static SCNVector3 operator * (SCNVector3 a, double s) => a * (float) s;
		public static bool operator == (SCNVector3 a, SCNVector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator != (SCNVector3 a, SCNVector3 b) => !(a == b);
		public bool Equals (SCNVector3 other) => this == other;
		public override bool Equals (object obj) => obj is SCNVector3 v && this == v;
		public override int GetHashCode () => HashCode.Combine (X, Y, Z);
		public override string ToString () => $"({X}, {Y}, {Z})";
	}

	public struct SCNVector4 : IEquatable<SCNVector4>
	{
		public float X, Y, Z, W;

		public SCNVector4 (float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

		public SCNVector4 (SCNVector3 v, float w) : this (v.X, v.Y, v.Z, w) { }

		public SCNVector3 Xyz { get => new SCNVector3 (X, Y, Z); set { X = value.X; Y = value.Y; Z = value.Z; } }

		public static bool operator == (SCNVector4 a, SCNVector4 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		public static bool operator != (SCNVector4 a, SCNVector4 b) => !(a == b);
		public bool Equals (SCNVector4 other) => this == other;
		public override bool Equals (object obj) => obj is SCNVector4 v && this == v;
		public override int GetHashCode () => HashCode.Combine (X, Y, Z, W);
		public override string ToString () => $"({X}, {Y}, {Z}, {W})";
	}

	public struct SCNQuaternion : IEquatable<SCNQuaternion>
	{
		public float X, Y, Z, W;

		public SCNQuaternion (float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

		public static readonly SCNQuaternion Identity = new SCNQuaternion (0, 0, 0, 1);

		public static SCNQuaternion FromAxisAngle (SCNVector3 axis, float angle)
		{
			if (axis.LengthSquared == 0)
				return Identity;
			axis.Normalize ();
			var s = (float) Math.Sin (angle / 2);
			return new SCNQuaternion (axis.X * s, axis.Y * s, axis.Z * s, (float) Math.Cos (angle / 2));
		}

		public static SCNQuaternion operator * (SCNQuaternion a, SCNQuaternion b) => new SCNQuaternion (
			a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
			a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
			a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
			a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

		public static bool operator == (SCNQuaternion a, SCNQuaternion b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		public static bool operator != (SCNQuaternion a, SCNQuaternion b) => !(a == b);
		public bool Equals (SCNQuaternion other) => this == other;
		public override bool Equals (object obj) => obj is SCNQuaternion q && this == q;
		public override int GetHashCode () => HashCode.Combine (X, Y, Z, W);
	}

	/// <summary>
	/// A 4x4 matrix as Xamarin's SCNMatrix4: row vectors, the translation in the fourth row, and a * b
	/// applies a first, then b.
	/// </summary>
	public struct SCNMatrix4 : IEquatable<SCNMatrix4>
	{
		public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

		public SCNMatrix4 (float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
			float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
		{
			M11 = m11; M12 = m12; M13 = m13; M14 = m14;
			M21 = m21; M22 = m22; M23 = m23; M24 = m24;
			M31 = m31; M32 = m32; M33 = m33; M34 = m34;
			M41 = m41; M42 = m42; M43 = m43; M44 = m44;
		}

		public static readonly SCNMatrix4 Identity = new SCNMatrix4 (1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

		public SCNVector4 Row0 => new SCNVector4 (M11, M12, M13, M14);
		public SCNVector4 Row1 => new SCNVector4 (M21, M22, M23, M24);
		public SCNVector4 Row2 => new SCNVector4 (M31, M32, M33, M34);
		public SCNVector4 Row3 => new SCNVector4 (M41, M42, M43, M44);
		public SCNVector4 Column2 => new SCNVector4 (M13, M23, M33, M43);
		public SCNVector4 Column3 => new SCNVector4 (M14, M24, M34, M44);

		public static SCNMatrix4 CreateTranslation (float x, float y, float z)
		{
			var m = Identity;
			m.M41 = x; m.M42 = y; m.M43 = z;
			return m;
		}

		public static SCNMatrix4 CreateTranslation (SCNVector3 v) => CreateTranslation (v.X, v.Y, v.Z);

		public static SCNMatrix4 Scale (float x, float y, float z)
		{
			var m = Identity;
			m.M11 = x; m.M22 = y; m.M33 = z;
			return m;
		}

		public static SCNMatrix4 Scale (float s) => Scale (s, s, s);

		public static SCNMatrix4 Translate (float x, float y, float z) => CreateTranslation (x, y, z);

		public static SCNMatrix4 Scale (SCNVector3 s) => Scale (s.X, s.Y, s.Z);

		public static SCNMatrix4 CreateRotationX (float angle)
		{
			float c = (float) Math.Cos (angle), s = (float) Math.Sin (angle);
			return new SCNMatrix4 (1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1);
		}

		public static SCNMatrix4 CreateRotationY (float angle)
		{
			float c = (float) Math.Cos (angle), s = (float) Math.Sin (angle);
			return new SCNMatrix4 (c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1);
		}

		public static SCNMatrix4 CreateRotationZ (float angle)
		{
			float c = (float) Math.Cos (angle), s = (float) Math.Sin (angle);
			return new SCNMatrix4 (c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
		}

		public static SCNMatrix4 CreateFromAxisAngle (SCNVector3 axis, float angle) => Rotate (SCNQuaternion.FromAxisAngle (axis, angle));

		public static SCNMatrix4 Rotate (SCNQuaternion q)
		{
			float x = q.X, y = q.Y, z = q.Z, w = q.W;
			return new SCNMatrix4 (
				1 - 2 * (y * y + z * z), 2 * (x * y + z * w), 2 * (x * z - y * w), 0,
				2 * (x * y - z * w), 1 - 2 * (x * x + z * z), 2 * (y * z + x * w), 0,
				2 * (x * z + y * w), 2 * (y * z - x * w), 1 - 2 * (x * x + y * y), 0,
				0, 0, 0, 1);
		}

		public static SCNMatrix4 Mult (SCNMatrix4 a, SCNMatrix4 b)
		{
			var r = new SCNMatrix4 ();
			var x = a.ToArray ();
			var y = b.ToArray ();
			var z = new float[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++) {
					float s = 0;
					for (int k = 0; k < 4; k++)
						s += x[i * 4 + k] * y[k * 4 + j];
					z[i * 4 + j] = s;
				}
			r.FromArray (z);
			return r;
		}

		public static SCNMatrix4 operator * (SCNMatrix4 a, SCNMatrix4 b) => Mult (a, b);

		public static SCNMatrix4 Invert (SCNMatrix4 m)
		{
			var a = m.ToArray ().Select (v => (double) v).ToArray ();
			var inv = new double[16];
			for (int i = 0; i < 4; i++)
				inv[i * 4 + i] = 1;
			for (int c = 0; c < 4; c++) {
				int p = c;
				for (int r = c + 1; r < 4; r++)
					if (Math.Abs (a[r * 4 + c]) > Math.Abs (a[p * 4 + c]))
						p = r;
				if (Math.Abs (a[p * 4 + c]) < 1e-12)
					throw new InvalidOperationException ("Matrix is singular and cannot be inverted.");
				for (int k = 0; k < 4; k++) {
					(a[c * 4 + k], a[p * 4 + k]) = (a[p * 4 + k], a[c * 4 + k]);
					(inv[c * 4 + k], inv[p * 4 + k]) = (inv[p * 4 + k], inv[c * 4 + k]);
				}
				var d = a[c * 4 + c];
				for (int k = 0; k < 4; k++) {
					a[c * 4 + k] /= d;
					inv[c * 4 + k] /= d;
				}
				for (int r = 0; r < 4; r++) {
					if (r == c)
						continue;
					var f = a[r * 4 + c];
					for (int k = 0; k < 4; k++) {
						a[r * 4 + k] -= f * a[c * 4 + k];
						inv[r * 4 + k] -= f * inv[c * 4 + k];
					}
				}
			}
			var res = new SCNMatrix4 ();
			res.FromArray (inv.Select (v => (float) v).ToArray ());
			return res;
		}

		float[] ToArray () => new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };

		void FromArray (float[] v)
		{
			M11 = v[0]; M12 = v[1]; M13 = v[2]; M14 = v[3];
			M21 = v[4]; M22 = v[5]; M23 = v[6]; M24 = v[7];
			M31 = v[8]; M32 = v[9]; M33 = v[10]; M34 = v[11];
			M41 = v[12]; M42 = v[13]; M43 = v[14]; M44 = v[15];
		}

		public static bool operator == (SCNMatrix4 a, SCNMatrix4 b) => a.ToArray ().SequenceEqual (b.ToArray ());
		public static bool operator != (SCNMatrix4 a, SCNMatrix4 b) => !(a == b);
		public bool Equals (SCNMatrix4 other) => this == other;
		public override bool Equals (object obj) => obj is SCNMatrix4 m && this == m;
		public override int GetHashCode () => HashCode.Combine (M11, M22, M33, M41, M42, M43);
		public override string ToString () => $"{Row0}\n{Row1}\n{Row2}\n{Row3}";
	}

	public partial class SCNNode : NSObject
	{
		readonly List<SCNNode> children = new List<SCNNode> ();
		SCNVector3 position, scale = SCNVector3.One;
		SCNQuaternion orientation = SCNQuaternion.Identity;

		public SCNNode () { }

		public static SCNNode Create () => new SCNNode ();

		public static SCNNode FromGeometry (SCNGeometry geometry) => new SCNNode { Geometry = geometry };

		public string Name { get; set; }

		public SCNGeometry Geometry { get; set; }

		public SCNCamera Camera { get; set; }

		public SCNLight Light { get; set; }

		SCNPhysicsBody physicsBody;

		public SCNPhysicsBody PhysicsBody {
			get => physicsBody;
			set {
				physicsBody = value;
				if (value != null)
					value.PresentationObject = this;
			}
		}

		/// <summary>
		/// The constraints are only kept. Nothing applies them, so no node's transform follows
		/// them, unlike SceneKit, which applies a node's constraints each frame.
		/// </summary>
		public SCNConstraint[] Constraints { get; set; }

		public bool Hidden { get; set; }

		public nfloat Opacity { get; set; } = 1;

		public bool CastsShadow { get; set; } = true;

		public nint RenderingOrder { get; set; }

		public SCNMatrix4 Pivot { get; set; } = SCNMatrix4.Identity;

		public SCNNode ParentNode { get; private set; }

		public SCNNode[] ChildNodes => children.ToArray ();

		/// <summary>No animation runs here, so the presentation node is the node itself.</summary>
		public SCNNode PresentationNode => this;

		public SCNVector3 Position { get => position; set => position = value; }

		public SCNVector3 Scale { get => scale; set => scale = value; }

		public SCNQuaternion Orientation { get => orientation; set => orientation = value; }

		/// <summary>Rotation as an axis (X, Y, Z) and an angle (W).</summary>
		public SCNVector4 Rotation {
			get {
				var q = orientation;
				var w = Math.Clamp (q.W, -1f, 1f);
				var angle = 2 * (float) Math.Acos (w);
				var s = (float) Math.Sqrt (1 - w * w);
				return s < 1e-6 ? new SCNVector4 (1, 0, 0, 0) : new SCNVector4 (q.X / s, q.Y / s, q.Z / s, angle);
			}
			set => orientation = SCNQuaternion.FromAxisAngle (value.Xyz, value.W);
		}

		/// <summary>Rotation as pitch (X), yaw (Y) and roll (Z), applied roll first, then yaw, then pitch.</summary>
		public SCNVector3 EulerAngles {
			get {
				var m = SCNMatrix4.Rotate (orientation);
				var pitch = (float) Math.Asin (Math.Clamp (m.M23, -1f, 1f));
				float yaw, roll;
				if (Math.Abs (m.M23) < 0.99999f) {
					yaw = (float) Math.Atan2 (-m.M13, m.M33);
					roll = (float) Math.Atan2 (-m.M21, m.M22);
				}
				else {
					yaw = (float) Math.Atan2 (m.M31, m.M11);
					roll = 0;
				}
				return new SCNVector3 (pitch, yaw, roll);
			}
			set => orientation = SCNQuaternion.FromAxisAngle (SCNVector3.UnitZ, value.Z)
				* SCNQuaternion.FromAxisAngle (SCNVector3.UnitY, value.Y)
				* SCNQuaternion.FromAxisAngle (SCNVector3.UnitX, value.X);
		}

		/// <summary>Scale, then rotation, then position; setting it splits the matrix back into the three.</summary>
		public SCNMatrix4 Transform {
			get => SCNMatrix4.Scale (scale) * SCNMatrix4.Rotate (orientation) * SCNMatrix4.CreateTranslation (position);
			set {
				position = value.Row3.Xyz;
				var r0 = value.Row0.Xyz; var r1 = value.Row1.Xyz; var r2 = value.Row2.Xyz;
				var sx = r0.Length; var sy = r1.Length; var sz = r2.Length;
				if (SCNVector3.Dot (SCNVector3.Cross (r0, r1), r2) < 0)
					sx = -sx;
				scale = new SCNVector3 (sx, sy, sz);
				orientation = QuaternionFromRows (sx == 0 ? r0 : r0 / sx, sy == 0 ? r1 : r1 / sy, sz == 0 ? r2 : r2 / sz);
			}
		}

		static SCNQuaternion QuaternionFromRows (SCNVector3 r0, SCNVector3 r1, SCNVector3 r2)
		{
			float m00 = r0.X, m01 = r0.Y, m02 = r0.Z, m10 = r1.X, m11 = r1.Y, m12 = r1.Z, m20 = r2.X, m21 = r2.Y, m22 = r2.Z;
			float trace = m00 + m11 + m22;
			SCNQuaternion q;
			if (trace > 0) {
				var s = (float) Math.Sqrt (trace + 1) * 2;
				q = new SCNQuaternion ((m12 - m21) / s, (m20 - m02) / s, (m01 - m10) / s, s / 4);
			}
			else if (m00 > m11 && m00 > m22) {
				var s = (float) Math.Sqrt (1 + m00 - m11 - m22) * 2;
				q = new SCNQuaternion (s / 4, (m01 + m10) / s, (m20 + m02) / s, (m12 - m21) / s);
			}
			else if (m11 > m22) {
				var s = (float) Math.Sqrt (1 + m11 - m00 - m22) * 2;
				q = new SCNQuaternion ((m01 + m10) / s, s / 4, (m12 + m21) / s, (m20 - m02) / s);
			}
			else {
				var s = (float) Math.Sqrt (1 + m22 - m00 - m11) * 2;
				q = new SCNQuaternion ((m20 + m02) / s, (m12 + m21) / s, s / 4, (m01 - m10) / s);
			}
			return q;
		}

		public SCNMatrix4 WorldTransform {
			get {
				var local = SCNMatrix4.Invert (Pivot) * Transform;
				return ParentNode == null ? local : local * ParentNode.WorldTransform;
			}
		}

		public SCNVector3 WorldPosition {
			get => WorldTransform.Row3.Xyz;
			set => Position = ParentNode == null ? value : SCNVector3.TransformPosition (value, SCNMatrix4.Invert (ParentNode.WorldTransform));
		}

		public SCNVector3 ConvertPositionToNode (SCNVector3 position, SCNNode node)
		{
			var world = SCNVector3.TransformPosition (position, WorldTransform);
			return node == null ? world : SCNVector3.TransformPosition (world, SCNMatrix4.Invert (node.WorldTransform));
		}

		public SCNVector3 ConvertPositionFromNode (SCNVector3 position, SCNNode node) =>
			(node ?? Root).ConvertPositionToNode (position, this);

		public SCNMatrix4 ConvertTransformToNode (SCNMatrix4 transform, SCNNode node)
		{
			var world = transform * WorldTransform;
			return node == null ? world : world * SCNMatrix4.Invert (node.WorldTransform);
		}

		SCNNode Root => ParentNode == null ? new SCNNode () : ParentNode.Root;

		public void AddChildNode (SCNNode child)
		{
			child.RemoveFromParentNode ();
			children.Add (child);
			child.ParentNode = this;
		}

		public void RemoveFromParentNode ()
		{
			ParentNode?.children.Remove (this);
			ParentNode = null;
		}

		public SCNNode FindChildNode (string childName, bool recursively)
		{
			foreach (var c in children) {
				if (c.Name == childName)
					return c;
				if (recursively) {
					var f = c.FindChildNode (childName, true);
					if (f != null)
						return f;
				}
			}
			return null;
		}

		public SCNNode Clone ()
		{
			var n = (SCNNode) MemberwiseClone ();
			typeof (SCNNode).GetField (nameof (children), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.SetValue (n, new List<SCNNode> ());
			n.ParentNode = null;
			foreach (var c in children)
				n.AddChildNode (c.Clone ());
			return n;
		}

		/// <summary>The box around the node's own geometry, in its own coordinates.</summary>
		public bool GetBoundingBox (ref SCNVector3 min, ref SCNVector3 max)
		{
			if (Geometry == null) {
				min = max = SCNVector3.Zero;
				return false;
			}
			return Geometry.GetBoundingBox (ref min, ref max);
		}

		readonly List<SCNParticleSystem> particleSystems = new List<SCNParticleSystem> ();

		public SCNParticleSystem[] ParticleSystems => particleSystems.Count == 0 ? null : particleSystems.ToArray ();

		public void AddParticleSystem (SCNParticleSystem system) => particleSystems.Add (system);

		/// <summary>
		/// The animation is dropped, so the node keeps its values; SceneKit would run it under the
		/// given key.
		/// </summary>
		public void AddAnimation (CoreAnimation.CAAnimation animation, string key) { }

		public void RemoveAllAnimations () { }

		/// <summary>No animation runs here, so a node has none.</summary>
		public string[] GetAnimationKeys () => new string[0];

		public void RunAction (SCNAction action) => action?.Apply (this);
	}

	/// <summary>Actions take effect at once: there is no animation here.</summary>
	public class SCNAction : NSObject
	{
		readonly Action<SCNNode> apply;

		SCNAction (Action<SCNNode> apply) { this.apply = apply; }

		internal void Apply (SCNNode node) => apply (node);

		public static SCNAction FadeOut (double duration) => new SCNAction (n => n.Opacity = 0);

		public static SCNAction Hide () => new SCNAction (n => n.Hidden = true);

		public static SCNAction MoveBy (SCNVector3 delta, double duration) => new SCNAction (n => n.Position += delta);

		public static SCNAction MoveBy (nfloat deltaX, nfloat deltaY, nfloat deltaZ, double duration) => MoveBy (new SCNVector3 ((float)deltaX, (float)deltaY, (float)deltaZ), duration);

		public static SCNAction Sequence (SCNAction[] actions) => new SCNAction (n => { foreach (var a in actions) a.Apply (n); });
	}

	public class SCNConstraint : NSObject
	{
	}

	public class SCNTransformConstraint : SCNConstraint
	{
		/// <summary>
		/// The transform block is never called and the world flag is ignored; SceneKit calls the
		/// block each frame to get the node's transform.
		/// </summary>
		public static SCNTransformConstraint Create (bool world, Func<SCNNode, SCNMatrix4, SCNMatrix4> transformBlock) => new SCNTransformConstraint ();
	}

	public class SCNGeometry : NSObject
	{
		SCNMaterial[] materials = { new SCNMaterial () };

		public SCNMaterial[] Materials {
			get => materials;
			set => materials = value ?? new SCNMaterial[0];
		}

		public SCNMaterial FirstMaterial {
			get => materials.FirstOrDefault ();
			set {
				if (materials.Length == 0)
					materials = new[] { value };
				else
					materials[0] = value;
			}
		}

		public SCNGeometrySource[] GeometrySources { get; private set; } = new SCNGeometrySource[0];

		public SCNGeometryElement[] GeometryElements { get; private set; } = new SCNGeometryElement[0];

		public static SCNGeometry Create (SCNGeometrySource[] sources, SCNGeometryElement[] elements) =>
			new SCNGeometry { GeometrySources = sources, GeometryElements = elements };

		SCNVector3? setMin, setMax;

		/// <summary>The box set with SetBoundingBox, or the one around the geometry's shape.</summary>
		public bool GetBoundingBox (ref SCNVector3 min, ref SCNVector3 max)
		{
			if (setMin.HasValue) {
				min = setMin.Value;
				max = setMax.Value;
				return true;
			}
			return GetShapeBoundingBox (ref min, ref max);
		}

		public void SetBoundingBox (ref SCNVector3 min, ref SCNVector3 max)
		{
			setMin = min;
			setMax = max;
		}

		protected virtual bool GetShapeBoundingBox (ref SCNVector3 min, ref SCNVector3 max)
		{
			var vs = GeometrySources.Where (s => s.Semantic == SCNGeometrySource.SemanticVertex).SelectMany (s => s.Vectors).ToArray ();
			if (vs.Length == 0) {
				min = max = SCNVector3.Zero;
				return false;
			}
			min = new SCNVector3 (vs.Min (v => v.X), vs.Min (v => v.Y), vs.Min (v => v.Z));
			max = new SCNVector3 (vs.Max (v => v.X), vs.Max (v => v.Y), vs.Max (v => v.Z));
			return true;
		}

		public SCNGeometry Copy () => (SCNGeometry) MemberwiseClone ();

		protected static bool Box (float x, float y, float z, ref SCNVector3 min, ref SCNVector3 max)
		{
			max = new SCNVector3 (x / 2, y / 2, z / 2);
			min = -max;
			return true;
		}
	}

	public class SCNBox : SCNGeometry
	{
		public nfloat Width { get; set; } = 1;
		public nfloat Height { get; set; } = 1;
		public nfloat Length { get; set; } = 1;
		public nfloat ChamferRadius { get; set; }
		public nint WidthSegmentCount { get; set; } = 1;
		public nint HeightSegmentCount { get; set; } = 1;
		public nint LengthSegmentCount { get; set; } = 1;
		public nint ChamferSegmentCount { get; set; } = 5;

		public static SCNBox Create (nfloat width, nfloat height, nfloat length, nfloat chamferRadius) =>
			new SCNBox { Width = width, Height = height, Length = length, ChamferRadius = chamferRadius };

		protected override bool GetShapeBoundingBox (ref SCNVector3 min, ref SCNVector3 max) => Box ((float) Width, (float) Height, (float) Length, ref min, ref max);
	}

	public class SCNCylinder : SCNGeometry
	{
		public nfloat Radius { get; set; } = 0.5;
		public nfloat Height { get; set; } = 1;
		public nint RadialSegmentCount { get; set; } = 48;
		public nint HeightSegmentCount { get; set; } = 1;

		public static SCNCylinder Create (nfloat radius, nfloat height) => new SCNCylinder { Radius = radius, Height = height };

		protected override bool GetShapeBoundingBox (ref SCNVector3 min, ref SCNVector3 max) => Box ((float) Radius * 2, (float) Height, (float) Radius * 2, ref min, ref max);
	}

	public class SCNCone : SCNGeometry
	{
		public nfloat TopRadius { get; set; }
		public nfloat BottomRadius { get; set; } = 0.5;
		public nfloat Height { get; set; } = 1;

		public static SCNCone Create (nfloat topRadius, nfloat bottomRadius, nfloat height) =>
			new SCNCone { TopRadius = topRadius, BottomRadius = bottomRadius, Height = height };

		protected override bool GetShapeBoundingBox (ref SCNVector3 min, ref SCNVector3 max)
		{
			var r = (float) Math.Max (TopRadius, BottomRadius);
			return Box (r * 2, (float) Height, r * 2, ref min, ref max);
		}
	}

	public class SCNSphere : SCNGeometry
	{
		public nfloat Radius { get; set; } = 0.5;

		public static SCNSphere Create (nfloat radius) => new SCNSphere { Radius = radius };

		protected override bool GetShapeBoundingBox (ref SCNVector3 min, ref SCNVector3 max) => Box ((float) Radius * 2, (float) Radius * 2, (float) Radius * 2, ref min, ref max);
	}

	public class SCNPlane : SCNGeometry
	{
		public nfloat Width { get; set; } = 1;
		public nfloat Height { get; set; } = 1;

		public static SCNPlane Create (nfloat width, nfloat height) => new SCNPlane { Width = width, Height = height };

		protected override bool GetShapeBoundingBox (ref SCNVector3 min, ref SCNVector3 max) => Box ((float) Width, (float) Height, 0, ref min, ref max);
	}

	public class SCNTube : SCNGeometry
	{
		public nfloat InnerRadius { get; set; } = 0.25;
		public nfloat OuterRadius { get; set; } = 0.5;
		public nfloat Height { get; set; } = 1;
		public nint RadialSegmentCount { get; set; } = 48;
		public nint HeightSegmentCount { get; set; } = 1;
		protected override bool GetShapeBoundingBox (ref SCNVector3 min, ref SCNVector3 max) => Box ((float) OuterRadius * 2, (float) Height, (float) OuterRadius * 2, ref min, ref max);
	}

	public class SCNShape : SCNGeometry
	{
		/// <summary>
		/// The path and extrusion depth are ignored, so the shape has no vertices and
		/// GetBoundingBox returns false. SceneKit extrudes the path into geometry with a box around
		/// it.
		/// </summary>
		public static SCNShape Create (UIKit.UIBezierPath path, nfloat extrusionDepth) => new SCNShape ();
	}

	public class SCNGeometrySource : NSObject
	{
		public static readonly NSString SemanticVertex = new NSString ("kGeometrySourceSemanticVertex");
		public static readonly NSString SemanticNormal = new NSString ("kGeometrySourceSemanticNormal");
		public static readonly NSString SemanticTexcoord = new NSString ("kGeometrySourceSemanticTexcoord");

		public NSString Semantic { get; private set; }

		public SCNVector3[] Vectors { get; private set; } = new SCNVector3[0];

		public nint VectorCount => Vectors.Length;

		public static SCNGeometrySource FromVertices (SCNVector3[] vertices) => new SCNGeometrySource { Semantic = SemanticVertex, Vectors = vertices };
	}

	public enum SCNGeometryPrimitiveType { Triangles, Line, Point }

	public class SCNGeometryElement : NSObject
	{
		public NSData Data { get; private set; }

		public SCNGeometryPrimitiveType PrimitiveType { get; private set; }

		public nint PrimitiveCount { get; private set; }

		public nint BytesPerIndex { get; private set; }

		public static SCNGeometryElement FromData (NSData data, SCNGeometryPrimitiveType primitiveType, nint primitiveCount, nint bytesPerIndex) =>
			new SCNGeometryElement { Data = data, PrimitiveType = primitiveType, PrimitiveCount = primitiveCount, BytesPerIndex = bytesPerIndex };
	}

	public enum SCNWrapMode { Clamp = 1, Repeat = 2 }

	public enum SCNFilterMode { None = 0, Nearest = 1, Linear = 2 }

	public enum SCNCullMode { Back = 0, Front = 1 }

	public static class SCNLightingModel
	{
		public static readonly NSString Blinn = new NSString ("blinn");
		public static readonly NSString Lambert = new NSString ("lambert");
		public static readonly NSString Constant = new NSString ("constant");
	}

	public class SCNMaterialProperty : NSObject
	{
		public NSObject Contents { get; set; }
		public UIKit.UIImage ContentImage { get => Contents as UIKit.UIImage; set => Contents = value; }
		public UIKit.UIColor ContentColor { get => Contents as UIKit.UIColor; set => Contents = value; }
		public SCNMatrix4 ContentsTransform { get; set; } = SCNMatrix4.Identity;
		public SCNWrapMode WrapS { get; set; } = SCNWrapMode.Clamp;
		public SCNWrapMode WrapT { get; set; } = SCNWrapMode.Clamp;
		public SCNFilterMode MinificationFilter { get; set; } = SCNFilterMode.Linear;
		public SCNFilterMode MagnificationFilter { get; set; } = SCNFilterMode.Linear;
		public SCNFilterMode MipFilter { get; set; } = SCNFilterMode.None;
		public nfloat Intensity { get; set; } = 1;
		public NSObject BorderColor { get; set; }
		public nint MappingChannel { get; set; }

		public static SCNMaterialProperty Create (NSObject contents) => new SCNMaterialProperty { Contents = contents };
	}

	public class SCNMaterial : NSObject
	{
		public static SCNMaterial Create () => new SCNMaterial ();

		public SCNMaterialProperty Diffuse { get; } = new SCNMaterialProperty ();
		public SCNMaterialProperty Ambient { get; } = new SCNMaterialProperty ();
		public SCNMaterialProperty Specular { get; } = new SCNMaterialProperty ();
		public SCNMaterialProperty Emission { get; } = new SCNMaterialProperty ();
		public SCNMaterialProperty Transparent { get; } = new SCNMaterialProperty ();
		public SCNMaterialProperty Multiply { get; } = new SCNMaterialProperty ();
		public SCNMaterialProperty Normal { get; } = new SCNMaterialProperty ();
		public SCNMaterialProperty Metalness { get; } = new SCNMaterialProperty ();
		public SCNMaterialProperty Roughness { get; } = new SCNMaterialProperty ();
		public SCNMaterialProperty AmbientOcclusion { get; } = new SCNMaterialProperty ();
		public NSString LightingModelName { get; set; } = SCNLightingModel.Blinn;
		public nfloat Shininess { get; set; } = 1;
		public nfloat Transparency { get; set; } = 1;
		public bool DoubleSided { get; set; }
		public bool LocksAmbientWithDiffuse { get; set; }
		public SCNCullMode CullMode { get; set; }
		public bool ReadsFromDepthBuffer { get; set; } = true;
		public bool WritesToDepthBuffer { get; set; } = true;
		public SCNProgram Program { get; set; }
	}

	public class SCNProgram : NSObject
	{
	}

	public partial class SCNCamera : NSObject
	{
		public static SCNCamera Create () => new SCNCamera ();

		public double ZNear { get; set; } = 1;
		public double ZFar { get; set; } = 100;
		public nfloat FieldOfView { get; set; } = 60;
		public nfloat FocalLength { get; set; } = 50;
		public nfloat FocusDistance { get; set; } = 2.5;
		public nfloat FStop { get; set; } = 5.6;
		public bool WantsHdr { get; set; }
		public bool UsesOrthographicProjection { get; set; }
		public double OrthographicScale { get; set; } = 1;
		public bool AutomaticallyAdjustsZRange { get; set; }
	}

	public static class SCNLightType
	{
		public static readonly NSString Ambient = new NSString ("ambient");
		public static readonly NSString Omni = new NSString ("omni");
		public static readonly NSString Directional = new NSString ("directional");
		public static readonly NSString Spot = new NSString ("spot");
	}

	public enum SCNShadowMode { Forward, Deferred }

	public class SCNLight : NSObject
	{
		public NSString LightType { get; set; }
		public NSObject Color { get; set; }
		public nfloat Intensity { get; set; } = 1000;
		public SCNShadowMode ShadowMode { get; set; }
		public UIKit.UIColor ShadowColor { get; set; }
		public nfloat ShadowRadius { get; set; } = 3;
		public nuint ShadowSampleCount { get; set; } = 1;
		public double ZNear { get; set; } = 1;
		public double ZFar { get; set; } = 100;
		public nfloat AttenuationEndDistance { get; set; }
		public nfloat FalloffStart { get; set; }
		public nfloat FalloffEnd { get; set; }
	}

	public class SCNParticleSystem : NSObject
	{
		public static SCNParticleSystem Create () => new SCNParticleSystem ();

		public bool Loops { get; set; } = true;
		public nfloat BirthRate { get; set; } = 1;
		public nfloat ParticleLifeSpan { get; set; } = 1;
		public nfloat ParticleLifeSpanVariation { get; set; }
		public NSObject ParticleImage { get; set; }
		public nfloat SpreadingAngle { get; set; }
		public bool Emitting { get; set; }
		public nfloat ParticleVelocity { get; set; } = 1;
		public bool BlackPassEnabled { get; set; }
		public bool AffectedByGravity { get; set; }
	}

	/// <summary>
	/// Dynamic is 0 and Kinematic is 1 here, while SceneKit numbers static 0, dynamic 1 and
	/// kinematic 2.
	/// </summary>
	public enum SCNPhysicsBodyType { Dynamic, Kinematic }

	public enum SCNPhysicsShapeType { ConvexHull, BoundingBox }

	public class SCNPhysicsShape : NSObject
	{
		/// <summary>
		/// Each overload ignores its arguments and keeps nothing, while SceneKit builds the shape
		/// from the geometry, node or shapes it is given.
		/// </summary>
		public static SCNPhysicsShape Create (SCNGeometry geometry, SCNPhysicsShapeType? shapeType = null, bool? keepAsCompound = null, SCNVector3? scale = null) =>
			new SCNPhysicsShape ();

		public static SCNPhysicsShape Create (SCNNode node, SCNPhysicsShapeType? shapeType = null, bool? keepAsCompound = null, SCNVector3? scale = null) =>
			new SCNPhysicsShape ();

		public static SCNPhysicsShape Create (SCNPhysicsShape[] shapes, SCNMatrix4[] transforms) => new SCNPhysicsShape ();
	}

	public class SCNPhysicsBody : NSObject
	{
		/// <summary>The node the body is on, as the simulation presents it.</summary>
		public SCNNode PresentationObject { get; internal set; }
		public nfloat Mass { get; set; } = 1;
		public nfloat Friction { get; set; } = 0.5;
		public SCNVector3 CenterOfMassOffset { get; set; }
		public bool AllowsResting { get; set; } = true;

		/// <summary>
		/// The type and shape are ignored, so the body keeps neither, while a SceneKit body keeps
		/// both.
		/// </summary>
		public static SCNPhysicsBody CreateBody (SCNPhysicsBodyType type, SCNPhysicsShape shape) => new SCNPhysicsBody ();

		public void ResetTransform () { }
	}

	public class SCNPhysicsBehavior : NSObject
	{
	}

	public class SCNPhysicsSliderJoint : SCNPhysicsBehavior
	{
		public SCNPhysicsBody BodyA { get; set; }
		public SCNVector3 AxisA { get; set; }
		public SCNVector3 AnchorA { get; set; }
		public SCNPhysicsBody BodyB { get; set; }
		public SCNVector3 AxisB { get; set; }
		public SCNVector3 AnchorB { get; set; }
		public nfloat MinimumLinearLimit { get; set; }
		public nfloat MaximumLinearLimit { get; set; }
		public nfloat MinimumAngularLimit { get; set; }
		public nfloat MaximumAngularLimit { get; set; }
		public nfloat MotorTargetAngularVelocity { get; set; }
		public nfloat MotorMaximumTorque { get; set; }

		public static SCNPhysicsSliderJoint Create (SCNPhysicsBody bodyA, SCNVector3 axisA, SCNVector3 anchorA, SCNPhysicsBody bodyB, SCNVector3 axisB, SCNVector3 anchorB) =>
			new SCNPhysicsSliderJoint { BodyA = bodyA, AxisA = axisA, AnchorA = anchorA, BodyB = bodyB, AxisB = axisB, AnchorB = anchorB };
	}

	public partial class SCNPhysicsWorld : NSObject
	{
		readonly List<SCNPhysicsBehavior> behaviors = new List<SCNPhysicsBehavior> ();

		public SCNVector3 Gravity { get; set; } = new SCNVector3 (0, -9.8f, 0);

		/// <summary>
		/// Behaviors are only listed: no physics runs, so no joint constrains any body.
		/// </summary>
		public void AddBehavior (SCNPhysicsBehavior behavior) => behaviors.Add (behavior);
		public void RemoveBehavior (SCNPhysicsBehavior behavior) => behaviors.Remove (behavior);
	}

	/// <summary>Changes take effect at once; the transaction only keeps its settings.</summary>
	public static class SCNTransaction
	{
		public static double AnimationDuration { get; set; }
		public static bool DisableActions { get; set; }

		public static void Begin () { }
		public static void Commit () { }
		public static void SetAnimationTimingFunction (CoreAnimation.CAMediaTimingFunction function) { }
	}

	public partial class SCNScene : NSObject
	{
		public SCNNode RootNode { get; } = new SCNNode ();
		public SCNPhysicsWorld PhysicsWorld { get; } = new SCNPhysicsWorld ();
		public SCNMaterialProperty Background { get; } = new SCNMaterialProperty ();
	}

	public interface ISCNSceneRenderer
	{
		SCNScene Scene { get; set; }
		SCNNode PointOfView { get; set; }
		bool Playing { get; set; }
	}

	public class SCNSceneRendererDelegate : NSObject
	{
		public virtual void Update (ISCNSceneRenderer renderer, double timeInSeconds) { }
		public virtual void DidSimulatePhysics (ISCNSceneRenderer renderer, double timeInSeconds) { }
	}

	/// <summary>
	/// Draws nothing. While it is playing, the main run loop ticks it about 60 times a second: each tick calls
	/// the renderer delegate's Update, then DidSimulatePhysics, with the time in seconds.
	/// </summary>
	public partial class SCNView : UIKit.UIView, ISCNSceneRenderer
	{
		/// <summary>
		/// The times passed to the delegate are seconds on this one stopwatch, which every view
		/// shares; SceneKit passes the current system time.
		/// </summary>
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew ();

		public SCNView () : this (CGRect.Empty) { }

		public SCNView (CGRect frame) : base (frame)
		{
			NSRunLoop.Main.AddTicker (TimeSpan.FromSeconds (1.0 / 60), Tick);
		}

		public SCNScene Scene { get; set; }
		public bool Playing { get; set; }

		SCNNode pointOfView;

		/// <summary>Unless one is set, the first node of the scene that has a camera, as SceneKit picks it.</summary>
		public SCNNode PointOfView {
			get => pointOfView ?? (pointOfView = FirstCamera (Scene?.RootNode));
			set => pointOfView = value;
		}

		static SCNNode FirstCamera (SCNNode node)
		{
			if (node == null || node.Camera != null)
				return node;
			return node.ChildNodes.Select (FirstCamera).FirstOrDefault (n => n != null);
		}
		/// <summary>
		/// Ticks stay at 60 a second whatever this is set to, while SceneKit renders at the rate
		/// set here.
		/// </summary>
		public nint PreferredFramesPerSecond { get; set; } = 60;
		public bool AutoenablesDefaultLighting { get; set; }
		public SCNSceneRendererDelegate SceneRendererDelegate { get; set; }

		void Tick ()
		{
			if (!Playing || SceneRendererDelegate == null)
				return;
			var t = clock.Elapsed.TotalSeconds;
			SceneRendererDelegate.Update (this, t);
			SceneRendererDelegate.DidSimulatePhysics (this, t);
		}
	}
}
