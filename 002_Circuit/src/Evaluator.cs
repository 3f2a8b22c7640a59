using System;
using System.Reflection.Emit;

namespace Circuit
{
    /// <summary>
    /// Quick and dirty evaluator to support parsing strings to doubles
    /// </summary>
    /// <remarks>
    /// This is a stop-gap measure to allow user to input values with metric suffixes (KMG) in the editor.
    /// </remarks>
    public class Evaluator
    {
        /// <summary>
        /// Ordered from largest to smallest scale so the first entry whose scale fits a value picks
        /// its prefix. For example, 4700 lands on "k".
        /// </summary>
        public static readonly ValScale[] Scales = { 
                                           new ValScale(1e12, "T"), 
                                           new ValScale(1e9, "G"), 
                                           new ValScale(1e6, "M"),
                                           new ValScale(1e3, "k"), 
                                           new ValScale(1, ""),
                                           new ValScale(1e-03, "m"), 
                                           new ValScale(1e-06, "u"), 
                                           new ValScale(1e-09, "n"),
                                           new ValScale(1e-12, "p"), 
                                           new ValScale(1e-15, "f")
                                       };
        /// <summary>
        /// Each comma before the decimal point divides by 1000, so 4700 with "0,.##k" prints "4.7k"
        /// and 2.5e6 with "0,,.##M" prints "2.5M".
        /// </summary>
        static string[] _zeroPrecisionFormats = { "0,,,,.##T", "0,,,.##G", "0,,.##M", "0,.##k", "0.##", "0.##m", "0.##u", "0.##n", "0.##p", "0.##f" };
        /// <summary>
        /// Same layout with a third decimal: 4567 prints as "4.567k" here and "4.57k" above.
        /// </summary>
        static string[] _precisionFormats = { "0,,,,.###T", "0,,,.###G", "0,,.###M", "0,.###k", "0.###", "0.###m", "0.###u", "0.###n", "0.###p", "0.###f" };
        IFormatProvider _format;

        /// <summary>
        /// Initializes a new instance of the <see cref="Evaluator"/> class.
        /// </summary>
        public Evaluator()
            : this(System.Globalization.CultureInfo.CurrentCulture)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Evaluator" /> class.
        /// </summary>
        /// <param name="format">The format.</param>
        public Evaluator(IFormatProvider format)
        {
            _format = format;
        }

        /// <summary>
        /// Encapsulates the result of an evaluation
        /// </summary>
        public class Result
        {
            /// <summary>
            /// Shared instance, so callers can test for failure by reference or by Success.
            /// </summary>
            public static Result Failure = new Result();

            public double Value { get; private set; }

            public bool Success { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="Result"/> class.
            /// </summary>
            public Result()
            {
                Success = false;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Result"/> class.
            /// </summary>
            /// <param name="v">The v.</param>
            public Result(double v)
            {
                Value = v;
                Success = true;
            }
        }

        public class ValScale
        {
            public readonly double Scale;
            public readonly string Prefix;

            /// <summary>
            /// Initializes a new instance of the <see cref="ValScale"/> class.
            /// </summary>
            /// <param name="s">The s.</param>
            /// <param name="p">The p.</param>
            public ValScale(double s, string p)
            {
                Scale = s;
                Prefix = p;
            }
        }

        /// <summary>
        /// Reads a number with an optional SI prefix and unit: "4.7k" gives 4700, "10 uF" gives
        /// 1e-5, "2.2M" gives 2.2e6. A prefix of "m" is milli; "M" is mega.
        /// </summary>
        public Result Evaluate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Result.Failure;
            var s = text.Trim();
            int end = 0;
            while (end < s.Length && (char.IsDigit(s[end]) || s[end] == '.' || s[end] == ',' || s[end] == '-' || s[end] == '+' ||
                   ((s[end] == 'e' || s[end] == 'E') && end > 0 && end + 1 < s.Length && (char.IsDigit(s[end + 1]) || s[end + 1] == '-' || s[end + 1] == '+'))))
                end++;
            if (!double.TryParse(s.Substring(0, end), System.Globalization.NumberStyles.Float, _format, out var v))
                return Result.Failure;
            var rest = s.Substring(end).Trim();
            if (rest.Length > 0)
            {
                var prefix = rest[0] == 'µ' ? "u" : rest.Substring(0, 1);
                foreach (var scale in Scales)
                {
                    if (scale.Prefix.Length > 0 && scale.Prefix == prefix)
                    {
                        v *= scale.Scale;
                        break;
                    }
                }
            }
            return new Result(v);
        }
    }
}
