using System;

namespace Circuit2.Utilities
{
    /// <summary>
    /// Tells a property editor how to show a property: order, hidden name, units and scale, range,
    /// whole numbers, colour or code display.
    /// </summary>
    public class InspectorAttribute : Attribute
    {
        private bool _hideName;
        private int _order;
        private bool _integral;
        private bool _inlineList;
        private string _units;
        private double _unitsScale;
        private double _min;
        private double _max;
        private bool _color;
        private bool _code;

        public bool HideName
        {
            set { }
        }

        public int Order
        {
            set { }
        }

        public bool IsIntegral
        {
            set { }
        }

        public bool InlineList
        {
            set { }
        }

        public string Units
        {
            set { }
        }

        public double UnitsScale
        {
            set { }
        }

        /// <summary>
        /// Reported separately from Units, since a property may have no units.
        /// </summary>
        public bool HasUnits { get; }

        public double Min
        {
            set { }
        }

        public double Max
        {
            set { }
        }

        public bool IsColor
        {
            set { }
        }

        public bool IsCode
        {
            set { }
        }
    }

    /// <summary>
    /// Marks a property the property editor should not show.
    /// </summary>
    public class InspectorIgnoreAttribute : Attribute
    {

    }
}
