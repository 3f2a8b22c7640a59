using UIKit;

namespace Circuit2
{
    public static class PartsLibrary
    {
        /// <summary>
        /// The colours a part's board can take: the colour it is given, and the one it shows. The
        /// first two are bare metal (gold and silver), the others coloured plastic; blue, a board's
        /// first colour, among them.
        /// </summary>
        public static readonly (UIColor color, UIColor ui)[] Colors =
        {
            (UIColor.Yellow, UIColor.FromRGB(0.83, 0.69, 0.22)),
            (UIColor.Gray, UIColor.FromRGB(0.75, 0.75, 0.75)),
            (UIColor.Blue, UIColor.Blue),
            (UIColor.Green, UIColor.Green),
            (UIColor.Red, UIColor.Red),
            (UIColor.Black, UIColor.Black),
            (UIColor.White, UIColor.White),
        };
    }
}
