/*
 * Stands for one value of one circuit element, chosen by index. The constructor fetches that
 * value's name and the element's title built from it, and Elements yields only that element.
 */
using System.Collections.Generic;
using Circuit2.Elements;

namespace Circuit2.Expressions
{
    public class ElementValueExpression : Expression
    {
        public readonly CircuitElement Element;
        public readonly int ValueIndex;

        string _titleName;
        string _title;

        public ElementValueExpression(CircuitElement elm, int index)
        {
            Element = elm;
            ValueIndex = index;
            UpdateTitle();
        }

        void UpdateTitle()
        {
            _titleName = Element.GetValueName(ValueIndex);
            // MakeName takes the value name, so the name must be fetched first.
            _title = Element.MakeName(_titleName);
        }

        public override IEnumerable<CircuitElement> Elements
        {
            get
            {
                yield return Element;
            }
        }

    }
}
