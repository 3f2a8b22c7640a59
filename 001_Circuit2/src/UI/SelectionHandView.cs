using System;
using CoreGraphics;
using UIKit;

namespace Circuit2.UI
{
	/// <summary>
	/// Shows over the selected parts: the button that runs and stops the circuit's simulation,
	/// and hints of what a touch does (a tap on the selection opens its inspector, the button
	/// simulates).
	/// </summary>
	public class SelectionHandView : UIView
	{
		readonly UIButton simButton = UIButton.FromType (UIButtonType.System);
		readonly UILabel inspectorHint = new UILabel { Text = "Tap again to inspect", Hidden = true, TextAlignment = UITextAlignment.Center };
		readonly UILabel simHint = new UILabel { Text = "Run to simulate the circuit", Hidden = true, TextAlignment = UITextAlignment.Center };

		public SelectionHandView () : base (new CGRect (0, 0, 220, 90))
		{
			Hidden = true;
			simButton.Frame = new CGRect (70, 0, 80, 30);
			inspectorHint.Frame = new CGRect (0, 30, 220, 30);
			simHint.Frame = new CGRect (0, 60, 220, 30);
			simButton.TouchUpInside += HandleSimButton;
			AddSubviews (simButton, inspectorHint, simHint);
			UpdateSimButton ();
		}

		public SceneController SceneController { get; set; }

		public bool IsInspectorHintVisible {
			get => !inspectorHint.Hidden;
			set => inspectorHint.Hidden = !value;
		}

		public bool IsSimHintVisible {
			get => !simHint.Hidden;
			set => simHint.Hidden = !value;
		}

		void HandleSimButton (object sender, EventArgs e)
		{
			var circuit = SceneController?.EditorViewController?.Circuit;
			if (circuit == null)
				return;
			circuit.IsSimulating = !circuit.IsSimulating;
			IsSimHintVisible = false;
		}

		public void UpdateSimButton ()
		{
			var simulating = SceneController?.EditorViewController?.Circuit?.IsSimulating ?? false;
			simButton.SetTitle (simulating ? "Stop" : "Run", UIControlState.Normal);
		}
	}
}
