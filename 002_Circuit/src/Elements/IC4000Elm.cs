using System;
using System.Collections.Generic;

namespace Circuit.Elements {
    /// <summary>
    /// Hosts the CMOS 4000-series chips; the concrete chip is picked by its short type number
    /// through ICTypes and created by reflection.
    /// </summary>
    public class IC4000Elm : DigitalICElm {
        /// <summary>
        /// Keys are the part numbers without a prefix; SetIC looks names up after dropping their
        /// first three characters.
        /// </summary>
        private static readonly Dictionary<string, Type> _icTypes = new Dictionary<string, Type> {
            ["4000"] = typeof(IC4000),
            ["4001"] = typeof(IC4001),
            ["4002"] = typeof(IC4002),
            ["4011"] = typeof(IC4011),
            ["4017"] = typeof(IC4017),
            ["4051"] = typeof(IC4051),
        };

        /// <summary>
        /// Reads the part number, such as 4011; a new element is a 4000.
        /// </summary>
        public IC4000Elm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f) {
            SetIC("IC " + (st != null && st.hasMoreTokens() ? st.nextToken() : DefaultIC));
        }

        public override int GetTypeId() => 419;

        public override string dump() => base.dump() + " " + ICTypeName;

        public override string DescriptionText => "Type 4000 IC";
        public override string WikipediaUrl => "https://en.wikipedia.org/wiki/CMOS#4000-series_.2815-V.29";

        /// <summary>
        /// Fallback used by SetIC when the requested number is not in the table.
        /// </summary>
        protected override string DefaultIC { get; } = "4000";

        public override Dictionary<string, Type> ICTypes { get; } = _icTypes;

        private abstract class IC : CmosIC { }

        /// <summary>
        /// Two 3-input NOR gates: inputs at pins 0-2 and 3-5, outputs at pins 6 and 9.
        /// </summary>
        private class IC4000 : IC {
            public override string Description { get; } = "dual 3 input NOR gate";
            public override string DataSheet { get; } = "http://www.intersil.com/content/dam/Intersil/documents/cd40/cd4000bms-01bms-02bms-25bms-27bms.pdf";
            public override int NumPins { get; } = 14;

            /// <summary>
            /// Pins 6 and 9, the two that Execute drives, are the outputs.
            /// </summary>
            public override void SetupPins(ChipElm.Pin[] pins) {
                for (var i = 0; i < 6; i++)
                    pins[i].Output = false;
                for (var i = 6; i < 12; i++)
                    pins[i].Output = i % 3 == 0;
            }

            /// <summary>
            /// Gate l reads pins 3l..3l+2 and writes pin 6+3l, so gate 0 reads 0,1,2 and writes
            /// 6; gate 1 reads 3,4,5 and writes 9.
            /// </summary>
            public override void Execute(ChipElm.Pin[] pins) {
                var i = 0;
                var k = 6; // outputs are pins 6 and 9
                for (var l = 0; l < 2; l++) {
                    var anyHigh = pins[i].State || pins[(i + 1)].State || pins[(i + 2)].State;
                    pins[k].State = (!anyHigh);
                    i += 3;
                    k += 3;
                }
            }
        }

        /// <summary>
        /// Four 2-input NOR gates sharing one stride of 3 for inputs and outputs.
        /// </summary>
        private class IC4001 : IC {
            public override string Description { get; } = "quadruple 2 input NOR gate";
            public override string DataSheet { get; } = "http://www.intersil.com/content/dam/Intersil/documents/cd40/cd4001bms-02bms.pdf";
            public override int NumPins { get; } = 14;

            public override void SetupPins(ChipElm.Pin[] pins) {
                for (var i = 0; i < 8; i++)
                    pins[i].Output = i % 3 == 2;
                for (var i = 8; i < 13; i++)
                    pins[i].Output = i % 3 == 2; // outputs 2, 5, 8, 11
            }

            /// <summary>
            /// Gate l reads pins 3l and 3l+1 and writes 3l+2: gates write pins 2, 5, 8 and 11.
            /// </summary>
            public override void Execute(ChipElm.Pin[] pins) {
                var i = 0;
                var k = 2; // gate l writes 3l+2
                for (var l = 0; l < 4; l++) {
                    var anyHigh = pins[i].State || pins[(i + 1)].State;
                    pins[k].State = (!anyHigh);
                    i += 3;
                    k += 3;
                }
            }
        }

