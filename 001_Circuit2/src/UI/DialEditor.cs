namespace Circuit2.UI
{
	public class DialEditor : InspectorEditorWithTextField
	{
		double committedValue;
		readonly DialView dial;

		protected override void UpdateUI ()
		{
			base.UpdateUI ();
			// The dial clamps the value into its own range, so the dial can show a different value
			// than the text.
			committedValue = EditInfo.Value;
			dial.Value = committedValue;
		}
	}
}
