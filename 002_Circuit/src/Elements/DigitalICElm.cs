using System;
using System.Collections.Generic;

namespace Circuit.Elements {
    /// <summary>
    /// Base for chips whose behaviour lives in a DigitalIC; the element handles pins, layout and
    /// the solver, the IC handles logic and levels.
    /// </summary>
    public abstract class DigitalICElm : ChipElm {
        // IC properties
        protected DigitalIC _ic;
        public abstract Dictionary<string, Type> ICTypes { get; }
        protected abstract string DefaultIC { get; }

        // stamping fields
        private int _numVoltSources;

        // Pin info
        private int _postCount;
        private string _chipLabel;

        public override IEnumerable<string> Links {
            get {
                yield return "<div><a class=\"popup-link\" href=\"#\">PaperDiagrams.com</a></div>";
                yield return _ic.DataSheet;
            }
        }

        #region Stamping methods

        /// <summary>
        /// Pin reset runs over _postCount pins, so _postCount must match the pins created for the
        /// current IC.
        /// </summary>
        public override void reset() {
            for (var i = 0; i < _postCount; i++)
                pins[i].reset();
            _ic.Reset();
        }

        #endregion

        #region Draw methods

        protected override void CreatePins() => createPins(_postCount, 8, 0.0);
        protected override double GroundVoltage => _ic.GroundVoltage;
        protected override double MinTrueDifferentialVoltage => _ic.MinTrueDifferentialVoltage;
        protected override double DefaultMaxInputVoltage => _ic.DefaultMaxInputVoltage;
        protected override bool WarnIfOverMaxInput => _ic.WarnIfOverMaxInput;

        /// <summary>
        /// Analysis runs only when the IC asks for it, and always before the logic is evaluated.
        /// </summary>
        public override void doStep() {
            if (_ic.NeedsAnalysis)
                Analyze();
            execute();
        }

        #endregion

        #region Execution methods

        protected override void execute() {
            _ic.Execute(pins); // run the chip
        }

        #endregion

        #region Name and linked element methods

        protected override string ChipLabel => _chipLabel;

        protected override void OnNameChanged() => SetIC(_ic.Name);

        #endregion

        private void SetLabels() {
            var ic = _ic;
            // The name check is case-insensitive; a null name never matches and takes the else
            // branch.
            if (((ic.Name == null) ? null : ic.Name.ToLower()) == "user defined label")
                _chipLabel = ((label == null) ? "???" : label);
            else
                _chipLabel = _ic.Name;
        }

        #region Edit methods

        /// <summary>
        /// Drops the first three characters of the name, the same prefix SetIC strips.
        /// </summary>
        public string ICTypeName => _ic.Name.Substring(3);
        public override void setEditValue(int n, EditInfo ei) {
            if (n == 0)
                SetIC(ICTypes[(string)ei.choice.SelectedItem].FullName ?? throw new InvalidOperationException());
        }

        /// <summary>
        /// Builds a new IC only when the name changes or none exists yet; pin setup and layout run
        /// on every call.
        /// </summary>
        public void SetIC(string name) {
            var ic = _ic;
            if (ic == null || !name.Equals(ic.Name)) {
                // Unknown names silently fall back to DefaultIC, so an unrecognized name never
                // throws here.
                var icType = ICTypes.TryGetValue(name.Substring(3), out var type) ? type : ICTypes[DefaultIC];
                _ic = (DigitalIC)Activator.CreateInstance(icType);
                _postCount = _ic.NumPins;
            }
            _ic.SetupPins(pins);
            // set Point parameters
            AllocNodes();
            int len;
            if (_postCount <= 2) {
                SetBbox(point1, point2, CircuitElm.hs);
                SetPoints();
            } else {
                // For 14 or more pins the spacing becomes 4*hs/(pins/8)/2; with 14 pins, pins/8 is
                // 1, so the spacing is 2*hs.
                var num = width;
                if (_postCount >= 14)
                    num = (len = 4 * CircuitElm.hs / (_postCount / 8) / 2);
                else
                    len = num - 16;
                SetBbox(point1, point2, len);
                var p = point3;
                var pos = point4;
                p.x += CircuitElm.hs + (len >> 1);
                pos.x += CircuitElm.hs + (-len >> 1);
                for (var i = 1; i <= _postCount / 2; i++) {
                    // Offsets centre the row of pins on point3: i runs 1..half, so offsets are
                    // symmetric about zero.
                    int x = i * num - num * (_postCount / 2 + 1) / 2, x2 = x;
                    lead1[i - 1] = new CircuitPoint(point3.x + x, point3.y);
                    lead1[i + _postCount / 2 - 1] = new CircuitPoint(point4.x + x2, point3.y + height);
                }
            }
            // The chip is two pins wide and half its pin count tall.
            sizeX = 2;
            sizeY = _postCount / 2;
            var labeledPoint = LabeledPoint;
            labeledPoint.X = (boundingBox.X + boundingBox.Right) / 2;
            labeledPoint.Y = (boundingBox.Y + boundingBox.Bottom) / 2;
            SetLabels();
        }

        #endregion
    }
}
