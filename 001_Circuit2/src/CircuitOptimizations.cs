using UIKit;

namespace Circuit2
{
    /// <summary>
    /// Images made once and shared by many materials, to save memory.
    /// </summary>
    public static class CircuitOptimizations
    {
        /// <summary>
        /// A vertical gradient, darker below, that shades a part's underside.
        /// </summary>
        public static readonly UIImage GradientImg = UIImage.FromBundle ("gradient");
    }
}
