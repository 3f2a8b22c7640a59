/*
 * Keeps a .NET custom numeric format string in step with the fraction digit limits: each setter
 * stores its limit and rebuilds the string. Grouping stays in the pattern, since setGroupingUsed
 * ignores its argument.
 */
namespace Circuit {
    public partial class DecimalFormat : NumberFormat {
        int _maximumFractionDigits;
        int _minimumFractionDigits;
        string _format;

        public DecimalFormat () {
            RebuildFormat ();
        }

        void RebuildFormat () {
            var intPart = "#,##0";
            // With no fraction digits allowed, the pattern has no decimal point at all.
            if (_maximumFractionDigits == 0) {
                _format = intPart;
            }
            else {
                // Required zeros come first, then optional places. For example, minimum 1 and
                // maximum 3 give "#,##0.0##".
                var decPart = new string ('0', _minimumFractionDigits) + new string ('#', _maximumFractionDigits - _minimumFractionDigits);
                _format = intPart + "." + decPart;
            }
        }


        public override void setMaximumFractionDigits (int n) {
            _maximumFractionDigits = n;
            RebuildFormat ();
        }

        public override void setMinimumFractionDigits (int n) {
            _minimumFractionDigits = n;
            RebuildFormat ();
        }

        public override void setGroupingUsed (bool g) {
            
        }
    }
}
