/*
 * Wraps a bare ExpressionFunction without arguments, so it never refers to circuit elements.
 */
using System.Collections.Generic;
using System.Linq;

namespace Circuit2.Expressions {
    public class FunctionExpression : Expression {

        ExpressionFunction fun;
        /// <summary>
        /// The private setter goes through Common.Set, and only the constructor assigns it.
        /// </summary>
        public ExpressionFunction Function { get { return fun; } private set { Circuit2.Utilities.Common.Set (ref fun, value); } }

        public FunctionExpression (ExpressionFunction fun)
        {
            Function = fun;
        }

        public override IEnumerable<Circuit2.Elements.CircuitElement> Elements => Enumerable.Empty <Circuit2.Elements.CircuitElement> ();
    }
}
