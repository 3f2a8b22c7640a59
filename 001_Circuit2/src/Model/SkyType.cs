/*
 * Sky backgrounds a scene can use, numbered from 0 in order.
 */
using CoreGraphics;
using Foundation;
using NGraphics;
using SceneKit;

namespace Circuit2.Model
{
	public enum SkyType
	{
		Workshop,
		Solid,
		Sky,
		WildernessLabs,
		Studio,
	}
}
