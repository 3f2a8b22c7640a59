using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CirSimLib;
using SDC;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Circuit
{
	/// <summary>
	/// Base of the parsed formula tree; Eval gives the value at a simulation time, Elements lists
	/// the circuit elements the formula reads.
	/// </summary>
	public abstract class Expression
	{
		public string SourceText { [MethodImpl(MethodImplOptions.NoInlining)] private set; get; }

		[MethodImpl (MethodImplOptions.NoInlining)]
		public abstract double Eval (double time);

		public bool HasElements { [MethodImpl (MethodImplOptions.NoInlining)] get; }

		public abstract IEnumerable<CircuitElm> Elements { [MethodImpl (MethodImplOptions.NoInlining)] get; }

		public CirSim Circuit { [MethodImpl (MethodImplOptions.NoInlining)] get; }

		public string Title { [MethodImpl (MethodImplOptions.NoInlining)] get; }

		[MethodImpl (MethodImplOptions.NoInlining)]
		protected abstract string InternalDump (IFormatProvider provider, ScopeTrack[] tracks, List<CircuitElm> elms);

		[MethodImpl (MethodImplOptions.NoInlining)]
		protected Expression ()
		{
		}

		/// <summary>
		/// Shared empty array so callers needing no scope tracks don't allocate one each time.
		/// </summary>
		static readonly ScopeTrack[] noScopeTracks = new ScopeTrack[0];

		#region Parse

		#region Tokenizer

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
			/// Characters that always form a token on their own, regardless of neighbours.
			/// </summary>
			static readonly char[] SingleCharTokens = new char[] { '(', ')', '+', '-', '*', '/', '^' };

			static readonly char[] DigitChars = new char[] { '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

			/// <summary>
			/// Sign characters and exponent letters are included so a number like 1.5e-3 is read as
			/// one token.
			/// </summary>
			static readonly char[] FloatChars = new char[] { '-', '+', '.', 'e', 'E', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
		}

		#endregion

		#region Parser

		/// <summary>
		/// Holds tokenizer state for one parse: the token list, the read position and the format
		/// used for numbers.
		/// </summary>
		class ParseEnvironment
		{
			public IFormatProvider Format { [MethodImpl (MethodImplOptions.NoInlining)] private set; get; }

			/// <summary>
			/// Taken from the format provider so decimal numbers parse in the user's locale.
			/// </summary>
			public readonly char DecimalSeparator;

			char _chNegative;
			char _chPositive;
			int _pos;

			List<Token> _tokens;

			public Token CurrentToken { [MethodImpl (MethodImplOptions.NoInlining)] get; }

			[MethodImpl (MethodImplOptions.NoInlining)]
			public void Next ()
			{
				// Advances one token; CurrentToken reads at the new position.
				_pos++;
			}

			public bool IsValid { [MethodImpl (MethodImplOptions.NoInlining)] get; }

			List<CircuitElm> _elms;

			[MethodImpl (MethodImplOptions.NoInlining)]
			public ParseEnvironment (string expression, IFormatProvider format, List<CircuitElm> elms)
			{
			}
		}

		#endregion

		#endregion
	}

	/// <summary>
	/// Wraps a named function so it can stand in the tree as a value.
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
		/// Holds no element references, so it never ties a plot to circuit elements.
		/// </summary>
		public override IEnumerable<CircuitElm> Elements {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { yield break; }
		}
	}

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
	}

	/// <summary>
	/// A function on one or two arguments. 
	/// </summary>
	public class ExpressionFunction
	{
		public string Name;
		public bool IsUnop;
		public bool IsBinop;
		public Func<Expression[], double, double> Eval;

		/// <summary>
		/// Each entry evaluates its arguments at the same time t; one-argument functions read only
		/// args[0].
		/// </summary>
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
		/// <summary>
		/// Two-argument functions read args[0] and args[1]; fewer arguments throws
		/// IndexOutOfRangeException at evaluation.
		/// </summary>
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
		/// Operators carry IsBinop so the parser can tell them from named functions.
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
		/// <summary>
		/// Division by zero gives infinity or NaN under IEEE rules rather than throwing.
		/// </summary>
		public static readonly ExpressionFunction Divide = new ExpressionFunction {
			Name = "/",
			IsBinop = true,
			Eval = (args, t) => args[0].Eval (t) / args[1].Eval (t)
		};

		/// <summary>
		/// Named "_" so unary minus is distinct from the binary "-" operator.
		/// </summary>
		public static readonly ExpressionFunction Negate = new ExpressionFunction {
			Name = "_",
			IsUnop = true,
			Eval = (args, t) => -args[0].Eval (t)
		};

		/// <summary>
		/// Only named functions are listed; operators and Negate are left out so they cannot be
		/// called by name.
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
	}

	public class ConstExpression: Expression
	{
		private readonly double _value;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public ConstExpression (double val)
		{
			_value = val;
		}

		public override IEnumerable<CircuitElm> Elements {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get { yield break; }
		}
	}

	public class ElementValueExpression: Expression
	{
		public readonly CircuitElm Element;
		public readonly int ValueIndex;

		string _titleName;
		string _title;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public ElementValueExpression (CircuitElm elm, int index)
		{
			Element = elm;
			ValueIndex = index;
		}

		/// <summary>
		/// Builds the plot title from the element's localized name plus the value's slider title,
		/// for example "Resistor Resistance".
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		void UpdateTitle ()
		{
			// Only data-driven elements owned by a CirSim get a title; others leave the cached
			// title unchanged.
			if (Element.Ctx is CirSim && Element.ElementDataProvider is DataDrivenCircuitElm) {
				var e = (DataDrivenCircuitElm)Element.ElementDataProvider;
				// ElementAtOrDefault yields a default tuple if ValueIndex is past the slider list.
				var i = e.Info.GetSliders ().ElementAtOrDefault (ValueIndex);

				// A slider with its own info object uses its title; otherwise the name is looked
				// up as a translation key ending ".title".
				if (i.Item3 != null) {
					_titleName = i.Item3.Title;
				}
				else {
					_titleName = (Element.Ctx as CirSim).LanguageManager.LocalizableStrings.GetTranslation (i.Item1 + ".title");
				}

				_title = (Element.Ctx as CirSim).Locale.GetString (Element.LocalizedName) + " " + _titleName;
			}
		}

		public override IEnumerable<CircuitElm> Elements {
			[MethodImpl (MethodImplOptions.NoInlining)]
			get {
				// Yields nothing for a missing element rather than a null entry.
				if (Element != null)
					yield return Element;
			}
		}
	}
}
