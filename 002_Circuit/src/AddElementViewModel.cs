/*
 * Builds the searchable, filterable catalogue of circuit elements that can be added. The
 * constructor asks a template circuit for one prototype of each element, drops those the platform
 * cannot support, files each under a category and sorts the list by upper-case name. Each set of
 * SearchText or a Filter property reruns FindElements. FindElements rebuilds Elements from the
 * full list and raises a change notice, so a bound view refreshes. Only one category filter is
 * active at a time.
 */
using System.Collections.Generic;
using Circuit.Elements;
using System.Runtime.CompilerServices;

namespace Circuit
{
    public class AddElementViewModel : ViewModel
    {
        /// <summary>
        /// The single category being shown; All means no category filter.
        /// </summary>
        private LibraryCategory filterCategory = LibraryCategory.All;
        /// <summary>
        /// The full sorted catalogue, filled once by the constructor; the filters only ever select
        /// from it.
        /// </summary>
        private readonly List<LibraryElement> allElements = new List<LibraryElement>();
        /// <summary>
        /// The current filtered selection, replaced as a new list by each FindElements call; it is
        /// null until the constructor's first call.
        /// </summary>
        private List<LibraryElement> elements;
        private CirSim templateCircuit;
        private int desiredWidth = 70;
        private string searchText = "";
        private int _ix;
        private int _iy;

        public IEnumerable<LibraryElement> Elements
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return elements;
            }
        }

        public CirSim TemplateCircuit
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return templateCircuit;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                templateCircuit = value;
            }
        }

        public int DesiredWidth
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return desiredWidth;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                desiredWidth = value;
            }
        }

        public string SearchText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Null becomes empty, so the Trim in FindElements cannot fail and an empty search
                // matches every element.
                searchText = value ?? "";
                FindElements();
            }
        }

        /// <summary>
        /// Turning a category's filter on shows only that category; turning it off shows all.
        /// </summary>
        private void SetFilter(LibraryCategory category, bool on)
        {
            // Example: setting FilterAnalog on and then FilterBasic on leaves Basic. Turning
            // FilterAnalog off then changes nothing, because Analog is no longer the filter. Only
            // turning FilterBasic off goes back to All.
            if (on)
                filterCategory = category;
            else if (filterCategory == category)
                filterCategory = LibraryCategory.All;
            FindElements();
        }

        public bool FilterBasic
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetFilter(LibraryCategory.Basic, value);
            }
        }

        public bool FilterAnalog
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetFilter(LibraryCategory.Analog, value);
            }
        }

        public bool FilterSilicon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetFilter(LibraryCategory.Silicon, value);
            }
        }

        public bool FilterDigital
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetFilter(LibraryCategory.Digital, value);
            }
        }

        public bool FilterICs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetFilter(LibraryCategory.ICs, value);
            }
        }

        public bool FilterCircuit
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetFilter(LibraryCategory.Circuit, value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FindElements()
        {
            // Both sides are upper-cased with the invariant culture, so the match ignores case.
            // For example, "  res " becomes "RES" and matches any name containing it anywhere.
            // Text that is only blanks shows everything.
            var upper = searchText.Trim().ToUpperInvariant();
            // FindAll keeps the order of allElements, so the filtered list stays alphabetical.
            elements = allElements.FindAll(e =>
                (filterCategory == LibraryCategory.All || e.Category == filterCategory) &&
                (upper.Length == 0 || e.UpperName.Contains(upper)));
            OnPropertyChanged(nameof(Elements));
        }

        /// <summary>
        /// The group an element is offered in, from what it is.
        /// </summary>
        private static LibraryCategory CategoryOf(CircuitElm e)
        {
            // The tests are tried in order and the first match wins. A type that passes more than
            // one test gets the earliest category, and any type matching none is filed as Analog.
            if (e is WireElm || e is ResistorElm || e is VoltageElm || e is GroundElm || e is SwitchElm || e is CurrentElm)
                return LibraryCategory.Basic;
            if (e is SubcircuitHolder || e is SubcircuitElm || e is PortElm)
                return LibraryCategory.Circuit;
            if (e is Diode || e is OpAmpElm)
                return LibraryCategory.Silicon;
            if (e is GateElm)
                return LibraryCategory.Digital;
            if (e is ChipElm)
                return LibraryCategory.ICs;
            return LibraryCategory.Analog;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddElementViewModel(Theme theme = null, bool supportsSubsystems = true, bool supportsAccelerometer = true, bool supportsArduino = true, bool supportsAudioRecording = true, bool supportsAudioPlayback = true)
        {
            // The template circuit uses a NoCircuitRepo and only supplies prototypes. The theme is
            // set on it before the templates are created.
            TemplateCircuit = new CirSim(new NoCircuitRepo());
            if (theme != null)
                TemplateCircuit.Theme = theme;
            foreach (var e in TemplateCircuit.CreateTemplates())
            {
                // What the platform cannot do is left out of the catalogue.
                if (!supportsAudioPlayback && e.NeedsAudioSimBandwidth)
                    continue;
                if (!supportsArduino && e is IArduinoController)
                    continue;
                // The category is worked out before the subsystem check because that check is made
                // by category.
                var category = CategoryOf(e);
                if (!supportsSubsystems && category == LibraryCategory.Circuit)
                    continue;
                AddElement(e, category);
            }
            // Ordinal comparison of the already upper-cased names gives an order that does not
            // depend on culture; FindElements then keeps this order.
            allElements.Sort((a, b) => string.Compare(a.UpperName, b.UpperName, System.StringComparison.Ordinal));
            FindElements();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddElement(CircuitElm e, LibraryCategory category, string keyEquiv = null)
        {
            // Each entry keeps the prototype element itself together with its category and
            // optional key equivalent.
            allElements.Add(new LibraryElement(e, category) { KeyEquivalent = keyEquiv });
        }
    }
}