        /// <summary>
        /// Two 4-input NOR gates laid out on a stride of 5 pins.
        /// </summary>
        private class IC4002 : IC {
            public override string Description { get; } = "dual 4 input NOR gate";
            public override string DataSheet { get; } = "http://www.intersil.com/content/dam/Intersil/documents/cd40/cd4002bms-03bms.pdf";
            public override int NumPins { get; } = 14;

            /// <summary>
            /// Output flags follow index % 5 == 4: pins 4 and 9, the two that Execute drives.
            /// </summary>
            public override void SetupPins(ChipElm.Pin[] pins) {
                for (var i = 0; i < 4; i++) {
                    pins[i].Output = i % 5 == 4;
                    pins[(i + 6)].Output = (i + 6) % 5 == 4;
                }
                for (var i = 4; i < 6; i++)
                    pins[i].Output = i % 5 == 4;
                for (var i = 10; i < 12; i++)
                    pins[i].Output = i % 5 == 4;
            }

            /// <summary>
            /// Gate 0 reads pins 0-3 and writes 4; gate 1 reads pins 5-8 and writes 9.
            /// </summary>
            public override void Execute(ChipElm.Pin[] pins) {
                var i = 0;
                var k = 4; // outputs are pins 4 and 9
                for (var l = 0; l < 2; l++) {
                    var anyHigh = pins[i].State || pins[(i + 1)].State || pins[(i + 2)].State || pins[(i + 3)].State;
                    pins[k].State = (!anyHigh);
                    i += 5;
                    k += 5;
                }
            }
        }

        /// <summary>
        /// Same layout and stride as the 4001, but each gate is NAND.
        /// </summary>
        private class IC4011 : IC {
            public override string Description { get; } = "quadruple 2 input NAND gate";
            public override string DataSheet { get; } = "http://www.intersil.com/content/dam/Intersil/documents/cd40/cd4011bms-12bms.pdf";
            public override int NumPins { get; } = 14;

            public override void SetupPins(ChipElm.Pin[] pins) {
                for (var i = 0; i < 8; i++)
                    pins[i].Output = i % 3 == 2;
                for (var i = 8; i < 13; i++)
                    pins[i].Output = i % 3 == 2; // outputs 2, 5, 8, 11
            }

            /// <summary>
            /// Gate l reads pins 3l and 3l+1 and writes 3l+2, as in the 4001.
            /// </summary>
            public override void Execute(ChipElm.Pin[] pins) {
                var i = 0;
                var k = 2; // gate l writes 3l+2
                for (var l = 0; l < 4; l++) {
                    var allHigh = pins[i].State && pins[(i + 1)].State;
                    pins[k].State = (!allHigh);
                    i += 3;
                    k += 3;
                }
            }
        }

        /// <summary>
        /// Decade counter; pin 15 is the clock, pin 13 the reset, pins 5-15 the decoded outputs.
        /// </summary>
        private class IC4017 : IC {
            public override string Description { get; } = "decade counter, 10 decoded outputs";
            public override string DataSheet { get; } = "http://www.intersil.com/content/dam/Intersil/documents/cd40/cd4017bms-02bms.pdf";
            public override int NumPins { get; } = 16;

            /// <summary>
            /// Every pin from 8 to 14 except 13 is an output, plus pins 5-7; 13 is reset and 15
            /// the clock.
            /// </summary>
            public override void SetupPins(ChipElm.Pin[] pins) {
                for (var i = 0; i < 8; i++)
                    pins[i].Output = i == 5 || i == 6 || i == 7;
                for (var i = 8; i < 16; i++)
                    pins[i].Output = i != 13 && i != 15; // pin 15 is the clock input
            }

            /// <summary>
            /// Clears both clock history samples and the count so the first step after reset sees
            /// no edge.
            /// </summary>
            public override void Reset() {
                lcp0 = (lcp1 = false);
                count = 0;
            }

