/*
 * Holds a fixed list of sub-expressions, offers indexed access and a length, and gathers the
 * circuit elements of every item.
 */
using System.Linq;
using System.Collections.Generic;
using Circuit2.Elements;

namespace Circuit2.Expressions {
    public class ArrayExpression : Expression {
        private readonly Expression[] elements;
        public ArrayExpression (params Expression[] args)
        {
            elements = args;
        }

        public Expression this [int index] => elements[index];

        public int Length => elements.Length;

        /// <summary>
        /// Flattens each item's elements in order; an empty array yields none.
        /// </summary>
        public override IEnumerable<CircuitElement> Elements => elements.SelectMany (x => x.Elements);
    }
}
