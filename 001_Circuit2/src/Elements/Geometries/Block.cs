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
			Block.SetNub(PartNode, rows - 1, cols - 1);
			SetPorts();
		}

		int rows = 4, cols = 4, height = 1;
		const double NubMM = 8;
		static readonly SCNGeometry sharedNub;

		static Block() {
			// k scales the cylinder's segment counts. The shared element data keeps the primitive
			// count of the finer mesh it was built from.
			int k = (int)Math.Ceiling(NubMM * MainViewController.NubRadialSegments * Math.Sqrt(2 * Math.PI) /
				MainViewController.NubHeightSegments / NubMM);
			var nubGeom = new SCNCylinder { Radius = (nfloat)(NubMM / 2), Height = (nfloat)NubMM, RadialSegmentCount = (int)Math.Round(NubMM * k / Math.Sqrt(2 * Math.PI)),
				HeightSegmentCount = (int)Math.Round(NubMM * k) };
			sharedNub = SCNGeometry.Create(nubGeom.GeometrySources, nubGeom.GeometryElements.Select(el =>
				SCNGeometryElement.FromData(el.Data, el.PrimitiveType, el.PrimitiveCount, el.BytesPerIndex)).ToArray());
		}
		
		[Circuit2.Utilities.Inspector(Min = 1, Max = 100)]
		public int Rows {
			get => rows;
			set {
				// A value of 4 is always applied, even when it is unchanged, so the default grid
				// still rebuilds.
				if (rows != 4 && value == rows)
					return;
				rows = value;
				UpdateGeometryAndMaterial();
				// Geometry is updated first, then the nubs are rebuilt for the new grid, then the
				// ports.
				Block.SetNub(PartNode, rows - 1, cols - 1);
				SetPorts();
			}
		}

		[Circuit2.Utilities.Inspector(Min = 1, Max = 100)]
		public int Columns {
			get => cols;
			set {
				if (value == cols)
					return;
				cols = value;
				UpdateGeometryAndMaterial();
				Block.SetNub(PartNode, rows - 1, cols - 1);
				SetPorts();
			}
		}

		[Circuit2.Utilities.Inspector(Min = 1, Max = 100)]
		public int Height {
			get => height;
			set {
				height = value;
				UpdateGeometryAndMaterial();
			}
		}

		public override void Mutate(Random random) {
		}

		protected override void UpdateGeometry() {
			var g = PartNode.Geometry as SCNBox ?? new SCNBox();
			var f = Frame;
			g.Length = (float)f.X;
			g.Width = (float)f.Y;
			g.Height = (float)f.Z;
			g.FirstMaterial = materials[PropertyIDs.body];
			PartNode.Geometry = g;
		}

		/// <summary>
		/// The block is rows by columns of nubs a nub apart, and its height in plates.
		/// </summary>
		protected override ElementFrame Frame => new ElementFrame(rows * NubMM, cols * NubMM, height * NubMM * 1.2);

		/// <summary>
		/// A nub on the block's top for each row and column up to the ones given.
		/// </summary>
		static void SetNub(SCNNode block, int maxRow, int maxCol) {
			foreach (var n in block.ChildNodes)
				n.RemoveFromParentNode();
			for (var r = 0; r <= maxRow; r++)
				for (var c = 0; c <= maxCol; c++) {
					var nub = SCNNode.FromGeometry(sharedNub.Copy());
					nub.Geometry.FirstMaterial = new SCNMaterial();
					nub.Position = new SCNVector3((float)((c - maxCol / 2.0) * NubMM), 0, (float)((r - maxRow / 2.0) * NubMM));
					block.AddChildNode(nub);
				}
		}

		/// <summary>
		/// A port on each nub, where another block sticks.
		/// </summary>
		void SetPorts() {
			SetPorts(PartNode.ChildNodes.Select(n => new Port(n.Position.X, n.Position.Y + NubMM / 2, n.Position.Z)).ToArray());
		}
		protected override void UpdateMaterial() {
			var d = materials[PropertyIDs.body].Diffuse;
			var color = (UIColor)Color;
			d.ContentColor = color;
			// The first child nub uses the darker blend and all other nubs use the base colour.
			var nubs = new[] { color, UIColor.FromCGColor(color.CGColor.ValueWithBlend(.15F, .15F, .15F, 0)) };
			
			d.ContentColor = color;
			foreach (var n in PartNode.ChildNodes) {
				n.Geometry.FirstMaterial.Diffuse.ContentColor = nubs[Convert.ToInt32(n == PartNode.ChildNodes[0])];
			}
		}
	}
}
