/*
 * One entry in the element catalogue. It pairs a prototype element with its category and a display
 * name taken from the element's localized description. It also keeps an upper-case copy of the
 * name, which the catalogue uses both to search and to sort, so that copy is made only once.
 */
using Circuit.Elements;
using System.Runtime.CompilerServices;

namespace Circuit
{
    public class LibraryElement
    {
        private CircuitElm elm;
        private LibraryCategory category;
        private string name;
        /// <summary>
        /// Worked out once in the constructor; searches and sorts compare against it instead of
        /// upper-casing the name again.
        /// </summary>
        private string upper;
        /// <summary>
        /// Written through KeyEquivalent but not read in this class.
        /// </summary>
        private string key;

        public CircuitElm Element
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return elm;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                elm = value;
            }
        }

        public LibraryCategory Category
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return category;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                category = value;
            }
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return name;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                name = value;
            }
        }

        public string UpperName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return upper;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                upper = value;
            }
        }

        public string KeyEquivalent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                key = value;
            }
        }

        /// <summary>
        /// The entry's name is the element's description.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LibraryElement(CircuitElm elm, LibraryCategory category)
        {
            Element = elm;
            Category = category;
            // The catalogue shows and searches this description text.
            Name = elm.LocalizedDescriptionText;
            // The invariant culture keeps the upper-case form the same whatever the user's locale,
            // matching the invariant upper-casing of search text.
            UpperName = Name.ToUpperInvariant();
        }
    }
}
