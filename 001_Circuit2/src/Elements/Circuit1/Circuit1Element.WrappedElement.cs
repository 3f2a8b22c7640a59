using System;
using System.Collections.Generic;
using System.Linq;
using Circuit2.Utilities;

namespace Circuit2.Elements.Circuit1
{
    public abstract partial class Circuit1Element
    {
        /// <summary>
        /// A symbol unit is a sixteenth of the two-dimensional circuit's grid; on a board a grid
        /// step is a tenth of an inch.
        /// </summary>
        static Circuit1Element()
        {
            symbolicPointToPositionScale = 16;
            physicalPointToPositionScale = 2.54 * Global.mm;
        }

        /// <summary>
        /// The two-dimensional element shown, and the circuit of its own it is drawn and set up in.
        /// </summary>
        protected global::Circuit.CircuitElm Elm1 { get; private set; }

        protected readonly global::Circuit.CirSim CirSim = new global::Circuit.CirSim(new global::Circuit.NoCircuitRepo());

        static readonly object GraphicsLock = new object();

        /// <summary>
        /// The element shown: it is in this element's own circuit, with a port for each of its posts.
        /// </summary>
        void SetElement(global::Circuit.CircuitElm elm)
        {
            Elm1 = elm;
            if (!CirSim.Elements.Contains(elm))
            {
                CirSim.AddElement(elm);
            }
            SetPorts(Enumerable.Range(0, elm.NPostCount).Select(i => new Port(0, 0, 0)).ToArray());
            for (var i = 0; i < elm.NPostCount; i++)
            {
                SetPostPort(i, elm.Post(i), new System.Drawing.Point());
            }
        }

        /// <summary>
        /// The element's size in symbol units, half on each side of its middle.
        /// </summary>
        protected double Width => Elm1.boundingBox.Width / 2.0;

        protected double Height => Elm1.boundingBox.Height / 2.0;

        /// <summary>
        /// The library lists a chip among the chips, any other element among the symbols.
        /// </summary>
        public override string PrimitiveCategory => Elm1 is global::Circuit.Elements.ChipElm ? LibraryCategories.Chips.Name : LibraryCategories.Symbols.Name;

        /// <summary>
        /// A new element like this one: the same kind, wrapping a copy of the same two-dimensional
        /// element read from its dump.
        /// </summary>
        protected Element Factory()
        {
            var copy = global::Circuit.CirSim.CreateCe(new global::Circuit.CirSim(new global::Circuit.NoCircuitRepo()), Elm1.GetTypeId(), Elm1.dump().Split(' ').Skip(1).ToArray());
            return (Element)Activator.CreateInstance(GetType(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new object[] { copy }, null);
        }

        /// <summary>
        /// The two-dimensional element's values, each as a line of the inspector: a number is
        /// edited there and goes to the element through its setEditValue; a check box, a choice,
        /// a text or a button shows as its text.
        /// </summary>
        public IEnumerable<EditInfo> GetEditInfos(EditContext context)
        {
            return Elm1.EditInfos.Select(e => e.checkbox == null && e.Choice == null && e.textf == null && e.Button == null
                ? new EditInfo(context, e, SetEditValue)
                : new EditInfo(context, e.Title, e.ValueText));
        }

        /// <summary>
        /// Gives the element the entry's value, undoably, and has the circuits analysed again.
        /// </summary>
        void SetEditValue(global::Circuit.EditInfo entry)
        {
            AddUndo(nameof(Dump));
            lock (CirSim)
            {
                Elm1.setEditValue(entry.ValueIndex, entry);
            }
            UpdateAfterChange();
        }
    }
}
