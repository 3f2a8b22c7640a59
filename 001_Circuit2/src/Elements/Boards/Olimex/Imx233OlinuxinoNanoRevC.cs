/*
 * Board element with an empty constructor; EagleBoard supplies all of its behaviour.
 */
using Circuit2.Utilities;
using SceneKit;
using UIKit;

namespace Circuit2.Elements.Boards.Olimex
{
	public class Imx233OlinuxinoNanoRevC : EagleBoard
	{
		public Imx233OlinuxinoNanoRevC ()
		{
		}
	}
}
