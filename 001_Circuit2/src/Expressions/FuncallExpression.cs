/*
 * Applies an ExpressionFunction to argument expressions and reports the circuit elements found
 * across all of its arguments.
 */
using System.Linq;
using System.Collections.Generic;
using Circuit2.Elements;

namespace Circuit2.Expressions {
    public class FuncallExpression : Expression {
        private readonly ExpressionFunction _fun;
        private readonly Expression[] _args;

        public FuncallExpression (ExpressionFunction fun, params Expression[] args)
        {
            _fun = fun;
            _args = args;
        }

        /// <summary>
        /// Concatenates each argument's elements in order; with no arguments the sequence is empty.
        /// </summary>
        public override IEnumerable<CircuitElement> Elements => _args.SelectMany (x => x.Elements);
    }
}
