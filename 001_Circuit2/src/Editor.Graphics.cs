namespace Circuit2
{
    public partial class Editor
    {
        /// <summary>
        /// A sidebar beside the editor, such as the parts library, is at least this wide, in points.
        /// </summary>
        public const float RequiredMinimumSidebarWidth = 320;

        /// <summary>
        /// How the editor draws its parts.
        /// </summary>
        public static class Graphics
        {
            /// <summary>
            /// Points on the screen between the middles of neighbouring parts at their natural size.
            /// </summary>
            public const double ElementSpacing = 16;
        }
    }
}
