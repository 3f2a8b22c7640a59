/*
 * Ground surfaces a scene can show, from wood to sand.
 */
using CoreGraphics;
using NGraphics;
using OpenTK;
using OpenTK.Graphics;
using SceneKit;

namespace Circuit2.Model
{
	public enum SurfaceType
	{
		Wood,
		Solid,
		Checker,
		Grid,
		Sand,
	}
}
