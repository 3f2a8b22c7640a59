/*
 * Attributes that carry display options for members. InspectorAttribute holds order, name hiding,
 * units, range and flags for integer, colour, code and inline-list values. The strobe attribute
 * holds a refresh interval, the min-width one an example string, and InspectorIgnoreAttribute
 * carries no data.
 */
using System;

namespace Circuit2.Utilities
{
    /// <summary>
    /// It has no AttributeUsage, so it can go on any target, once per member, and it is inherited.
    /// </summary>
    public class InspectorAttribute : Attribute
    {
        private bool _hideName;
        private int _order;
        private bool _integral;
        private bool _inlineList;
        private string _units;
        /// <summary>
        /// Defaults to 0, not 1, when never set.
        /// </summary>
        private double _unitsScale;
        /// <summary>
        /// Min and Max both default to 0, so an unset range runs from 0 to 0.
        /// </summary>
        private double _min;
        private double _max;
        private bool _color;
        private bool _code;

        public bool HideName
        {
            get { return _hideName; }
            set { _hideName = value; }
        }

        public int Order
        {
            get { return _order; }
            set { _order = value; }
        }

        public bool IsIntegral
        {
            get { return _integral; }
            set { _integral = value; }
        }

        public bool InlineList
        {
            get { return _inlineList; }
            set { _inlineList = value; }
        }

        public string Units
        {
            get { return _units; }
            set { _units = value; }
        }

        public double UnitsScale
        {
            get { return _unitsScale; }
            set { _unitsScale = value; }
        }

        /// <summary>
        /// False for null or empty Units, whatever UnitsScale holds.
        /// </summary>
        public bool HasUnits => !string.IsNullOrEmpty(_units);

        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public bool IsColor
        {
            get { return _color; }
            set { _color = value; }
        }

        public bool IsCode
        {
            get { return _code; }
            set { _code = value; }
        }
    }

    /// <summary>
    /// Marks a value that changes all the time: its cell shows it again at most once an interval
    /// (in seconds), and whenever it changes.
    /// </summary>
    public class InspectableStrobeAttribute : Attribute
    {
        public double Interval { get; set; }
    }

    /// <summary>
    /// The value shows at least as wide as the example's text.
    /// </summary>
    public class InspectorMinWidthAttribute : Attribute
    {
        public string Example { get; set; }
    }

    /// <summary>
    /// Only its presence on a member carries meaning.
    /// </summary>
    public class InspectorIgnoreAttribute : Attribute
    {

    }
}
