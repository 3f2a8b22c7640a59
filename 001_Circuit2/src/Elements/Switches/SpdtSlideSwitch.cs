/*
 * A single-pole double-throw switch drawn as a box with a slider on top. SpdtSwitch stamps the
 * circuit, and this class sets the geometry, the port positions and the materials. The slider node
 * is never moved, because UpdateSwitchTransform does nothing; UpdatePorts instead shifts all three
 * posts by 11 units along Direction, one way when open and the other when closed.
 */
using System;
using CoreGraphics;
using SceneKit;
using UIKit;
using Circuit2.Utilities;
using Metal;
using CircuitTouchLib;

namespace Circuit2.Elements.Switches {
	public sealed class SpdtSlideSwitch : SpdtSwitch {
		public SpdtSlideSwitch() {
			Flags |= ElementFlags.Horizontal;
		}

		protected override void UpdateSwitchTransform() {}

		protected override SCNNode GetBodyGeometry() => GetBoxBody();

		/// <summary>
		/// The slider: a third of the body's length, standing out of its top.
		/// </summary>
		protected override SCNNode GetSwitchGeometry() {
			var f = Frame;
			// The slider is a third of the width, full height and half the depth, with square
			// corners, and is raised one body height above the centre.
			var slider = SCNNode.FromGeometry(SCNBox.Create((nfloat)(f.Width / 3), (nfloat)f.Height, (nfloat)(f.Depth / 2), 0));
			slider.Geometry.FirstMaterial = materials[PropertyIDs.switchFront];
			slider.Position = new SCNVector3(0, (float)f.Height, 0);
			return slider;
		}

		protected override void UpdatePorts() {
			// Closed gives -11 + Dx, so con1 at Dx = -W/4 sits at -11 - W/4; open moves every post
			// 22 units the other way.
			double off = 11 * (IsOpen ? -1 : 1);
			var com1 = Frame/2 + Direction * (-off + con1.Dx);
			var com2 = Frame/2 + Direction * (-off + con2.Dx);
			var com3 = Frame/2 + Direction * (-off + con3.Dx);
			// Each post and its contact get the same absolute position, so the two always agree.
			ConnectionPosts[0] = con1.Position = Position + com1;
			ConnectionPosts[1] = con2.Position = Position + com2;
			ConnectionPosts[2] = con3.Position = Position + com3;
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
		/// Fills the whole image black. Saving and restoring the state keeps the fill colour from
		/// reaching later drawing in the context.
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
