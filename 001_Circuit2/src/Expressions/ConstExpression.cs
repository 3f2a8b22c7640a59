/*
 * Wraps a fixed number that refers to no circuit element, so Elements is always empty.
 */
using Circuit2.Elements;
using System.Linq;
using System.Collections.Generic;

namespace Circuit2.Expressions {
    public class ConstExpression : Expression {
        private readonly double _value;

        public ConstExpression (double val)
        {
            _value = val;
        }

        public override IEnumerable<CircuitElement> Elements => Enumerable.Empty<CircuitElement> ();
    }
}
