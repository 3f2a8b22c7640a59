namespace Circuit2.UI
{
    /// <summary>
    /// Reads a value's text against an example of its widest form.
    /// </summary>
    public class StringInterpretter
    {
        readonly string text;
        readonly string example;

        public StringInterpretter (string text, string example)
        {
            this.text = text ?? "";
            this.example = example ?? "";
        }

        /// <summary>
        /// The text, padded at its start to the example's width.
        /// </summary>
        public string ToPlainString () => text.PadLeft (example.Length);
    }
}
