/*
 * Turns formula text into a tree of Expression nodes that can be evaluated at a simulation time
 * and written back out as text. Parse splits the text into tokens. ParseEnvironment then walks the
 * tokens by recursive descent, one method per precedence level, and builds FuncallExpression,
 * ConstExpression, TimeExpression, FunctionExpression and ElementValueExpression nodes. Eval runs
 * down the tree: each function node evaluates its own arguments, and element nodes read voltage,
 * current or power from their CircuitElm. Dump walks the same tree to text in the syntax Parse
 * reads, naming elements by their place in a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Circuit
{
	/// <summary>
	/// Base of every formula node. Subclasses supply Eval, the elements they read and their text
	/// form. Only the root node that Parse returns gets SourceText, so inner nodes keep a null
	/// SourceText and a null base Title.
	/// </summary>
	public abstract class Expression
	{
		/// <summary>
		/// Set by Parse to the whole text it was given. Nodes built directly leave it null.
		/// </summary>
		public string SourceText { [MethodImpl(MethodImplOptions.NoInlining)] private set; get; }

		[MethodImpl (MethodImplOptions.NoInlining)]
		public abstract double Eval (double time);

		/// <summary>
		/// True when the tree reads at least one circuit element. For a function call this looks
		/// through every argument, because FuncallExpression gathers its arguments' elements.
		/// </summary>
		public bool HasElements { [MethodImpl (MethodImplOptions.NoInlining)] get { return Elements.Any (); } }

		public abstract IEnumerable<CircuitElm> Elements { [MethodImpl (MethodImplOptions.NoInlining)] get; }

		public CirSim Circuit { [MethodImpl (MethodImplOptions.NoInlining)] get; }

		/// <summary>
		/// Defaults to the parsed text. ElementValueExpression replaces it with the element's
		/// description and the value's name.
		/// </summary>
		public virtual string Title { [MethodImpl (MethodImplOptions.NoInlining)] get { return SourceText; } }

		[MethodImpl (MethodImplOptions.NoInlining)]
		protected abstract string InternalDump (IFormatProvider provider, ScopeTrack[] tracks, List<CircuitElm> elms);

		[MethodImpl (MethodImplOptions.NoInlining)]
		protected Expression ()
		{
		}

		/// <summary>
		/// A shared empty array that Dump hands to InternalDump, so no track array is allocated per
		/// call.
		/// </summary>
		static readonly ScopeTrack[] noScopeTracks = new ScopeTrack[0];

		/// <summary>
		/// The expression as text that <see cref="Parse(string, IFormatProvider, List{CircuitElm})"/>
		/// reads back, with elements given by their place in elms.
		/// </summary>
		public string Dump (IFormatProvider provider, List<CircuitElm> elms) => InternalDump (provider, noScopeTracks, elms);

		/// <summary>
		/// Parses text into expr; expr is left null when the text is not an expression.
		/// </summary>
		public static bool Parse (string text, ref Expression expr)
		{
			// The invariant culture means a '.' decimal point. The empty element list means no
			// element can be found, so any #n or named reference makes this return false.
			expr = Parse (text, System.Globalization.CultureInfo.InvariantCulture, new List<CircuitElm> ());
			return expr != null;
		}

		/// <summary>
		/// Reads a formula: numbers (with SI prefixes such as 4.7k), t for the time, the builtin
		/// functions, + - * / ^ and parentheses, and element values as #n.v (voltage), #n.i
		/// (current) or #n.p (power) of element n of elms, or by the element's name. Returns null
		/// when the text is not a formula.
		/// </summary>
		public static Expression Parse (string text, IFormatProvider format, List<CircuitElm> elms)
		{
			// Blank text gives no tokens, so it is rejected before tokenizing.
			if (string.IsNullOrWhiteSpace (text))
				return null;
			try {
				var env = new ParseEnvironment (text, format, elms);
				var e = env.ParseSum ();
				// IsValid is true while tokens are left, so text with a tail the grammar does not
				// take is rejected. In "1 2", ParseSum stops after 1 with the token 2 still
				// unread, and the result is null.
				if (e == null || env.IsValid)
					return null;
				e.SourceText = text;
				return e;
			} catch (FormatException) {
				// Expect, ParsePrimary and ParseElementValue report bad input as FormatException,
				// and here it becomes a null result.
				return null;
			}
		}

		#region Parse

		#region Tokenizer

		/// <summary>
		/// One lexical unit: either a single-character operator (parentheses, + - * / ^ or the
		/// comma) or primary text, which is a number, a name, t or an element reference such as
		/// #2.v. The constructor that is used sets exactly one of IsOperator and IsPrimary.
		/// </summary>
		class Token
		{
			public char Operator { [MethodImpl (MethodImplOptions.NoInlining)] private set; get; }

			public string PrimaryText { [MethodImpl (MethodImplOptions.NoInlining)] private set; get; }

			public bool IsOperator { [MethodImpl (MethodImplOptions.NoInlining)] get; }

			public bool IsPrimary { [MethodImpl (MethodImplOptions.NoInlining)] get; }

			[MethodImpl (MethodImplOptions.NoInlining)]
			public Token (char op)
			{
				IsOperator = true;
				Operator = op;
			}

			[MethodImpl (MethodImplOptions.NoInlining)]
			public Token (string primaryText)
			{
				IsPrimary = true;
				PrimaryText = primaryText;
			}

			/// <summary>
			/// Splits text into single-character operator tokens and primaries: numbers, with
			/// their exponent and SI prefix, names, and commas between arguments.
			/// </summary>
			public static List<Token> Tokenize (string text, char decimalSeparator)
			{
				var tokens = new List<Token> ();
				int pos = 0;
				while (pos < text.Length) {
					char ch = text [pos];
					if (char.IsWhiteSpace (ch)) {
						pos++;
					} else if (Array.IndexOf (SingleCharTokens, ch) >= 0 || ch == ',') {
						tokens.Add (new Token (ch));
						pos++;
					} else if (Array.IndexOf (DigitChars, ch) >= 0 || ch == decimalSeparator) {
						// For "3-1" the minus follows a digit, so the loop stops and the tokens
						// are 3, -, 1. For "2e-3" the minus follows e and stays in the number.
						int start = pos++;
						while (pos < text.Length && (Array.IndexOf (FloatChars, text [pos]) >= 0 || text [pos] == decimalSeparator)) {
							// A sign belongs to the number only right after its exponent letter.
							if ((text [pos] == '-' || text [pos] == '+') && !(text [pos - 1] == 'e' || text [pos - 1] == 'E'))
								break;
							pos++;
						}
						// Letters right after the digits, such as the k in "4.7k", stay in the
						// number's text and are judged when the number is evaluated.
						while (pos < text.Length && char.IsLetter (text [pos]))
							pos++;
						tokens.Add (new Token (text.Substring (start, pos - start)));
					} else {
						// Anything else runs up to whitespace, an operator or a comma. A dot does
						// not end it, so "#2.v" and "R1.i" come out whole for ParseElementValue to
						// split.
						int start = pos;
						while (pos < text.Length && !char.IsWhiteSpace (text [pos]) && Array.IndexOf (SingleCharTokens, text [pos]) < 0 && text [pos] != ',')
							pos++;
						tokens.Add (new Token (text.Substring (start, pos - start)));
					}
				}
				return tokens;
			}

			static readonly char[] SingleCharTokens = new char[] { '(', ')', '+', '-', '*', '/', '^' };

			static readonly char[] DigitChars = new char[] { '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

			static readonly char[] FloatChars = new char[] { '-', '+', '.', 'e', 'E', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
		}

		#endregion

		#region Parser

		/// <summary>
		/// Holds the token list and a cursor for one parse. Each Parse method consumes tokens from
		/// _pos and leaves the cursor on the first token it did not use, so its caller checks what
		/// follows with IsOp. Precedence rises from ParseSum through ParseProduct and ParsePower to
		/// ParseUnary and ParsePrimary.
		/// </summary>
		class ParseEnvironment
		{
			public IFormatProvider Format { [MethodImpl (MethodImplOptions.NoInlining)] private set; get; }

			/// <summary>
			/// First character of the culture's decimal separator. The tokenizer uses it to find
			/// numbers, and ParsePrimary uses it to tell numbers from names.
			/// </summary>
			public readonly char DecimalSeparator;

			/// <summary>
			/// Signs taken from the culture. A unary minus or plus is recognised only when it
			/// equals one of these and the tokenizer produced it as an operator token.
			/// </summary>
			char _chNegative;
			char _chPositive;
			int _pos;

			List<Token> _tokens;

			/// <summary>
			/// Indexes without a bounds check, so callers test IsValid first, as IsOp and
			/// ParsePrimary do.
			/// </summary>
			public Token CurrentToken { [MethodImpl (MethodImplOptions.NoInlining)] get { return _tokens [_pos]; } }

			[MethodImpl (MethodImplOptions.NoInlining)]
			public void Next ()
			{
				_pos++;
			}

			public bool IsValid { [MethodImpl (MethodImplOptions.NoInlining)] get { return _pos < _tokens.Count; } }

			List<CircuitElm> _elms;

			[MethodImpl (MethodImplOptions.NoInlining)]
			public ParseEnvironment (string expression, IFormatProvider format, List<CircuitElm> elms)
			{
				// A null format falls back to the invariant culture.
				Format = format ?? System.Globalization.CultureInfo.InvariantCulture;
				var info = System.Globalization.NumberFormatInfo.GetInstance (Format);
				DecimalSeparator = info.NumberDecimalSeparator [0];
				_chNegative = info.NegativeSign [0];
				_chPositive = info.PositiveSign [0];
				// A null element list becomes an empty one, so references then fail with a
				// FormatException.
				_elms = elms ?? new List<CircuitElm> ();
				_tokens = Token.Tokenize (expression, DecimalSeparator);
				_pos = 0;
			}

			/// <summary>
			/// False once the tokens run out, which lets the operator loops below stop at the end
			/// of the text.
			/// </summary>
			bool IsOp (char op) => IsValid && CurrentToken.IsOperator && CurrentToken.Operator == op;

			void Expect (char op)
			{
				// A missing closing parenthesis or other expected operator aborts the parse, and
				// Parse turns this into null.
				if (!IsOp (op))
					throw new FormatException ("expected " + op);
				Next ();
			}

			/// <summary>
			/// Sums are left-associative. "8-3-2" builds Subtract(Subtract(8,3),2), which evaluates
			/// to 3, not 7.
			/// </summary>
			public Expression ParseSum ()
			{
				var e = ParseProduct ();
				while (IsOp ('+') || IsOp ('-')) {
					var f = CurrentToken.Operator == '+' ? ExpressionFunction.Add : ExpressionFunction.Subtract;
					Next ();
					e = new FuncallExpression (f, e, ParseProduct ());
				}
				return e;
			}

			/// <summary>
			/// Products build the same way: "8/4/2" gives (8/4)/2 = 1.
			/// </summary>
			Expression ParseProduct ()
			{
				var e = ParsePower ();
				while (IsOp ('*') || IsOp ('/')) {
					var f = CurrentToken.Operator == '*' ? ExpressionFunction.Multiply : ExpressionFunction.Divide;
					Next ();
					e = new FuncallExpression (f, e, ParsePower ());
				}
				return e;
			}

			/// <summary>
			/// Powers recurse on the right instead of looping, so they are right-associative:
			/// "2^3^2" is 2^(3^2) = 512. The left operand comes from ParseUnary, so "-2^2" is
			/// (-2)^2 = 4.
			/// </summary>
			Expression ParsePower ()
			{
				var e = ParseUnary ();
				if (IsOp ('^')) {
					Next ();
					// The ^ operator uses the same Pow function as pow(a,b), so Dump writes "2^3"
					// back as pow(2,3).
					e = new FuncallExpression (ExpressionFunction.Pow, e, ParsePower ());
				}
				return e;
			}

			Expression ParseUnary ()
			{
				// Each leading minus wraps what follows in Negate, so "--3" is 3. A leading plus
				// is simply skipped.
				if (IsOp (_chNegative)) {
					Next ();
					return new FuncallExpression (ExpressionFunction.Negate, ParseUnary ());
				}
				if (IsOp (_chPositive)) {
					Next ();
					return ParseUnary ();
				}
				return ParsePrimary ();
			}

			/// <summary>
			/// Tries in turn a parenthesised sum, a number, the time t, a builtin function and last
			/// an element reference. A name equal to t or to a builtin function therefore never
			/// refers to an element.
			/// </summary>
			Expression ParsePrimary ()
			{
				if (!IsValid)
					throw new FormatException ("unexpected end");
				if (IsOp ('(')) {
					Next ();
					var e = ParseSum ();
					Expect (')');
					return e;
				}
				// A stray operator here is an error, such as the second * in "2**3" or a leading
				// ')'.
				if (CurrentToken.IsOperator)
					throw new FormatException ("unexpected " + CurrentToken.Operator);
				var text = CurrentToken.PrimaryText;
				Next ();
				// Text starting with a digit or the separator is a number, and its suffix letters
				// go with it to Evaluator. A failed result becomes a FormatException.
				if (char.IsDigit (text [0]) || text [0] == DecimalSeparator) {
					var r = new Evaluator (Format).Evaluate (text);
					if (!r.Success)
						throw new FormatException ("bad number " + text);
					return new ConstExpression (r.Value);
				}
				if (text == "t")
					return new TimeExpression ();
				// Names are matched exactly, in BuiltinFunctions order.
				var fun = ExpressionFunction.BuiltinFunctions.FirstOrDefault (f => f.Name == text);
				if (fun != null) {
					// A function name with no parenthesis after it stands for that function of
					// time: "sin" alone evaluates as sin(t).
					if (!IsOp ('('))
						return new FunctionExpression (fun);
					Next ();
					// Each argument is a full sum, so "max(1+2,t)" has two arguments.
					var args = new List<Expression> { ParseSum () };
					while (IsOp (',')) {
						Next ();
						args.Add (ParseSum ());
					}
					Expect (')');
					return new FuncallExpression (fun, args.ToArray ());
				}
				return ParseElementValue (text);
			}

			/// <summary>
			/// An element's value: "#n" or a name, then ".v", ".i" or ".p".
			/// </summary>
			Expression ParseElementValue (string text)
			{
				// The last dot splits the reference from the value kind. "#2.i" gives the name
				// "#2" and the kind "i" (index 1). With no dot the kind is "v", so "R1" alone
				// means R1's voltage.
				int dot = text.LastIndexOf ('.');
				string name = dot < 0 ? text : text.Substring (0, dot);
				string kind = dot < 0 ? "v" : text.Substring (dot + 1);
				int index = Array.IndexOf (ElementValueExpression.ValueNames, kind);
				CircuitElm elm = null;
				// #n picks element n of the list. An n that is not a valid index falls through to
				// a name lookup for an element named exactly as written.
				if (name.StartsWith ("#") && int.TryParse (name.Substring (1), out var n) && n >= 0 && n < _elms.Count)
					elm = _elms [n];
				else
					elm = _elms.FirstOrDefault (e => e.Name == name);
				// An unknown element, or a kind other than v, i or p, rejects the whole formula.
				if (elm == null || index < 0)
					throw new FormatException ("unknown name " + text);
				return new ElementValueExpression (elm, index);
			}
		}

		#endregion

		#endregion
	}

	/// <summary>
	/// A builtin function named without arguments. It applies itself to the current time and dumps
	/// as its bare name, which ParsePrimary reads back the same way.
	/// </summary>
	public class FunctionExpression: Expression
	{
		[MethodImpl (MethodImplOptions.NoInlining)]
		public FunctionExpression (ExpressionFunction fun)
		{
			Function = fun;
		}

		public ExpressionFunction Function { [MethodImpl (MethodImplOptions.NoInlining)] private set; get; }

		/// <summary>
		/// A function on its own takes the time as its argument.
		/// </summary>
		public override double Eval (double time) => Function.Eval (new Expression [] { new ConstExpression (time) }, time);

		protected override string InternalDump (IFormatProvider provider, ScopeTrack[] tracks, List<CircuitElm> elms) => Function.Name;

		public override IEnumerable<CircuitElm> Elements {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { yield break; }
		}
	}

	/// <summary>
	/// The variable t. It evaluates to the time passed to Eval and reads no elements.
	/// </summary>
	public class TimeExpression: Expression
	{
		public override IEnumerable<CircuitElm> Elements {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { yield break; }
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public TimeExpression ()
		{
		}

		public override double Eval (double time) => time;

		protected override string InternalDump (IFormatProvider provider, ScopeTrack[] tracks, List<CircuitElm> elms) => "t";
	}

	/// <summary>
	/// A function on one or two arguments. 
	/// </summary>
	public class ExpressionFunction
	{
		/// <summary>
		/// Used both to find a builtin by name while parsing and, for named calls and binary
		/// operators, to write the node back out.
		/// </summary>
		public string Name;
		/// <summary>
		/// IsUnop and IsBinop choose how FuncallExpression dumps a call: prefix minus, infix in
		/// parentheses, or name(args) when neither is set.
		/// </summary>
		public bool IsUnop;
		public bool IsBinop;
		/// <summary>
		/// Receives the argument nodes unevaluated, along with the time, so each function evaluates
		/// only the arguments it reads.
		/// </summary>
		public Func<Expression[], double, double> Eval;

		public static readonly ExpressionFunction Abs = new ExpressionFunction {
			Name = "abs",
			Eval = (args, t) => Math.Abs (args[0].Eval (t))
		};
		public static readonly ExpressionFunction Acos = new ExpressionFunction {
			Name = "acos",
			Eval = (args, t) => Math.Acos (args[0].Eval (t))
		};
		public static readonly ExpressionFunction Asin = new ExpressionFunction {
			Name = "asin",
			Eval = (args, t) => Math.Asin (args[0].Eval (t))
		};
		public static readonly ExpressionFunction Atan2 = new ExpressionFunction {
			Name = "atan2",
			Eval = (args, t) => Math.Atan2 (args[0].Eval (t), args[1].Eval (t))
		};
		public static readonly ExpressionFunction Cos = new ExpressionFunction {
			Name = "cos",
			Eval = (args, t) => Math.Cos (args[0].Eval (t))
		};
		public static readonly ExpressionFunction Cosh = new ExpressionFunction {
			Name = "cosh",
			Eval = (args, t) => Math.Cosh (args[0].Eval (t))
		};
		public static readonly ExpressionFunction Exp = new ExpressionFunction {
			Name = "exp",
			Eval = (args, t) => Math.Exp (args[0].Eval (t))
		};
		public static readonly ExpressionFunction Log = new ExpressionFunction {
			Name = "log",
			Eval = (args, t) => Math.Log (args[0].Eval (t))
		};
		public static readonly ExpressionFunction Max = new ExpressionFunction {
			Name = "max",
			Eval = (args, t) => Math.Max (args[0].Eval (t), args[1].Eval (t))
		};
		public static readonly ExpressionFunction Min = new ExpressionFunction {
			Name = "min",
			Eval = (args, t) => Math.Min (args[0].Eval (t), args[1].Eval (t))
		};
		public static readonly ExpressionFunction Pow = new ExpressionFunction {
			Name = "pow",
			Eval = (args, t) => Math.Pow (args[0].Eval (t), args[1].Eval (t))
		};
		public static readonly ExpressionFunction Sign = new ExpressionFunction {
			Name = "sign",
			Eval = (args, t) => Math.Sign (args[0].Eval (t))
		};
		public static readonly ExpressionFunction Sin = new ExpressionFunction {
			Name = "sin",
			Eval = (args, t) => Math.Sin (args[0].Eval (t))
		};
		public static readonly ExpressionFunction Sinh = new ExpressionFunction {
			Name = "sinh",
			Eval = (args, t) => Math.Sinh (args[0].Eval (t))
		};
		public static readonly ExpressionFunction Sqrt = new ExpressionFunction {
			Name = "sqrt",
			Eval = (args, t) => Math.Sqrt (args[0].Eval (t))
		};
		public static readonly ExpressionFunction Tan = new ExpressionFunction {
			Name = "tan",
			Eval = (args, t) => Math.Tan (args[0].Eval (t))
		};
		public static readonly ExpressionFunction Tanh = new ExpressionFunction {
			Name = "tanh",
			Eval = (args, t) => Math.Tanh (args[0].Eval (t))
		};

		/// <summary>
		/// The arithmetic operators are not in BuiltinFunctions, so they come only from operator
		/// tokens, never from a name.
		/// </summary>
		public static readonly ExpressionFunction Add = new ExpressionFunction {
			Name = "+",
			IsBinop = true,
			Eval = (args, t) => args[0].Eval (t) + args[1].Eval (t)
		};
		public static readonly ExpressionFunction Subtract = new ExpressionFunction {
			Name = "-",
			IsBinop = true,
			Eval = (args, t) => args[0].Eval (t) - args[1].Eval (t)
		};
		public static readonly ExpressionFunction Multiply = new ExpressionFunction {
			Name = "*",
			IsBinop = true,
			Eval = (args, t) => args[0].Eval (t) * args[1].Eval (t)
		};
		public static readonly ExpressionFunction Divide = new ExpressionFunction {
			Name = "/",
			IsBinop = true,
			Eval = (args, t) => args[0].Eval (t) / args[1].Eval (t)
		};

		/// <summary>
		/// The name "_" is not written out, because Dump prints unary calls with "-". Negate is not
		/// a builtin either, so a formula cannot name it.
		/// </summary>
		public static readonly ExpressionFunction Negate = new ExpressionFunction {
			Name = "_",
			IsUnop = true,
			Eval = (args, t) => -args[0].Eval (t)
		};

		/// <summary>
		/// The functions a formula may call by name. This is an iterator, so each lookup walks it
		/// anew.
		/// </summary>
		public static IEnumerable<ExpressionFunction> BuiltinFunctions {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get {
				yield return Abs;
				yield return Acos;
				yield return Asin;
				yield return Atan2;
				yield return Cos;
				yield return Cosh;
				yield return Exp;
				yield return Log;
				yield return Max;
				yield return Min;
				yield return Pow;
				yield return Sign;
				yield return Sin;
				yield return Sinh;
				yield return Sqrt;
				yield return Tan;
				yield return Tanh;
			}
		}
	}

	/// <summary>
	/// A function applied to argument nodes; every operator as well as every named call becomes
	/// this node. Its elements are those of all its arguments, in argument order.
	/// </summary>
	public class FuncallExpression: Expression
	{
		private readonly ExpressionFunction _fun;
		private readonly Expression[] _args;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public FuncallExpression (ExpressionFunction fun, params Expression[] args)
		{
			_fun = fun;
			_args = args;
		}

		public override IEnumerable<CircuitElm> Elements {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { return _args.SelectMany (a => a.Elements); }
		}

		public override double Eval (double time) => _fun.Eval (_args, time);

		protected override string InternalDump (IFormatProvider provider, ScopeTrack[] tracks, List<CircuitElm> elms)
		{
			var args = _args.Select (a => a.Dump (provider, elms)).ToArray ();
			if (_fun.IsBinop)
				return "(" + args [0] + _fun.Name + args [1] + ")";
			if (_fun.IsUnop)
				return "-" + args [0];
			// Builtins such as pow and max take call form, with commas between the arguments.
			return _fun.Name + "(" + string.Join (",", args) + ")";
		}
	}

	public class ConstExpression: Expression
	{
		private readonly double _value;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public ConstExpression (double val)
		{
			_value = val;
		}

		public override double Eval (double time) => _value;

		/// <summary>
		/// The round-trip "R" format keeps every digit of the double and uses the provider's
		/// decimal separator. The parser reads that separator back when it is given the same
		/// format.
		/// </summary>
		protected override string InternalDump (IFormatProvider provider, ScopeTrack[] tracks, List<CircuitElm> elms) => _value.ToString ("R", provider);

		public override IEnumerable<CircuitElm> Elements {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { yield break; }
		}
	}

	/// <summary>
	/// Reads one live value of a circuit element each time it is evaluated. The time argument is
	/// not used.
	/// </summary>
	public class ElementValueExpression: Expression
	{
		public readonly CircuitElm Element;
		/// <summary>
		/// Position in ValueNames: 0 is voltage, 1 is current, 2 is power.
		/// </summary>
		public readonly int ValueIndex;

		/// <summary>
		/// Cached title parts, refreshed on each Title read while the element belongs to a CirSim.
		/// </summary>
		string _titleName;
		string _title;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public ElementValueExpression (CircuitElm elm, int index)
		{
			Element = elm;
			ValueIndex = index;
		}

		/// <summary>
		/// The values an element offers, by ValueIndex: its voltage, current and power.
		/// </summary>
		public static readonly string[] ValueNames = { "v", "i", "p" };

		public override double Eval (double time)
		{
			// Any index other than 0 or 1 reads power.
			switch (ValueIndex) {
			case 0: return Element.getVoltageDiff ();
			case 1: return Element.getCurrent ();
			default: return Element.getPower ();
			}
		}

		/// <summary>
		/// Elements are written by their position in elms; for example, element 3's current is
		/// "#3.i". Parsing needs the same list in the same order to find the element again.
		/// </summary>
		protected override string InternalDump (IFormatProvider provider, ScopeTrack[] tracks, List<CircuitElm> elms) => "#" + elms.IndexOf (Element) + "." + ValueNames [ValueIndex];

		/// <summary>
		/// Rebuilt on every read, so changes to the element's description show at once. It stays
		/// null until the element has been seen in a CirSim.
		/// </summary>
		public override string Title {
			get {
				UpdateTitle ();
				return _title;
			}
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		void UpdateTitle ()
		{
			// Only elements owned by a CirSim get a title; others leave the cached
			// title unchanged.
			if (Element.Circuit is CirSim) {
				var e = Element;
				// ElementAtOrDefault yields null if ValueIndex is past the element's edit entries.
				var i = e.EditInfos.ElementAtOrDefault (ValueIndex);

				// An edit entry gives its title; otherwise the value's name is looked
				// up as a translation key ending ".title".
				if (i != null) {
					_titleName = i.Title;
				}
				else {
					_titleName = Strings.Localize (ValueNames [ValueIndex] + ".title");
				}

				// The title joins the element's description and the value's name with a space.
				_title = Element.LocalizedDescriptionText + " " + _titleName;
			}
		}

		public override IEnumerable<CircuitElm> Elements {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get {
				// A null element contributes nothing, so HasElements is false for such a node.
				if (Element != null)
					yield return Element;
			}
		}
	}
}
