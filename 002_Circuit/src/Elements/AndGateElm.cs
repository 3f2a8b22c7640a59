/*
 * Lays out an AND gate symbol on top of GateElm's layout. It places each input's end point and the
 * output point, then widens the bounding box around them. The spacing and pull-back come from the
 * bubble and size values that hasBubbles returns.
 */
using CrossGraphics;

namespace Circuit.Elements
{
    public class AndGateElm : GateElm
    {
        public AndGateElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        public override int GetTypeId() => 150;

        public override string DescriptionText =>
            Strings.Localize("AndGateText");

        public override string WikipediaUrl =>
            Strings.Localize("AndElementDescriptionUrl");

        public override void UpdatePoints()
        {
            base.UpdatePoints();

            // Only the bubble start index, bubble spacing, gate size and half width are used here;
            // the first two outputs are discarded.
            hasBubbles(out _, out _, out var inBubblesStart, out var hsbub, out var gsize, out var gwidth2);

            int i;
            // Each input end point moves down by dy from hsize and is pulled back by the gate half
            // width plus room for the input bubbles.
            for (i = 0; i != inputCount; i++)
                interpPoint(
                    lsize,
                    hsize,
                    out _inputEndPoints[i],
                    0,
                    hsize - i * dy,
                    -gwidth2 - (inBubblesStart + 1) * hsbub);

            // The middle input is the reference point: for example, 3 inputs give index 3 >> 1 =
            // 1.
            CircuitPoint output = _inputEndPoints[inputCount >> 1];
            // With a zero-width bounding box the output is placed at a fixed distance from lead2
            // (2·gsize + 4, plus 8 for an inverted output). This also avoids dividing by the width
            // below.
            CircuitPoint ts = boundingBox.Width == 0 ? interpPoint(lead2, lead1, (2 * gsize + 4 + (not ? 8 : 0))) : lead2;
            outputPoint = boundingBox.Width == 0 ? ts : interpPoint(ts,
                                    lead1, (2 * gsize) / (double)boundingBox.Width);
            setBbox(outputPoint, new CircuitPoint(output.X - bubbleDiameter, output.Y), 0);
            setBbox(output, new CircuitPoint(lead1.X + bubbleDiameter + 16, lead1.Y), 0);
            setBbox(output, new CircuitPoint(lead1.X + (not ? 8 : 0), lead1.Y), 0);
            setBbox(output, new CircuitPoint(lead2.X + (not ? 8 : 0), lead2.Y), 0);
        }
    }
}
