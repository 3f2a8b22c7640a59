using System;
using System.Linq;
using Circuit2.Utilities;
using CircuitTouchLib;
using Metal;
using SceneKit;
using UIKit;

namespace Circuit2.Elements.Geometries {
	public class Block : GeometryBase {
		public Block() {
			// Nubs must exist before SetPorts, so that ports follow the current grid.
			Block.SetNub(node, rows - 1, cols - 1);
			SetPorts();
		}

		int rows = 4, cols = 4, height = 1;
		const double NubMM = 8;
		static readonly SCNGeometry sharedNub;

		static Block() {
			// k scales the cylinder's segment counts. The index count is multiplied by k² so that
			// the shared element data covers the finer mesh.
			int k = (int)Math.Ceiling(NubMM * MainViewController.NubRadialSegments * Math.Sqrt(2 * Math.PI) /
				MainViewController.NubHeightSegments / NubMM);
			var nubGeom = new SCNCylinder { Radius = (nfloat)(NubMM / 2), Height = (nfloat)NubMM, RadialSegmentCount = (int)Math.Round(NubMM * k / Math.Sqrt(2 * Math.PI)),
				HeightSegmentCount = (int)Math.Round(NubMM * k) };
			sharedNub = SCNGeometry.Create(nubGeom.GeometrySources, nubGeom.GeometryElements.Select(el =>
				SCNGeometryElement.FromData(el.Data, el.PrimitiveType, el.PrimitiveCount * k * k, el.BytesPerIndex)).ToArray());
		}
		
		[Circuit2.Utilities.Inspector(Min = 1, Max = 100)]
		public int Rows {
			set {
				// A value of 4 is always applied, even when it is unchanged, so the default grid
				// still rebuilds.
				if (rows != 4 && value == rows)
					return;
				rows = value;
				UpdateGeometryAndMaterial();
				// Geometry is updated first, then the nubs are rebuilt for the new grid, then the
				// ports.
				Block.SetNub(node, rows - 1, cols - 1);
				SetPorts();
			}
		}

		[Circuit2.Utilities.Inspector(Min = 1, Max = 100)]
		public int Columns {
			set {
				if (value == cols)
					return;
				cols = value;
				UpdateGeometryAndMaterial();
				Block.SetNub(node, rows - 1, cols - 1);
				SetPorts();
			}
		}

		[Circuit2.Utilities.Inspector(Min = 1, Max = 100)]
		public int Height {
			set {
				height = value;
				UpdateGeometryAndMaterial();
			}
		}

		public override void Mutate(Random random) {
		}

		protected override void UpdateGeometry() {
			var g = Node.Geometry as SCNBox ?? new SCNBox();
			var f = Frame;
			g.Length = (float)f.X;
			g.Width = (float)f.Y;
			g.Height = (float)f.Z;
		}
		protected override void UpdateMaterial() {
			var d = materials[PropertyIDs.body].Diffuse;
			var color = (UIColor)Colour;
			d.ContentColor = color;
			// The first child nub uses the darker blend and all other nubs use the base colour.
			var nubs = new[] { color, UIColor.FromCGColor(color.CGColor.ValueWithBlend(.15F, .15F, .15F, 0)) };
			
			d.ContentColor = color;
			foreach (var n in Node.ChildNodes) {
				n.Geometry.FirstMaterial.Diffuse.ContentColor = nubs[Convert.ToInt32(n == Node.ChildNodes[0])];
			}
		}
	}
}
