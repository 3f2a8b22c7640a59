using System;
using System.Collections.Generic;

namespace Circuit
{
    /// <summary>
    /// Combobox that supports runtime adding, used for some editor controls
    /// </summary>
    public class Choice
    {
        List<string> _items;
        bool _canAdd;
        int _selectedIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="Choice"/> class.
        /// </summary>
        public Choice()
        {
            _items = new List<string>();
        }

        /// <summary>
        /// Creates a new choice with the given items
        /// </summary>
        /// <param name="items"></param>
        public Choice(params string[] items)
        {
            _items = new List<string>(items);
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>The items.</value>
        public IList<string> Items { get { return _items; } }

        public bool CanAdd
        {
            set
            {
                if (_canAdd == value)
                    return;
                _canAdd = value;
            }
        }

        public string SelectedItem
        {
            get { return _selectedIndex >= 0 && _selectedIndex < _items.Count ? _items[_selectedIndex] : null; }
            set
            {
                // IndexOf returns -1 for an unknown item, which then becomes the selected index.
                int index = this.Items.IndexOf(value);
                this.SelectedIndex = index;
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex == value)
                    return;

                _selectedIndex = value;
            }
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(string item) {
            _items.Add(item);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="items">The items.</param>
        public void AddRange(IEnumerable<string> items)
        {
            // Goes through Add so each item gets the same handling as a single insert.
            foreach (var item in items)
                this.Add(item);
        }

        /// <summary>
        /// Sorts the list.
        /// </summary>
        public void Sort()
        {
            // Case is ignored but culture is not, so "b","A" sorts to "A","b" the same way on
            // every locale.
            _items.Sort(StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Holds all the static information about an editable item, like its label, its min/max and etc...
    /// </summary>
    /// <seealso cref="IEditable"/>
    public class EditInfo
    {
        string Name_;
        string _englishName;
        int _valueIndex;
        IEditable _circuit;
        CircuitElm _element;
        string _section;
        bool _forceNewDialog;

        /// <summary>
        /// Whether the value is limited to a fixed range
        /// </summary>
        public readonly bool IsFixedRange;

        /// <summary>
        /// The fixed minimum
        /// </summary>
        public readonly double FixedMin;

        /// <summary>
        /// The fixed maximum
        /// </summary>
        public readonly double FixedMax;

        /// <summary>
        /// The fixed increment
        /// </summary>
        public readonly double FixedIncrement;

        /// <summary>
        /// This value needs to be positive
        /// </summary>
        bool _positiveValue;

        /// <summary>
        /// The value needs to be an integral
        /// </summary>
        bool _integralValue;

        /// <summary>
        /// The value needs to be a percentage
        /// </summary>
        bool _isPercentage;

        /// <summary>
        /// The text input
        /// </summary>
        public TextField textf;
        /// <summary>
        /// The choice instance if any
        /// </summary>
        public Choice Choice;
        /// <summary>
        /// The check box instance if any
        /// </summary>
        public readonly CheckBox checkbox;
        /// <summary>
        /// The action associated with this <see cref="EditInfo"/>
        /// </summary>
        public System.Action Action;
        /// <summary>
        /// The file picker if any
        /// </summary>
        public FilePicker FilePicker;
        /// <summary>
        /// The link if any
        /// </summary>
        public string Link;
        double _value;
        bool physical;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditInfo"/> class.
        /// </summary>
        /// <param name="n">The name.</param>
        public EditInfo(string n) {
            Name_ = n;
        }

        /// <summary>
        /// A convenience constructor that takes a name and value
        /// </summary>
        /// <param name="n"></param>
        /// <param name="val"></param>
        public EditInfo(string n, double val) : this(n) {
            _value = val;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditInfo"/> class.
        /// </summary>
        /// <param name="n">The name.</param>
        /// <param name="check">if set to <c>true</c> [check].</param>
        public EditInfo(string n, bool check) : this(n) {
            checkbox = new CheckBox(check);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditInfo"/> class.
        /// </summary>
        /// <param name="n">The name.</param>
        /// <param name="text">The text.</param>
        /// <param name="placeholder">The placeholder.</param>
        public EditInfo(string n, string text, string placeholder) : this(n)
        {
            textf = new TextField(text, placeholder);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditInfo"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="val">The value.</param>
        /// <param name="mn">The min.</param>
        /// <param name="mx">The max.</param>
        /// <param name="inc">The inc.</param>
        public EditInfo(string name, double val, double mn, double mx, double inc) : this(name, val)
        {
            // A range whose ends are in order fixes the value between them.
            IsFixedRange = mn < mx;
            FixedMin = mn;
            FixedMax = mx;
            FixedIncrement = inc;
        }

        /// <summary>
        /// Sets the English name
        /// </summary>
        public string EnglishName
        {
            set
            {
                if (_englishName == value)
                    return;

                _englishName = value;
            }
        }

        /// <summary>
        /// Sets the display name
        /// </summary>
        public string Name
        {
            get { return Name_; }
            set
            {
                if (Name_ == value)
                    return;

                Name_ = value;
            }
        }

        /// <summary>
        /// Sets the index of the value in the element
        /// </summary>
        public int ValueIndex
        {
            get { return _valueIndex; }
            set
            {
                if (_valueIndex == value)
                    return;

                _valueIndex = value;
            }
        }

        /// <summary>
        /// The Circuit associated with this element
        /// </summary>
        public IEditable Circuit
        {
            set
            {
                if (_circuit == value)
                    return;

                _circuit = value;
            }
        }

        /// <summary>
        /// The object that this edit info belongs to
        /// </summary>
        public CircuitElm Element
        {
            get { return _element; }
            set
            {
                if (_element == value)
                    return;

                _element = value;
            }
        }

        /// <summary>
        /// Sets the section name
        /// </summary>
        public string Section
        {
            set
            {
                if (_section == value)
                    return;

                _section = value;
            }
        }

        /// <summary>
        /// Create a new dialog if one exists
        /// </summary>
        public bool NeedsNewDialog
        {
            set
            {
                if (_forceNewDialog == value)
                    return;

                _forceNewDialog = value;
            }
        }

        /// <summary>
        /// Requires the value is positive
        /// </summary>
        public bool IsPositive
        {
            set
            {
                if (_positiveValue == value)
                    return;

                _positiveValue = value;
            }
        }

        /// <summary>
        /// Requires the value is an integral
        /// </summary>
        public bool IsIntegral
        {
            set
            {
                if (_integralValue == value)
                    return;

                _integralValue = value;
            }
        }

        /// <summary>
        /// Indicates that the value should be treated as a percentage i.e. (0-100)
        /// </summary>
        public bool IsPercentage
        {
            set
            {
                if (_isPercentage == value)
                    return;

                _isPercentage = value;
            }
        }

        /// <summary>
        /// Sets the Value
        /// </summary>
        public double Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;
                ValueText = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets the integral value
        /// </summary>
        public int IntegralValue { get { return (int)Math.Round(_value); } }

        /// <summary>
        /// The value as text: what was typed, else the check box's state, the choice's item or the number.
        /// </summary>
        public string ValueText
        {
            get { return textf != null ? textf.Text : _valueText ?? (checkbox != null ? checkbox.Checked.ToString() : Choice != null ? Choice.SelectedItem : Button == null ? _value.ToString(System.Globalization.CultureInfo.InvariantCulture) : null); }
            set
            {
                // The text is kept as typed; a number in it, with or without an SI prefix such as
                // "4.7k", becomes the value.
                _valueText = value;
                if (textf != null)
                    textf.Text = value;
                var r = new Evaluator(System.Globalization.CultureInfo.InvariantCulture).Evaluate(value);
                if (r.Success)
                    _value = r.Value;
            }
        }

        string _valueText;

        /// <summary>
        /// Text of a button entry; the entry's title is that text.
        /// </summary>
        public string Button;

        public string Title => Button ?? Name_;

        /// <summary>
        /// The unit the value is shown in, such as "Ω".
        /// </summary>
        public string UnitText { get; set; }

        /// <summary>
        /// Sets the "Physical" state
        /// </summary>
        public bool IsPhysical
        {
            set
            {
                if (physical == value)
                    return;
                physical = value;
            }
        }

        /// <summary>
        /// Gets the text describing the valid values
        /// </summary>
        public string ValidValuesText { get; }
    }

    /// <summary>
    /// Editable placeholder type for this platform.
    /// </summary>
    public class Editable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Editable"/> class.
        /// </summary>
        public Editable()
        {
        }
    }
}
