using System.Collections.Generic;
using Circuit.Elements;
using System.Runtime.CompilerServices;

namespace Circuit
{
    /// <summary>
    /// Holds the full catalogue in allElements and a working list in elements.
    /// </summary>
    public class AddElementViewModel : ViewModel
    {
        /// <summary>
        /// Starts at All, so no category filter applies until one is chosen.
        /// </summary>
        private LibraryCategory filterCategory = LibraryCategory.All;
        /// <summary>
        /// Being readonly fixes only the list reference. Its contents can still be added to.
        /// </summary>
        private readonly List<LibraryElement> allElements = new List<LibraryElement>();
        private List<LibraryElement> elements;
        private CirSim templateCircuit;
        /// <summary>
        /// Starts at 70 and has only a private setter, so outside code cannot change it.
        /// </summary>
        private int desiredWidth = 70;
        /// <summary>
        /// Starts as an empty string rather than null, so search text can be read without a null
        /// check.
        /// </summary>
        private string searchText = "";
        private int _ix;
        private int _iy;

        public IEnumerable<LibraryElement> Elements
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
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
            }
        }

        public string SearchText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        public bool FilterBasic
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        public bool FilterAnalog
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        public bool FilterSilicon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        public bool FilterDigital
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        public bool FilterICs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        public bool FilterCircuit
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FindElements()
        {
        }

        /// <summary>
        /// Every capability flag defaults to true and theme defaults to null, so a bare call asks
        /// for the full catalogue with no theme.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddElementViewModel(Theme theme = null, bool supportsSubsystems = true, bool supportsAccelerometer = true, bool supportsArduino = true, bool supportsAudioRecording = true, bool supportsAudioPlayback = true)
        {
        }

        /// <summary>
        /// keyEquiv is optional and is null when it is left out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddElement(CircuitElm e, LibraryCategory category, string keyEquiv = null)
        {
        }
    }
}
