using UIKit;

namespace Circuit2.UI
{
	/// <summary>
	/// The colours and feedback the app's controls share.
	/// </summary>
	public static class Appearance
	{
		public static readonly UIColor FunctionalBackgroundColor = UIColor.FromRGB(242, 242, 247);
		public static readonly UIColor TransparentColor = UIColor.Clear;

		public static readonly UIImpactFeedbackGenerator HeavyImpact = new UIImpactFeedbackGenerator(UIImpactFeedbackStyle.Heavy);

		/// <summary>
		/// Gives the controls the app's tint before the editor's first screen shows.
		/// </summary>
		public static void ApplyStatic()
		{
			UISwitch.Appearance.OnTintColor = Views.AppDelegate.TintColor;
			HeavyImpact.Prepare();
		}
	}
}
