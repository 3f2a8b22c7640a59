/*
 * Wraps a swappable chip model in a circuit element. The element owns the pins, and the current
 * DigitalIC supplies the pin count, which pins are outputs, the voltage levels and the logic.
 * SetIC looks up the model class in ICTypes by the text after "IC ", or uses DefaultIC when that
 * text is not a key. It rebuilds the pins when the model changes, then lays them out and sets the
 * label. On each step the element asks for a new analysis if the model has flagged one. reset
 * clears the pins and the model's own state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Circuit.Elements {
    public abstract class DigitalICElm : ChipElm {
        // IC properties
        protected DigitalIC _ic;
        /// <summary>
        /// Maps part numbers (a name without its "IC " prefix) to model classes. SetIC creates
        /// instances through Activator, so each class needs a parameterless constructor.
        /// </summary>
        public abstract Dictionary<string, Type> ICTypes { get; }
        /// <summary>
        /// Key used when a requested part number is not in ICTypes. It must itself be a key, or the
        /// dictionary lookup in SetIC throws.
        /// </summary>
        protected abstract string DefaultIC { get; }

        // stamping fields
        private int _numVoltSources;

        // Pin info
        private int _postCount;
        /// <summary>
        /// Text drawn on the chip. SetLabels sets it from the model name or from the element's
        /// label.
        /// </summary>
        private string _chipLabel;

        protected DigitalICElm(CirSim sim, int xa, int ya, int xb, int yb, int f) : base(sim, xa, ya, xb, yb, f) {
        }

        /// <summary>
        /// Yields a fixed link and then the model's DataSheet, which is null for a model that does
        /// not override it.
        /// </summary>
        public override IEnumerable<string> Links {
            get {
                yield return "<div><a class=\"popup-link\" href=\"#\">PaperDiagrams.com</a></div>";
                yield return _ic.DataSheet;
            }
        }

        #region Stamping methods

        public override void reset() {
            // Only the first _postCount pins are reset, the number SetIC took from the model.
            for (var i = 0; i < _postCount; i++)
                pins[i].reset();
            _ic.Reset();
        }

        #endregion

        #region Draw methods

        /// <summary>
        /// The pin count comes from _postCount, which SetIC sets from the model.
        /// </summary>
        protected override void CreatePins() => createPins(_postCount, 8, 0.0);
        /// <summary>
        /// These levels are read through the current model, so swapping the chip changes them as
        /// well.
        /// </summary>
        protected override double GroundVoltage => _ic.GroundVoltage;
        protected override double MinTrueDifferentialVoltage => _ic.MinTrueDifferentialVoltage;
        protected override double DefaultMaxInputVoltage => _ic.DefaultMaxInputVoltage;
        protected override bool WarnIfOverMaxInput => _ic.WarnIfOverMaxInput;
        protected override double HighVoltage => _ic.HighOutputDifferentialVoltage;

        public override void doStep() {
            // The model's NeedsAnalysis flag is read here but not cleared.
            if (_ic.NeedsAnalysis)
                Circuit.SetNeedsAnalysis();
            // ChipElm's step reads the inputs, runs execute and drives the outputs; calling
            // execute alone left the inputs unread.
            base.doStep();
        }

        #endregion

        #region Execution methods

        protected override void execute() {
            _ic.Execute(pins); // run the chip
        }

        #endregion

        #region Name and linked element methods

        protected override string ChipLabel => _chipLabel;

        /// <summary>
        /// SetIC is re-run with the model's own name, so the model is kept and only the pins,
        /// layout and label are refreshed.
        /// </summary>
        protected override void OnNameChanged() => SetIC(_ic.Name);

        #endregion

        private void SetLabels() {
            var ic = _ic;
            // A model named "user defined label", in any letter case, shows the element's label,
            // or "???" when there is none. Any other model shows its own name.
            if (((ic.Name == null) ? null : ic.Name.ToLower()) == "user defined label")
                _chipLabel = ((label == null) ? "???" : label);
            else
                _chipLabel = _ic.Name;
        }

        #region Edit methods

        /// <summary>
        /// Drops the three characters of "IC ", so "IC 4011" gives "4011", the key form used by
        /// ICTypes.
        /// </summary>
        public string ICTypeName => _ic.Name.Substring(3);
        /// <summary>
        /// One choice that lists every key of ICTypes, with the current part selected.
        /// </summary>
        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Chip") { Choice = new Choice(ICTypes.Keys.ToArray()) { SelectedItem = ICTypeName } });

        public override void setEditValue(int n, EditInfo ei) {
            if (n == 0)
                // SetIC takes "IC " and the part number.
                SetIC("IC " + (string)ei.Choice.SelectedItem);
        }

        /// <summary>
        /// A new model is built only when there is none yet or the name differs. The name must be
        /// at least three characters long, or Substring throws. SetupPins runs on every call, even
        /// when the model is kept.
        /// </summary>
        public void SetIC(string name) {
            var ic = _ic;
            if (ic == null || !name.Equals(ic.Name)) {
                // Example: "IC 9999" is not a key, so the DefaultIC entry's type is used instead.
                var icType = ICTypes.TryGetValue(name.Substring(3), out var type) ? type : ICTypes[DefaultIC];
                // The new instance starts with fresh state, so any counter state held by the
                // previous model is dropped.
                _ic = (DigitalIC)Activator.CreateInstance(icType);
                _postCount = _ic.NumPins;
                // A new IC has its own pin count: rebuild the pins before SetupPins marks them.
                pins = null;
                allocNodes();
            }
            _ic.SetupPins(pins);
            sizeX = 2;
            // Two pins per row, rounded down for an odd count. Example: a 16-pin model gives sizeY
            // 8.
            sizeY = _postCount / 2;
            // Pins sit on the chip's two sides as ChipElm.UpdatePoints places them.
            UpdatePoints();
            SetLabels();
        }

        #endregion
    }
}
