/*
 * Base type for time-dependent expressions. Each node reports Eval at a given time and the circuit
 * elements it refers to, and HasElements is true when any exist. A nested ParseEnvironment turns
 * source text into a flat token list in one pass at construction: each operator character becomes
 * its own token, and every other run of non-space characters becomes a primary token. It then
 * walks that list with CurrentToken, Next and IsValid. Token tells the two kinds apart by whether
 * Operator holds the null character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Circuit2.Elements;

using NGraphics;
using Circuit2.Utilities;
using CoreGraphics;

namespace Circuit2.Expressions {
    public abstract class Expression {

        string sourceText;
        public string SourceText { get { return sourceText; } private set { Common.Set (ref sourceText, value); } }

        /// <summary>
        /// Evaluate this expression at the given time.
        /// </summary>
        public abstract double Eval (double time);

        public abstract IEnumerable<CircuitElement> Elements { get; }

        /// <summary>
        /// Any stops at the first element found, so the whole sequence is not enumerated.
        /// </summary>
        public bool HasElements => Elements.Any ();

        /// <summary>
        /// Settable from outside but readable only inside this class.
        /// </summary>
        public Simulation Circuit { private get; set; }

        public string Title { get; }

        /// <summary>
        /// Given the input such as "1+2", parse it out as [1, '+', 2]
        /// </summary>
        private class Token {
            private char op;
            public char Operator { get { return op; } private set { Common.Set (ref op, value); } }

            string primaryText;
            public string PrimaryText { get { return primaryText; } private set { Common.Set (ref primaryText, value); } }

            public bool IsOperator {
                get {
                    // A token built from text leaves Operator at its default '\0', so that value
                    // marks a primary.
                    return Operator != '\0';
                }
            }

            public bool IsPrimary {
                get {
                    return !IsOperator;
                }
            }

            static readonly char[] SingleCharTokens = new [] { '*', '/', '+', '-', '(', ')', ',', '[', ']' };
            static readonly char[] DigitChars;
            static readonly char[] FloatChars;

            static Token ()
            {
                DigitChars = "0123456789".ToCharArray ();
                FloatChars = "0123456789eE.".ToCharArray ();
            }

            public Token (char op)
            {
                this.Operator = op;
            }

            public Token (string primaryText)
            {
                this.PrimaryText = primaryText;
            }
        }

        /// <summary>
        /// Tokenizer state for one expression string; the constructor fills the token list and the
        /// cursor then moves forward one token at a time.
        /// </summary>
        private class ParseEnvironment {
            public readonly char DecimalSeparator;
            private IFormatProvider format;
            public IFormatProvider Format { get { return format; } private set { Common.Set (ref format, value); } }

            /// <summary>
            /// Once IsValid is false, _pos indexes past the list and the List indexer throws.
            /// </summary>
            public Token CurrentToken => _tokens [_pos];

            public void Next ()
            {
                _pos++;
                // Stepping onto the end position is allowed and makes IsValid false; only a
                // further step throws.
                if (_pos > _tokens.Count) {
                    throw new Exception ("attempting to pull past end of expression");
                }
            }

            public bool IsValid => _pos < _tokens.Count;

            char _chNegative;
            char _chPositive;

            int _pos;
            List<Token> _tokens;
            List<CircuitElement> _elms;

            /// <summary>
            /// Format and elms are only stored here, and tokenizing uses neither of them.
            /// </summary>
            public ParseEnvironment (string expression, IFormatProvider format, List<CircuitElement> elms)
            {
                Format = format;
                _elms = elms;
                var info = new ExpressionDecimalSeparator ();
                DecimalSeparator = info.DecimalSeparator;
                // Only the first character of each sign string is kept.
                _chNegative = info.Negative.ToCharArray () [0];
                _chPositive = info.Positive.ToCharArray () [0];

                // read all tokens down

                _tokens = new List<Token> ();

                // The same nine characters as SingleCharTokens, and each becomes a one-character
                // operator token.
                var operators = "*/+-(),[]";
                var pos = 0;

                while (pos < expression.Length) {
                    var ch = expression [pos];
                    // Whitespace only separates tokens and is dropped.
                    if (char.IsWhiteSpace (ch)) {
                        pos++;
                    } else if (operators.IndexOf (ch) >= 0) {
                        _tokens.Add (new Token (ch));
                        pos++;
                    } else {
                        var start = pos;
                        // A primary runs until whitespace or an operator, so "sin(t)*2" yields
                        // "sin", '(', "t", ')', '*', "2".
                        while (pos < expression.Length && !char.IsWhiteSpace (expression [pos]) && operators.IndexOf (expression [pos]) < 0) {
                            pos++;
                        }
                        _tokens.Add (new Token (expression.Substring (start, pos - start)));
                    }
                }

                // Reading starts at the first token; an empty or all-space input gives no tokens,
                // so IsValid is false at once.
                _pos = 0;
            }
        }

        protected Expression ()
        {
        }
    }
}