            /// <summary>
            /// A count happens when the clock is high now and was one step ago, and low two steps
            /// ago, i.e. one step after a rising edge.
            /// </summary>
            public override void Execute(ChipElm.Pin[] pins) {
                if (pins[15].State && lcp0 && !lcp1)
                    count = ((count + 1) % 10);
                // Reset is checked after counting, so a clock edge in the same step as reset is
                // discarded.
                if (pins[13].State)
                    count = 0;
                // Shift the clock history; this must follow the edge test, which reads the
                // previous two samples.
                lcp1 = lcp0;
                lcp0 = pins[15].State;
                // Writes pins 5-15 low only at index == count; pin 15 is also the clock input, so
                // it is overwritten here.
                for (var i = 0; i < 11; i++)
                    pins[(i + 5)].State = (count != i);
            }

            private bool lcp0;
            private bool lcp1;
            private int count;
        }

        /// <summary>
        /// Analog multiplexer; state holds the index of the connected channel, int.MaxValue meaning
        /// none.
        /// </summary>
        private class IC4051 : IC {
            public override string Description { get; } = "8-channel analog mux/demux";
            public override string DataSheet { get; } = "http://www.intersil.com/content/dam/Intersil/documents/cd40/cd4051bms-52bms-53bms.pdf";
            public override int NumPins { get; } = 16;

            /// <summary>
            /// Pins 3-10 and 14 can carry current both ways.
            /// </summary>
            public override void SetupPins(ChipElm.Pin[] pins) {
                pins[0].Output = true;
                pins[1].Output = true;
                pins[14].Bidirectional = true;
                for (var i = 3; i < 11; i++)
                    pins[i].Bidirectional = true;
            }

            /// <summary>
            /// lowChannel is 0-3 from pins 9 and 10; highChannel is 4-7 from pins 11 and 12. Example: pin 11
            /// high, pin 12 low gives highChannel = 6.
            /// </summary>
            public override void Execute(ChipElm.Pin[] pins) {
                var lowChannel = 0;
                if (pins[9].State)
                    lowChannel++;
                if (pins[10].State)
                    lowChannel += 2;
                int highChannel;
                if (pins[11].State) {
                    if (pins[12].State)
                        highChannel = 7;
                    else
                        highChannel = 6;
                } else if (pins[12].State)
                    highChannel = 5;
                else
                    highChannel = 4;
                // Forget the previous channel before every step so SetConnected does not skip a
                // reselection.
                state = int.MaxValue;
                for (var i = 0; i < 8; i++)
                    pins[(3 + i)].State = (false);
                // With pin 13 high, pins 0-13 are all driven high and no channel is connected.
                if (pins[13].State) {
                    for (var j = 0; j < 14; j++)
                        pins[j].State = (true);
                    return;
                }
                SetConnected(lowChannel, 15, pins);
                SetConnected(highChannel, 2, pins);
                // If neither call connected a channel, fall back to the first of pins 3-10 that is
                // high, without copying to an index pin.
                if (state == 2147483647)
                    for (var k = 0; k < 8; k++)
                        if (pins[3 + k].State == true) {
                            SetConnected(k, -1, pins);
                            break;
                        }
            }

            /// <summary>
            /// Connects channel pin (pins[3 + pin]) to the common pins 14/15; does nothing if that
            /// channel is already the current one.
            /// </summary>
            private void SetConnected(int pin, int index, ChipElm.Pin[] pins) {
                if (state == pin)
                    return;
                // Only lower the old channel when there is one; indexing with int.MaxValue would
                // be out of range.
                if (state != 2147483647)
                    pins[3 + state].State = (false);
                state = pin;
                ChipElm.Pin pin2 = pins[3 + pin];
                if (!pin2.Output)
                    pin2.Output = (true);
                // The common pin 14 mirrors pin 15, and the channel pin is toggled until it
                // matches pin 15.
                pins[14].State = (pins[15].State);
                if (pin2.State != pins[15].State)
                    pin2.Toggle(true);
                // index -1 means the caller has no select pin to echo the channel level back to.
                if (index != -1)
                    pins[index].State = (pin2.State);
            }

            private int state;
        }
    }
}
