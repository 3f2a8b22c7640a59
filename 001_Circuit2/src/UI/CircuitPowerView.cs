/*
 * Shows a circuit's power draw and estimated remaining time in two white labels over a translucent
 * black backdrop. Start puts a 60-per-second timer on the main run loop. Its ticks sample the
 * assigned circuit every fourth tick and publish averages every sixtieth, so the labels change
 * about once a second. Circuit must be set before Start, and Stop only follows Start.
 */
using Circuit2.Elements;
using CoreGraphics;
using Foundation;
using UIKit;
using EasyLayout;

namespace Circuit2.UI
{
	public class CircuitPowerView : UIStackView
	{
		UILabel powerLabel, remainingTimeLabel;

		NSTimer timer;

		Elements.Circuit circuit;
		public Elements.Circuit Circuit
		{
			set => circuit = value;
		}

		public CircuitPowerView(CGRect frame)
			: base(frame)
		{
			var bkg = new UIView{BackgroundColor = new UIColor(0, 0.75f)};

			powerLabel = new UILabel{TextColor = UIColor.White};
			remainingTimeLabel = new UILabel{TextColor = UIColor.White};

			var textStackView = new UIStackView(new UIView[] {powerLabel, remainingTimeLabel}){Axis = UILayoutConstraintAxis.Horizontal};

			AddArrangedSubview(bkg);
			Layer.MasksToBounds = true;
			Axis = UILayoutConstraintAxis.Vertical;

			AddSubview(textStackView);

			this.ConstrainLayout(() =>
				bkg.Frame.Left == Frame.Left &&
				bkg.Frame.Right == Frame.Right &&
				bkg.Frame.Top == Frame.Top &&
				bkg.Frame.Bottom == Frame.Bottom &&

				textStackView.Frame.Left == Frame.Left &&
				textStackView.Frame.Right == Frame.Right &&
				textStackView.Frame.Top == Frame.Top &&
				textStackView.Frame.Bottom == Frame.Bottom
			);
		}

		public void Start()
		{
			timer = NSTimer.CreateRepeatingTimer(1 / 60.0, (t) => UpdateInfo());
			NSRunLoop.Main.AddTimer(timer, NSRunLoopMode.Common);
		}

		public void Stop()
		{
			timer.Invalidate();
			timer = null;
		}

		int updateCounter;
		double powerAcc;
		double remTimeAcc;

		void UpdateInfo()
		{
			// The test reads the count before incrementing, so samples fall on counts 0, 4, …, 56:
			// fifteen per sixty-tick window.
			if (updateCounter++ % 4 == 0)
			{
				powerAcc += circuit.Power;

				if(circuit.TotalEnergy >= 0)
				{
					remTimeAcc += circuit.TotalEnergy / (circuit.Power * 60);
				}
				else
				{
					remTimeAcc = double.NegativeInfinity;
				}
			}

			if(updateCounter % 60 == 0)
			{
				// Dividing by 15 averages those samples. Once a negative TotalEnergy sets the time
				// sum to negative infinity, it stays there through the division and shows as
				// plugged in.
				powerAcc /= 15.0;
				remTimeAcc /= 15.0;

				powerLabel.Text = $"Using {CircuitElement.PowerToString(powerAcc)}";

				if(remTimeAcc >= 0)
				{
					remainingTimeLabel.Text = $"{remTimeAcc / 60.0:00.00}h remaining";
				}
				else
				{
					remainingTimeLabel.Text = "(Plugged in)";
				}

				powerAcc = 0;
				remTimeAcc = 0;
			}
		}
	}
}
