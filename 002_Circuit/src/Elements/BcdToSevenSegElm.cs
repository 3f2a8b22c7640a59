/*
 * A BCD to seven-segment decoder chip. Four inputs form a digit, with inputs[0] as the least
 * significant bit and inputs[3] as the most significant. execute() turns that digit into segments
 * A–G with one sum-of-products expression per segment. The common-anode flag complements every
 * expression. The thirteen pins are the inputs on the west, the segment outputs on the east, and
 * GND and Vout on the north.
 */
using System;
using System.Collections.Generic;

using CrossGraphics;

namespace Circuit.Elements
{
    public class BcdToSevenSegElm : ChipElm
    {
        /// <summary>
        /// Set from the "Common anode" checkbox. When set, a lit segment's output is low.
        /// </summary>
        protected const int FLAG_COMMON_ANODE = 4;

        public BcdToSevenSegElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
        }

        public override int GetTypeId() => 412;

        public override string DescriptionText =>
            Strings.Localize("BcdToSevenSegElmText");

        public override string WikipediaUrl =>
            Strings.Localize("BcdtoSevenSegElementDescriptionUrl");

        private bool[] _outs = new bool[7];
        /// <summary>
        /// Only the end inputs are named; the two middle inputs have empty names.
        /// </summary>
        private static string[] _inNames =
        {
            "LSB", "", "", "MSB"
        };
        private static string[] _outNames =
        {
            "A", "B", "C", "D", "E", "F", "G"
        };

        // indexes for _outNames array
        const int A = 0;
        const int B = 1;
        const int C = 2;
        const int D = 3;
        const int E = 4;
        const int F = 5;
        const int G = 6;

        public bool IsCommonAnode
        {
            // Setter only: it sets or clears the flag bit and leaves the other bits alone.
            set => _flags = value ? _flags | FLAG_COMMON_ANODE : _flags & ~FLAG_COMMON_ANODE;
        }

        protected override void CreatePins()
        {
            PinInfo[] localPins = new PinInfo[13];
            int i;
            int pinCount = 0;
            // Inputs occupy pins 0–3. Index = 3 - i reverses their order on the side, so LSB gets
            // position 3 and MSB position 0.
            for (i = 0; i != 4; i++, pinCount++)
                localPins[pinCount] = new PinInfo
                {
                    IsOutput = false,
                    Name = _inNames[i],
                    Side = Side.West,
                    Index = 3 - i
                };

            // Segment outputs occupy pins 4–10 at positions 0–6, each drawn with a bubble.
            for (i = 0; i != 7; i++, pinCount++)
                localPins[pinCount] = new PinInfo
                {
                    IsOutput = true,
                    Name = _outNames[i],
                    Side = Side.East,
                    Index = i,
                    Bubble = true,
                    LState = PinInfo.Level.High
                };

            // GND is pin 11 and Vout is pin 12, which fills the array of 13.
            localPins[pinCount++] = new PinInfo
            {
                IsOutput = false,
                IsOutputReferenced = true,
                Name = "GND",
                Side = Side.North,
                Index = 7,
                Pulldown = true,
                PostColor = Color.Red,
                LState = PinInfo.Level.Low,
                RState = PinInfo.Level.High
            };
            localPins[pinCount++] = new PinInfo
            {
                IsOutput = true,
                Name = "Vout",
                Side = Side.North,
                Index = 8,
                PostColor = Color.Red,
                RState = PinInfo.Level.High
            };

            pins = localPins;
        }

        protected override void execute()
        {
            if ((_flags & FLAG_COMMON_ANODE) == 0)
            {
                // For digit 0 (all inputs false), A through F are true and G is false. For digit 1
                // (only inputs[0]), only B and C are true.
                _outs[A] = (inputs[3] || inputs[1] || (inputs[2] && inputs[0]) ||
                           (!inputs[2] && !inputs[0]));
                _outs[B] = (!inputs[2] || (!inputs[1] && !inputs[0]) ||
                           (inputs[1] && inputs[0]));

                _outs[C] = (inputs[2] || !inputs[1] || inputs[0]);
                _outs[D] = (inputs[3] || (!inputs[2] && !inputs[0]) || (!inputs[2] && inputs[1]) ||
                           (inputs[1] && !inputs[0]) || (inputs[2] && !inputs[1] && inputs[0]));
                _outs[E] = ((!inputs[2] && !inputs[0]) || (inputs[1] && !inputs[0]));
                _outs[F] = (inputs[3] || (!inputs[1] && !inputs[0]) || (inputs[2] && !inputs[1]) ||
                           (inputs[2] && !inputs[0]));
                _outs[G] = (inputs[3] || (!inputs[2] && inputs[1]) || (inputs[2] && !inputs[1]) ||
                           (inputs[1] && !inputs[0]));
            }
            else
            {
                // The same expressions complemented. For example, digit 0 makes only G true and
                // digit 1 makes every output true except B and C.
                _outs[A] =
                    (!(inputs[3] || inputs[1] || (inputs[2] && inputs[0]) || (!inputs[2] && !inputs[0])));
                _outs[B] =
                    (!(!inputs[2] || (!inputs[1] && !inputs[0]) || (inputs[1] && inputs[0])));
                _outs[C] =
                    (!(inputs[2] || !inputs[1] || inputs[0]));
                _outs[D] =
                    (!(inputs[3] || (!inputs[2] && !inputs[0]) || (!inputs[2] && inputs[1]) ||
                     (inputs[1] && !inputs[0]) || (inputs[2] && !inputs[1] && inputs[0])));
                _outs[E] =
                    (!((!inputs[2] && !inputs[0]) || (inputs[1] && !inputs[0])));
                _outs[F] =
                    (!(inputs[3] || (!inputs[1] && !inputs[0]) || (inputs[2] && !inputs[1]) ||
                     (inputs[2] && !inputs[0])));
                _outs[G] =
                    (!(inputs[3] || (!inputs[2] && inputs[1]) || (inputs[2] && !inputs[1]) ||
                     (inputs[1] && !inputs[0])));
            }

            // Copies the segments to outputs 0–6 in the order A–G.
            for (int i = 0; i < 7; i++)
                outputs[i] = _outs[i];
        }

        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Common anode", (_flags & FLAG_COMMON_ANODE) != 0));

        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0)
            {
                // Replaces all the flags, so any other bits are cleared, then reallocates the
                // nodes.
                _flags = (ei.checkbox.Checked) ? FLAG_COMMON_ANODE : 0;
                allocNodes();
            }
        }
    }
}
