/*
 * A single-pole single-throw rocker switch: a box body, a rocker whose tilt and depth follow
 * IsOpen, and two ports on opposite sides along Normal. The rocker node is created once and
 * reused. GetSwitchGeometry only replaces its geometry and attaches the child node only when it
 * has no parent, so repeated calls add no duplicates. UpdateSwitchTransform places both nodes from
 * the lip and gap constants and the frame depth.
 */
using System;
using CoreGraphics;
using SceneKit;
using UIKit;
using Circuit2.Utilities;
using Metal;
using CircuitTouchLib;

namespace Circuit2.Elements.Switches {
	public sealed class SpstRockerSwitch : SpstSwitch {
		const double lipHeight = 2;
		const double lipGap = 1.5;
		const double switchAngleDegrees = 15;
		const double switchGap = 1;
		
		public SpstRockerSwitch() {
			Flags |= ElementFlags.Vertical;
		}

		/// <summary>
		/// The rocker, and the point on it that faces the pressing finger.
		/// </summary>
		readonly SCNNode switchOuterNormalNode = SCNNode.Create(), posturePortForNormalNode = SCNNode.Create();

		protected override SCNNode GetBodyGeometry() => GetBoxBody();

		protected override SCNNode GetSwitchGeometry() {
			var f = Frame;
			// The rocker is 80% of the width, half the height and 60% of the depth, with square
			// corners.
			switchOuterNormalNode.Geometry = SCNBox.Create((nfloat)(f.Width * 0.8), (nfloat)(f.Height * 0.5), (nfloat)(f.Depth * 0.6), 0);
			switchOuterNormalNode.Geometry.FirstMaterial = materials[PropertyIDs.switchFront];
			if (posturePortForNormalNode.ParentNode == null)
				switchOuterNormalNode.AddChildNode(posturePortForNormalNode);
			return switchOuterNormalNode;
		}

		protected override void UpdateSwitchTransform() {
			var f = Frame;
			// Tilts about x by -15° when open and +15° when closed.
			switchOuterNormalNode.Rotation = new SCNVector4(1, 0, 0, (float)CircuitTouchLib.MathUtil.DegreesToRadians((IsOpen ? -1 : 1) * switchAngleDegrees));
			// Closed gives z = 1 + 1 = 2, and open gives 1 - 1 = 0.
			switchOuterNormalNode.Position = new SCNVector3(0, 0, (float)(switchGap + (IsOpen ? -1 : 1) * lipHeight / 2));
			// Relative to the rotated rocker: closed gives -(1 + 2 + 1.5 + 1 + D/2) - 2.5 = -8 -
			// D/2, and open gives (1 - 2 + 1.5 + 1 + D/2) - 2.5 = D/2 - 1.
			posturePortForNormalNode.Position = new SCNVector3(0, 0, (float)((IsOpen ? 1 : -1) * (switchGap + (IsOpen ? -1 : 1) * lipHeight +
				lipGap + lipHeight / 2 + f.Depth / 2) - lipGap - lipHeight / 2));
		}

		protected override void UpdatePorts() {
			var f = Frame;
			// The com offsets sit half a width plus the radius out along Normal on each side;
			// adding Position turns them into the absolute contact positions.
			com1.Position = Normal * (f.Width/2 + f.Radius);
			com2.Position = -Normal * (f.Width/2 + f.Radius);
			con1.Position = Position + com1.Position;
			con2.Position = Position + com2.Position;
		}

		protected override void UpdateBodyMaterial() {
			materialVertices[PropertyIDs.body].SetUpdated(materials[PropertyIDs.body],
				MaterialVertexArray.GetEffectColor(IsSelected, CurrentViewMode == ViewMode.Hover, Color));
		}
		
		protected override void UpdateSwitchMaterial() {
			materialVertices[PropertyIDs.switchFront].SetUpdatedImage(
				materials[PropertyIDs.switchFront], DrawMaterialImage, MainViewController.TextureSize,
				MainViewController.TextureSize, propertyId: PropertyIDs.switchFront);
		}

		/// <summary>
		/// Fills the whole image black, with the state saved and restored around the fill.
		/// </summary>
		static void DrawMaterialImage((int, int, uint) key, CGContext c, float w, float h, int propId) {
			c.SaveState();
			UIColor col = (UIColor)UIColor.Black;
			col.SetFill();
			c.FillRect(new CGRect(0, 0, w, h));
			c.RestoreState();
		}
	}
}
