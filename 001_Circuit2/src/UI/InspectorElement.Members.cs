using System.Reflection;

using Circuit2.Utilities;

namespace Circuit2.UI
{
    public partial class InspectorElement
    {
        /// <summary>
        /// The width of a row, in its text's heights.
        /// </summary>
        public const double DefaultWidth = 12;

        /// <summary>
        /// The objects the 3D inspectors show; a panel's dismiss button clears it.
        /// </summary>
        public static readonly Collection<object> InspectedObjects = new Collection<object> ();

        /// <summary>
        /// A property the panel can show: one to read, not an indexer.
        /// </summary>
        static bool IsEditable (PropertyInfo m) => m.CanRead && m.GetIndexParameters ().Length == 0;

        static bool IsInspectable (PropertyInfo m) => m.GetCustomAttribute<InspectorIgnoreAttribute> (inherit: true) == null;
    }
}
