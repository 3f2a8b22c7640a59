namespace Circuit2
{
    /// <summary>
    /// Text as one field of a comma-separated line.
    /// </summary>
    public static class Csv
    {
        /// <summary>
        /// A field holding a comma, a quote or a line break is quoted, its quotes doubled.
        /// </summary>
        public static string Serialize (string value)
        {
            if (value == null)
                return "";
            if (value.IndexOfAny (new[] { ',', '"', '\n', '\r' }) < 0)
                return value;
            return "\"" + value.Replace ("\"", "\"\"") + "\"";
        }
    }
}
