using UIKit;

namespace Circuit2
{
    /// <summary>
    /// The colours of the parts.
    /// </summary>
    public static class StandardColors
    {
        public static readonly UIColor Tan = UIColor.FromRGB(0.82, 0.71, 0.55);
        public static readonly UIColor DarkRed = UIColor.FromRGB(0.55, 0, 0);
        public static readonly UIColor BoardRed = UIColor.FromRGB(0.8, 0.1, 0.1);
        public static readonly UIColor BoardBlue = UIColor.FromRGB(0.1, 0.3, 0.8);
        public static readonly UIColor BoardWhite = UIColor.FromRGB(0.95, 0.95, 0.92);
        public static readonly UIColor Clip = UIColor.FromRGB(0.75, 0.75, 0.75);

        /// <summary>
        /// The colour of the element's port at the index as its voltage shows: red above the
        /// ground, blue below, grey at it.
        /// </summary>
        public static UIColor GetSemanticColor(Elements.Element element, int portIndex)
        {
            if (portIndex < 0 || portIndex >= element.Ports.Count)
            {
                return Clip;
            }
            var v = element.Ports[portIndex].VoltageDiff;
            return v > 1e-3 ? UIColor.Red : v < -1e-3 ? UIColor.Blue : UIColor.Gray;
        }
    }
}
