/*
 * Edits a number with a text field above a 180-point dial. Dial drags drive the base edit session.
 * Each change is written as invariant-culture text, so the decimal separator is a period
 * regardless of the device locale.
 */
namespace Circuit2.UI
{
	public class DialEditor : InspectorEditorWithTextField
	{
		double committedValue;
		readonly DialView dial;

		public DialEditor (Utilities.EditInfo editInfo, double width) : base (editInfo, width, DefaultHeight + 180)
		{
			dial = new DialView (new CoreGraphics.CGRect (0, 0, width, 180));
			// Without min and max, the dial keeps its own defaults of 0 and 4.5.
			if (editInfo.HasMinMax) {
				dial.MinValue = editInfo.Min;
				dial.MaxValue = editInfo.Max;
			}
			dial.EditingBegan += (s, e) => BeginEditing ();
			dial.Edited += (s, e) => {
				EditInfo.EditString (dial.Value.ToString (System.Globalization.CultureInfo.InvariantCulture));
				ContinueEditing ();
			};
			dial.EditingEnded += (s, e) => EndEditing ();
			AddEditorView (dial);
			UpdateUI ();
		}

		protected override void UpdateUI ()
		{
			base.UpdateUI ();
			committedValue = System.Convert.ToDouble (EditInfo.Value);
			dial.Value = committedValue;
		}
	}
}
