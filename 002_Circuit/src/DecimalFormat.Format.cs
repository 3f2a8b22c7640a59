using System.Globalization;

namespace Circuit {
    public partial class DecimalFormat {
        /// <summary>
        /// Formats with the pattern the digit limits built, in the invariant culture: 1234.5 with two
        /// fraction digits gives "1,234.5".
        /// </summary>
        public override string format (double value) {
            return value.ToString (_format, CultureInfo.InvariantCulture);
        }
    }
}
