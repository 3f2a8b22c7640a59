/*
 * Describes a named operation as a delegate that takes argument expressions and a time, evaluates
 * each argument at that same time, and then applies a System.Math call or an arithmetic operator.
 * BuiltinFunctions lazily yields the named math functions in alphabetical order. Add, Subtract,
 * Multiply, Divide and Negate are separate instances flagged as binary or unary operators and are
 * not part of that sequence. Subtract and Negate share the name "-" and differ only in their flags
 * and argument count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Circuit2.Expressions {
    public class ExpressionFunction {
        /// <summary>
        /// Lower-case for the named functions and the symbol itself for the operators.
        /// </summary>
        public string Name;

        /// <summary>
        /// Both flags stay false for the named functions, and each operator instance sets exactly
        /// one of them.
        /// </summary>
        public bool IsUnop;
        public bool IsBinop;

        /// <summary>
        /// Receives the argument array and the time; the lambdas below index it directly, so too
        /// few arguments throw IndexOutOfRangeException and extra ones are ignored.
        /// </summary>
        public Func<Expression[], double, double> Eval;

        /// <summary>
        /// Each enumeration yields the same 17 static instances again; no new objects are created.
        /// </summary>
        public static IEnumerable<ExpressionFunction> BuiltinFunctions {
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

        public static readonly ExpressionFunction Abs = new ExpressionFunction{ Name="abs", Eval= (xs, t) => Math.Abs(xs[0].Eval(t)) };
        public static readonly ExpressionFunction Acos = new ExpressionFunction{ Name="acos", Eval= (xs, t) => Math.Acos(xs[0].Eval(t)) };
        public static readonly ExpressionFunction Asin = new ExpressionFunction{ Name="asin", Eval= (xs, t) => Math.Asin(xs[0].Eval(t)) };
        /// <summary>
        /// Two arguments, passed to Math.Atan2 in order as y then x; for example, atan2(1, 1) gives
        /// π/4.
        /// </summary>
        public static readonly ExpressionFunction Atan2 = new ExpressionFunction{ Name="atan2", Eval= (xs, t) => Math.Atan2(xs[0].Eval(t), xs[1].Eval(t)) };
        public static readonly ExpressionFunction Cos = new ExpressionFunction{ Name="cos", Eval= (xs, t) => Math.Cos(xs[0].Eval(t)) };
        public static readonly ExpressionFunction Cosh = new ExpressionFunction{ Name="cosh", Eval= (xs, t) => Math.Cosh(xs[0].Eval(t)) };
        public static readonly ExpressionFunction Exp = new ExpressionFunction{ Name="exp", Eval= (xs, t) => Math.Exp(xs[0].Eval(t)) };
        /// <summary>
        /// Natural logarithm; log(0) gives negative infinity and log(-1) gives NaN rather than
        /// throwing.
        /// </summary>
        public static readonly ExpressionFunction Log = new ExpressionFunction{ Name="log", Eval= (xs, t) => Math.Log(xs[0].Eval(t)) };
        public static readonly ExpressionFunction Max = new ExpressionFunction{ Name="max", Eval= (xs, t) => Math.Max(xs[0].Eval(t), xs[1].Eval(t)) };
        public static readonly ExpressionFunction Min = new ExpressionFunction{ Name="min", Eval= (xs, t) => Math.Min(xs[0].Eval(t), xs[1].Eval(t)) };
        public static readonly ExpressionFunction Pow = new ExpressionFunction{ Name="pow", Eval= (xs, t) => Math.Pow(xs[0].Eval(t), xs[1].Eval(t)) };
        /// <summary>
        /// Math.Sign returns an int that is widened to -1, 0 or 1 as a double; a NaN argument makes
        /// Math.Sign throw ArithmeticException.
        /// </summary>
        public static readonly ExpressionFunction Sign = new ExpressionFunction{ Name="sign", Eval= (xs, t) => Math.Sign(xs[0].Eval(t)) };
        public static readonly ExpressionFunction Sin = new ExpressionFunction{ Name="sin", Eval= (xs, t) => Math.Sin(xs[0].Eval(t)) };
        public static readonly ExpressionFunction Sinh = new ExpressionFunction{ Name="sinh", Eval= (xs, t) => Math.Sinh(xs[0].Eval(t)) };
        /// <summary>
        /// A negative argument gives NaN.
        /// </summary>
        public static readonly ExpressionFunction Sqrt = new ExpressionFunction{ Name="sqrt", Eval= (xs, t) => Math.Sqrt(xs[0].Eval(t)) };
        public static readonly ExpressionFunction Tan = new ExpressionFunction{ Name="tan", Eval= (xs, t) => Math.Tan(xs[0].Eval(t)) };
        public static readonly ExpressionFunction Tanh = new ExpressionFunction{ Name="tanh", Eval= (xs, t) => Math.Tanh(xs[0].Eval(t)) };

        public static readonly ExpressionFunction Add = new ExpressionFunction {
            Name = "+",
            IsBinop = true,
            Eval = (xs, t) => xs[0].Eval(t) + xs[1].Eval(t)
        };

        public static readonly ExpressionFunction Subtract = new ExpressionFunction {
            Name = "-",
            IsBinop = true,
            Eval = (xs, t) => xs[0].Eval (t) - xs[1].Eval (t)
        };

        public static readonly ExpressionFunction Multiply = new ExpressionFunction {
            Name = "*",
            IsBinop = true,
            Eval = (xs, t) => xs[0].Eval(t) * xs[1].Eval(t)
        };

        /// <summary>
        /// Floating-point division, so a zero divisor yields infinity or NaN rather than an
        /// exception.
        /// </summary>
        public static readonly ExpressionFunction Divide = new ExpressionFunction {
            Name = "/",
            IsBinop = true,
            Eval = (xs, t) => xs[0].Eval(t) / xs[1].Eval(t)
        };

        /// <summary>
        /// Same Name as Subtract; only IsUnop and its single argument set them apart.
        /// </summary>
        public static readonly ExpressionFunction Negate = new ExpressionFunction {
            Name = "-",
            IsUnop = true,
            Eval = (xs, t) => -xs[0].Eval (t)
        };
    }
}
