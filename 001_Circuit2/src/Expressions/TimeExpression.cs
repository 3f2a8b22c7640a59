/*
 * Expression node that carries no data, and its Elements is always empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Circuit2.Expressions {
    public class TimeExpression : Expression {

        public override IEnumerable<Circuit2.Elements.CircuitElement> Elements => Enumerable.Empty <Elements.CircuitElement> ();
    }
}
