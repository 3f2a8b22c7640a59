/*
 * Runs a microcontroller sketch as a chip element. The stored source is compiled through the
 * interpreter on the first doStep after a change, and the program is advanced by simulated time.
 * Each step reads the levels of D0–D15 and reports them to the program when they change. It then
 * consumes commands until a delay lies in the future or the program halts. After that, StampPins
 * drives the pins towards the targets held in outputAnalogCircuitValues. The interpreter calls
 * back through IArduinoController to set pin voltages and modes. ConsoleWrite and ConsoleEndLine
 * keep console text in an eight-line ring buffer that can be drawn under the chip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using CLanguage.Interpreter;
// Printer and AbstractMessage are nested in the class CLanguage.Report.
using static CLanguage.Report;
using CrossGraphics;

using SysMath = System.Math;

namespace Circuit.Elements
{
    public partial class ArduinoElm : ChipElm, IArduinoController
    {
        /// <summary>
        /// When set, draw() also draws the console under the chip, and the circuit is laid out
        /// again when it changes.
        /// </summary>
        protected const int FLAG_SHOW_CONSOLE = 4096;
        protected const int FLAG_3V = 8192; // when set, original source is 3V

        public override string DescriptionText =>
            Strings.Localize("ArduinoElmText");

        public override string WikipediaUrl =>
            Strings.Localize("ArduinoElementDescriptionUrl");

        public const string DefaultCode =
            "void setup()\r\n{\r\n  pinMode(13, OUTPUT);\r\n}\r\n\r\nvoid loop()\r\n{\r\n  digitalWrite(13, HIGH);\r\n  delay(1000);\r\n  digitalWrite(13, LOW);\r\n  delay(500);\r\n}";

        /// <summary>
        /// The sketch's source text. It is written by dump() and replaced by the Code edit field.
        /// </summary>
        private string code;
        /// <summary>
        /// Read at the start of doStep, which compiles once and clears it.
        /// </summary>
        private bool needsCompile = false;
        /// <summary>
        /// Set by the 3 V checkbox and consumed in startIteration, which restores the default pin
        /// drives.
        /// </summary>
        private bool needsReset = false;
        /// <summary>
        /// False makes doStep take the path that only advances the program when its delay has
        /// ended.
        /// </summary>
        private bool isOn = false;
        /// <summary>
        /// Non-null after an execution error: draw shows it in red and doStep only restamps the
        /// pins.
        /// </summary>
        private string errorMessage = null;

        /// <summary>
        /// One entry per pin 0–19: a target voltage and a series resistance. Pins above 15 start at
        /// 75 Ω and the others at 1e7 Ω.
        /// </summary>
        private V5<double>[] outputAnalogCircuitValues;

        private const double InternalResistance = 333.333333;

        /// <summary>
        /// A floor of 44.1 kHz on the simulation bandwidth, applied in MinSimBandwidth.
        /// </summary>
        public const ulong ArduinoMinSimBandwidth = 44100UL;

        /// <summary>
        /// Selects a logic threshold of 1.5 V and an analog reference of 3.3 V, in place of 2.5 V
        /// and 5 V.
        /// </summary>
        bool IArduinoController.Is3V => (_flags & FLAG_3V) != 0;

        /// <summary>
        /// Reads 0 while the element has no circuit.
        /// </summary>
        double IArduinoController.SimTime => Circuit?.SimTime ?? 0;

        void IArduinoController.SetNeedsAnalysis()
        {
            Circuit?.SetNeedsAnalysis();
        }

        /// <summary>
        /// Lines the console keeps.
        /// </summary>
        const int maxConsoleLines = 8;

        /// <summary>
        /// The digital levels the program last saw, to tell when an input changed.
        /// </summary>
        private readonly bool[] ForceLevels = new bool[16];

        /// <summary>
        /// The simulated time at which the program's delay ends.
        /// </summary>
        private double nextTime;

        /// <summary>
        /// Set whenever a pin's drive changes; the pins are stamped in every step.
        /// </summary>
        private bool needsStamp;

        /// <summary>
        /// Dump values after the flags: the sketch's source text. A new board runs the blink
        /// sketch, <see cref="DefaultCode"/>.
        /// </summary>
        public ArduinoElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base(sim, xa, ya, xb, yb, f)
        {
            sizeX = 4;
            sizeY = 12;
            // Reads the token written by dumpText in dump().
            code = st != null && st.hasMoreTokens() ? undumpText(st.nextToken()) : DefaultCode;
            // Every slot starts as an empty string so that ConsoleWrite can append to it.
            consoleLines = Enumerable.Repeat("", maxConsoleLines).ToArray();
            consoleFont = Font.Monospace;
            outputAnalogCircuitValues = Enumerable.Range(0, 20).Select(i => new V5<double>(0d, (i > 15) ? 75d : 1e7)).ToArray();
            // Compilation is deferred to the first doStep.
            needsCompile = true;
            UpdatePoints();
        }

        public override int GetTypeId() => 411;

        public override string dump() => base.dump() + " " + dumpText(code);

        /// <summary>
        /// The pins are driven through resistances, not voltage sources.
        /// </summary>
        public override int TotalExtVoltageSources => 0;

        /// <summary>
        /// The console's lines, oldest first.
        /// </summary>
        public IEnumerable<string> ConsoleLines => Enumerable.Range(0, numConsoleLines + 1)
            .Select(x => consoleLines[((nextConsoleLineIndex - numConsoleLines + x) % maxConsoleLines + maxConsoleLines) % maxConsoleLines])
            .Where(l => l.Length > 0);

        /// <summary>
        /// Stops the program; it stays where it is until started.
        /// </summary>
        public void Stop()
        {
            isOn = false;
            nextTime = 0;
        }

        /// <summary>
        /// Compiles the program again and runs it from setup() in the next step.
        /// </summary>
        public void Start()
        {
            needsCompile = true;
            isOn = false;
            // A restart time of now means the first DelayEnded call runs on the next step. isOn
            // stays false until that call returns something other than a halt.
            nextTime = Circuit?.SimTime ?? 0;
        }

        public override double MinSimBandwidth =>
            Math.Max(ArduinoMinSimBandwidth, base.MinSimBandwidth);

        protected override void CreatePins()
        {
            // 24 pins: D0–D13, then 4 extra outputs (indices 14–17), then A0–A5 (18–23), with GND
            // and VOUT placed at 16 and 17.
            PinInfo[] localPins = new PinInfo[24];
            int pinCount = 0, digCount = 0;
            const int High = PinInfo.Level.High;
            const int NA = PinInfo.Level.NA;
            const int Open = PinInfo.Level.Open;
            // D0–D13 go on the east side. Only D0 and D1 are outputs, with a high L state and an
            // open R state.
            for (int i = 0; i != 14; i++, pinCount++, digCount++)
            {
                var pin = localPins[pinCount] = new PinInfo()
                {
                    Side = Side.East,
                    Index = i + 1,
                    IsOutput = i < 2,
                    Name = $"D{i}",
                    LState = digCount < 2 ? High : NA,
                    RState = digCount < 2 ? Open : NA,
                    KeepName = true
                };

                // D7 moves to the south side with its own short name.
                if (i == 7)
                {
                    pin.Shortname = "D7-0";
                    pin.Side = Side.South;
                }
            }

            // Four extra outputs fill indexes 14–17 and continue Index as pinCount + 1, giving
            // 15–18.
            for (int i = 0; i != 4; i++, pinCount++)
                localPins[pinCount] = new PinInfo()
                {
                    Side = Side.East,
                    Index = pinCount + 1,
                    IsOutput = true,
                    PostColor = Color.Blue,
                    LState = Open,
                    RState = Open,
                    Pulldown = true
                };

            // The short names are set after the loop, overwriting nothing else on D10–D13.
            localPins[10].Shortname = "D10-pwm"; // it's really ~pwm
            localPins[11].Shortname = "D11-mosi"; // ~mosi
            localPins[12].Shortname = "D12-miso"; // miso
            localPins[13].Shortname = "D13-sck"; // sck

            // The analog loop starts at pinCount 18.
            for (int i = 0; i != 6; i++, pinCount++)
                localPins[pinCount] = new PinInfo()
                {
                    Name = $"A{i}",
                    Shortname = $"A{i}-adc{i}",
                    Side = Side.South,
                    Index = pinCount + 1,
                    IsOutput = false,
                    LState = NA,
                    RState = NA
                };

            // GND and VOUT replace the extra pins at 16 and 17, so only 14 and 15 keep the generic
            // setup.
            localPins[16] = new PinInfo()
            {
                Name = "GND",
                Side = Side.West,
                Index = 17,
                IsOutput = false,
                IsOutputReferenced = true,
                LState = NA,
                RState = Open,
                Pulldown = true
            };

            localPins[17] = new PinInfo()
            {
                Name = "VOUT",
                Side = Side.West,
                Index = 18,
                IsOutput = true,
                PostColor = Color.Red,
                LState = Open,
                RState = Open
            };

            pins = localPins;
        }

        /// <summary>
        /// Every digital level is measured relative to the GND pin's voltage.
        /// </summary>
        double IArduinoController.GroundVoltage => volts[16];

        void IArduinoController.SetDigitalPinVoltage(int digitalIndex, double voltage)
        {
            // An ideal drive (R = 0) is written, and a stamp requested, only when the voltage or
            // the resistance actually changes; repeating the same write has no effect.
            if (outputAnalogCircuitValues[digitalIndex].Voltage != voltage ||
                outputAnalogCircuitValues[digitalIndex].R != 0d)
            {
                outputAnalogCircuitValues[digitalIndex] = new V5<double>(voltage, 0.0);
                needsStamp = true;
            }
        }

        void IArduinoController.SetDigitalPinMode(int digitalIndex, PinMode mode)
        {
            const double inputRes = 1e7; // 10,000K ohm
            const double outputRes = 75.0; // 75 ohm

            // Pins below 16 get 1e7 Ω in input mode and 75 Ω otherwise; pins 16 and up always get
            // 75 Ω. The target becomes the node's present voltage, so a mode change does not make
            // it jump.
            var newRes = digitalIndex < 16 ?
                mode == PinMode.Input ? inputRes : outputRes :
                outputRes;
            if (outputAnalogCircuitValues[digitalIndex].R != newRes)
            {
                outputAnalogCircuitValues[digitalIndex] = new V5<double>(volts[digitalIndex], newRes);
                needsStamp = true;
            }
        }

        public override void reset()
        {
            base.reset();

            // Back to the constructor's defaults: 0 V, 75 Ω above index 15 and 1e7 Ω below.
            for (int i = 0; i < outputAnalogCircuitValues.Length; i++)
                outputAnalogCircuitValues[i] = new V5<double>(0.0, (i > 15) ? 75d : 1e7);
            needsStamp = true;
        }

        /// <summary>
        /// The analog inputs load their nodes with 10 MΩ; the other pins change as the program
        /// runs, so they are stamped in every step (<see cref="StampPins"/>).
        /// </summary>
        public override void stamp()
        {
            // The analog inputs A0–A5 are fixed 10 MΩ loads from their nodes to node 0.
            for (int i = 18; i < pins.Length; i++)
                Simulation.StampResistor(nodes[i], 0, 1e7);
            // Pins 0–17 are marked nonlinear with changing right-hand sides, so StampPins can
            // restamp them in every step.
            for (int i = 0; i != 18; i++)
            {
                Simulation.StampNonLinear(nodes[i]);
                Simulation.StampRightSide(nodes[i]);
            }
        }

        /// <summary>
        /// Drives D0–D15, GND and VOUT each through its resistance towards its target voltage.
        /// </summary>
        void StampPins()
        {
            if (code == null)
                code = DefaultCode;

            var ic = (IArduinoController)this;

            // Input = 1e7
            // Output = 75

            // A0–A5 (18 and up) are inputs and are not driven.
            for (int i = 0; i != 18; i++)
            {
                double realVoltage = outputAnalogCircuitValues[i].Voltage;
                // While the step is below MaxStep, a pin whose target differs from its node
                // voltage by more than 0.95·MaxStep raises the step to MaxStep.
                if (Circuit.SimTimeStep < Circuit.MaxStep &&
                    Math.Abs(realVoltage - volts[i]) > Circuit.MaxStep * 0.95)
                {
                    Circuit.SimTimeStep = Circuit.MaxStep;
                }

                double outterResistance = outputAnalogCircuitValues[i].R;
                double outputVoltage;
                bool isDigitalPin = i < 16;
                bool isHighLevel = false;
                if (isDigitalPin)
                {
                    double innerLevel = volts[i] - ic.GroundVoltage;
                    // D0 and D1 become high impedance while their level above GND is at or below
                    // the threshold. They are then driven at 0 V through 1e7 Ω.
                    bool isHighImpedance = (i < 2 && innerLevel <= (ic.Is3V ? 1.5 : 2.5));
                    // For example, in 5 V mode a target of 3.3 V is high and a target of 0 V is
                    // low, unless the pin is high impedance.
                    isHighLevel = isHighImpedance || realVoltage >= (ic.Is3V ? 1.5 : 2.5);
                    if (isHighImpedance)
                    {
                        outputVoltage = 0.0;
                        outterResistance = 1e7;
                    }
                    else
                    {
                        outputVoltage = realVoltage;
                    }

                    // The chosen voltage is written back, so a high-impedance pin's stored target
                    // becomes 0 V.
                    outputAnalogCircuitValues[i].Voltage = outputVoltage;
                }
                else
                {
                    outputVoltage = realVoltage;
                }

                // Digital pins that are not high get a PulldownModel. High digital pins, GND and
                // VOUT get a voltage source model through their resistance.
                BaseComponentModel component = (isDigitalPin && isHighLevel == false) ? (BaseComponentModel)(new PulldownModel(this, i, isHighLevel)) : new VoltageSourceModel(this, i, outputVoltage, outterResistance);

                component.PowerSourceVoltage = outputVoltage;

                // A source between the node and ground, through the pin's resistance.
                component.Stamp(Simulation, nodes[i]);
            }
        }

        public override void startIteration()
        {
            if (needsReset)
            {
                // The pins are restamped after the reset.
                needsStamp = true;
                var ic = (IArduinoController) this;
                outputAnalogCircuitValues = Enumerable.Range(0, 20).Select(i => new V5<double>(0d, (i > 15) ? 75d : 1e7)).ToArray();
                if (ic.Is3V)
                {
                    // In 3 V mode every pin's send is set after the reset.
                    for (int i = 0; i < pins.Length; i++)
                    {
                        pins[i].send = true;
                    }
                }
                needsReset = false;
            }
        }

        public override void doStep()
        {
            // After an execution error the chip stays frozen until the code is edited again; its
            // pins keep their drive.
            if (errorMessage != null)
            {
                StampPins();
                return;
            }

            var ic = (IArduinoController)this;
            if (needsCompile)
            {
                Arduino.Compile(code, ic);
                needsCompile = false;
            }

            try
            {
                var isHigh = new bool[16];
                // D0 and D1 at or below the threshold read high; pins in input mode read their
                // voltage; the rest read their latched value.
                for (int i = 0; i < 16; i++)
                {
                    double innerLevel = volts[i] - ic.GroundVoltage;
                    // D0 and D1 read as high while their level is at or below the threshold. Other
                    // pins take their latched value.
                    // A pin in input mode (10 MΩ) reads its voltage.
                    isHigh[i] = (i < 2 && innerLevel <= (ic.Is3V ? 1.5 : 2.5)) ? true
                        : outputAnalogCircuitValues[i].R >= 1e6 ? innerLevel > (ic.Is3V ? 1.5 : 2.5) : pins[i].value;
                }

                // Counts as changed on a zero time step, or when any level differs from the
                // previous step's.
                var inputChanged =
                    Circuit.SimTimeStep == 0 ||
                    !ForceLevels.SequenceEqual(isHigh);
                var timePassed = Circuit.SimTime >= nextTime;
                if (!isOn)
                {
                    // We can ignore input changes if the chip is off, since no meaningful
                    // action could result from it.
                    if (timePassed)
                    {
                        Arduino.StepCommand cmd;
                        // Keeps taking commands while they are delays that have already ended, for
                        // example delay(0). A halt stops the loop.
                        do
                        {
                            cmd = Arduino.DelayEnded();
                            if (cmd.IsHalt)
                            {
                                break;
                            }

                            HandleCommand(cmd, ref nextTime);
                        }
                        while (cmd.IsDelay && Circuit.SimTime >= nextTime);

                        // The chip turns on unless the last command was a halt.
                        isOn = !cmd.IsHalt;
                    }
                }
                else
                {
                    if (timePassed || inputChanged)
                    {
                        Arduino.StepCommand cmd;
                        do
                        {
                            // The levels are reported to the program once per doStep, before any
                            // command is consumed.
                            if (inputChanged)
                            {
                                inputChanged = false;
                                for (int i = 0; i < 16; i++)
                                {
                                    ReportImpedance(isHigh[i], i);
                                }
                            }

                            // A changed input reaches the program at once, but the program only
                            // goes on when its delay is over.
                            if (!timePassed)
                                break;
                            cmd = Arduino.DelayEnded();

                            HandleCommand(cmd, ref nextTime);
                        } while (cmd.IsDelay &&
                                Circuit.SimTime >= nextTime);
                    }
                }
                // Saved for the next step's comparison.
                for (int i = 0; i < 16; i++)
                {
                    ForceLevels[i] = isHigh[i];
                }
            }
            catch (NullReferenceException e)
            {
                errorMessage = "Execution Error: " + e;
                isOn = false;
            }
            // The pins are stamped in every step whatever needsStamp says, and the flag is cleared
            // afterwards.
            StampPins();
            needsStamp = false;
        }

        void HandleCommand(Arduino.StepCommand cmd, ref double nextTime)
        {
            // A reset command restarts the sketch: Stop, then Start, which also recompiles it.
            if (cmd.IsReset)
            {
                Stop();
                Start();
                return;
            }
            if (cmd.IsPinStateChanged)
            {
                SetPinState(cmd);
                return;
            }
            if (cmd.IsDelay)
            {
                // For example, delay(1000) at SimTime 2.0 s gives nextTime = 3.0 s.
                nextTime = Circuit.SimTime + cmd.DelayDuration * 0.001;// Time passed from the arduno lib is in ms
                return;
            }
            if (cmd.IsHalt)
            {
                isOn = false;
                return;
            }
            if (cmd.IsConsoleAction)
            {
                switch (cmd.ConsoleAction)
                {
                    case Arduino.ConsoleAction.BeginLine:
                        ConsoleEndLine();
                        break;
                    case Arduino.ConsoleAction.Endline:
                        ConsoleEndLine();
                        break;
                    case Arduino.ConsoleAction.Print:
                        // Numbers are printed in the invariant culture, so a decimal point is
                        // always '.'.
                        ConsoleWrite(cmd.ConsoleNumber.ToString(CultureInfo.InvariantCulture));
                        break;
                    case Arduino.ConsoleAction.Write:
                        // The number is a code point; for example, 65 writes "A".
                        ConsoleWrite(Char.ConvertFromUtf32(cmd.ConsoleNumber));
                        break;
                }
                return;
            }
        }

        private void SetPinState(Arduino.StepCommand cmd)
        {
            pins[cmd.Pin].send = cmd.PinState;
            // 5 V mode: an output takes the commanded state. A non-output is latched high, with
            // hiz taken from its last level.
            if ((_flags & FLAG_3V) == 0)
            {
                // 5V Normal
                if (pins[cmd.Pin].Output)
                {
                    pins[cmd.Pin].outputVal = cmd.PinState;
                }
                else
                {
                    pins[cmd.Pin].value = true;
                    pins[cmd.Pin].outputVal = false;
                    pins[cmd.Pin].hiz = ForceLevels[cmd.Pin];
                }
            }
            else
            {
                // 3V option checked
                pins[cmd.Pin].value = ForceLevels[cmd.Pin];
                if (cmd.PinState == true)
                {
                    pins[cmd.Pin].outputVal = true;
                }
                else
                {
                    pins[cmd.Pin].outputVal = false;
                    pins[cmd.Pin].hiz = ForceLevels[cmd.Pin];
                }

                if (cmd.PinState)
                {
                    pins[cmd.Pin].outputVal = true;
                }
                else
                {
                    pins[cmd.Pin].outputVal = false;
                    pins[cmd.Pin].value = ForceLevels[cmd.Pin];
                }
            }
            // Marks that the value was set, and puts non-outputs in input mode.
            pins[cmd.Pin].setValue = true;

            pins[cmd.Pin].inputMode = !pins[cmd.Pin].Output;

            needsStamp = true;
        }

        private void ReportImpedance(bool isHigh, int digitalIndex)
        {
            var pin = pins[digitalIndex];
            var ic = (IArduinoController)this;
            int state;
            double inputVoltage;
            if (isHigh)
            {
                state = BasicUtilities.IsDigitalPinHigh;
                inputVoltage = pin.Post.Volts;
            }
            else
            {
                state = BasicUtilities.IsDigitalPinLow;
                inputVoltage = pin.Post.Volts;
            }

            // Analog or digital
            Arduino.InputFromAVR(digitalIndex, state);
            // Pins 4 and up also send an analog reading relative to GND, scaled to 1024 counts at
            // the reference. For example, 2.5 V at 5 V gives round(2.5/5·1024) = 512. Pin 4 maps
            // to channel 0 and pin 5 to channel 2.
            if (digitalIndex >= 4)
            {
                inputVoltage -= ic.GroundVoltage;
                Arduino.AnalogToAVR((digitalIndex - 4) * 2, state,
                                    (int)Math.Round((inputVoltage / (ic.Is3V ? 3.3 : 5.0)) * 1024.0));
            }
            else
            {
                // Pins 0–3 pass their raw voltage.
                Arduino.DigitalToAVR(digitalIndex, state, inputVoltage);
            }
        }

        public void SerialWrite(string s)
        {
            ConsoleWrite(s);
        }

        /// <summary>
        /// The slot being appended to, and the count of finished lines, which stops at
        /// maxConsoleLines.
        /// </summary>
        int nextConsoleLineIndex = 0;
        int numConsoleLines = 0;
        readonly string[] consoleLines;
        private readonly Font consoleFont;

        void ConsoleWrite(string text)
        {
            // Appends to the current line only; the text is not split on newline characters.
            consoleLines[nextConsoleLineIndex] += text;
        }

        void ConsoleEndLine()
        {
            // Moves to the next slot (7 wraps to 0) and empties it, so once the buffer is full the
            // oldest line is overwritten.
            nextConsoleLineIndex = (nextConsoleLineIndex + 1)%maxConsoleLines;
            if (numConsoleLines < maxConsoleLines)
                numConsoleLines++;
            consoleLines[nextConsoleLineIndex] = "";
        }

        protected override void draw(IGraphics g)
        {
            // After an error, the message is drawn in red at the top left of the box instead of
            // the chip.
            if (errorMessage != null)
            {
                g.FillColor = Color.Red;
                g.DrawString(errorMessage, boundingBox.X, boundingBox.Y);
                g.FillColor = Color.White;
                return;
            }
            base.draw(g);
            if ((_flags & FLAG_SHOW_CONSOLE) != 0)
                DrawConsole(g);
        }

        private void DrawConsole(IGraphics g)
        {
            // The indexes start at nextConsoleLineIndex and wrap modulo 8. Empty lines are skipped
            // when drawing.
            var range = Enumerable.Range(0, numConsoleLines)
                                    .Select(x => (((nextConsoleLineIndex + x) % maxConsoleLines) + maxConsoleLines) % maxConsoleLines)
                                    .ToArray();
            // The widest line sets the box width; with no lines, DefaultIfEmpty makes it 0.
            var maxWidth = range.Select(i => g.MeasureString(consoleLines[i], consoleFont).Width).DefaultIfEmpty(0).Max();

            // Assume all lines are roughly the same height, so just use the first one
            var lineHeight = g.MeasureString(consoleLines.FirstOrDefault() ?? String.Empty, consoleFont).Height;
            var fullHeight = lineHeight * numConsoleLines;
            const int padding = 5;
            
            // End of console rectangle, just below the lower left corner of the pins rectangle
            var consoleDrawRect = new System.Drawing.RectangleF(
                                  boundingBox.Left, boundingBox.Bottom,
                                  maxWidth + padding*2, fullHeight + padding*2
                                  );

            // Draw the console background and border
            g.FillColor = g.DefaultFillColor;
            g.DrawRect(consoleDrawRect.X, consoleDrawRect.Y, consoleDrawRect.Width, consoleDrawRect.Height);

            // Next, iterate through the console lines and draw from the top, line-by-line
            float pixelsDown = padding;
            foreach (var lineIndex in range)
            {
                var text = consoleLines[lineIndex];
                if (text.Length == 0)
                    continue;
                var p = new CircuitPoint((int)(consoleDrawRect.X + padding), (int)(consoleDrawRect.Y + pixelsDown));
                g.SetFont(consoleFont);
                g.DrawLeftText(text, p);
                // Each drawn line moves the next one down by its measured height.
                pixelsDown += g.MeasureString(text, consoleFont).Height;
            }
        }

        public override void getInfo(string[] arr)
        {
            base.getInfo(arr);
            if (!isOn)
                arr[0] = Strings.Localize("halted");
            // The console's last line, when the program wrote one.
            var last = ConsoleLines.LastOrDefault();
            // The last info line is replaced by the console's latest non-empty line.
            if (last != null && arr.Length > 1)
                arr[arr.Length - 1] = "console: " + last;
        }

        /// <summary>
        /// The two nulls hold indexes 1 and 2 open, so the checkboxes land at 3 and 4 as
        /// setEditValue expects.
        /// </summary>
        public override IEnumerable<EditInfo> EditInfos => Numbered(new EditInfo("Code", code, ""), null, null,
            new EditInfo("Show console", (_flags & FLAG_SHOW_CONSOLE) != 0), new EditInfo("3 V", (_flags & FLAG_3V) != 0));

        public override void setEditValue(int n, EditInfo ei)
        {
            switch (n)
            {
                case 3:
                    if (ei.checkbox.Checked)
                        _flags |= FLAG_SHOW_CONSOLE;
                    else
                        _flags &= ~FLAG_SHOW_CONSOLE;

                    Circuit.setCircuitNeedsLayout(); // To show/hide the console
                    break;
                case 4:
                    if (ei.checkbox.Checked)
                        _flags |= FLAG_3V;
                    else
                        _flags &= ~FLAG_3V;

                    // The reset is applied in the next startIteration, and the circuit is
                    // restarted and analysed again.
                    needsReset = true;
                    Circuit.Start();
                    Circuit.SetNeedsAnalysis();
                    break;
                default:
                    // Index 0 and any index not listed above come here. They store the code, stop
                    // the program, set it on, clear the error and recompile on the next step.
                    code = ei.textf.Text;
                    Stop();
                    isOn = true;
                    errorMessage = null;
                    needsCompile = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Collects the compiler's messages in a list instead of printing them.
    /// </summary>
    public class ArduinoErrorPrinter : Printer
    {
        public readonly List<AbstractMessage> Errors = new List<AbstractMessage>();
        public override void Print(AbstractMessage msg)
        {
            Errors.Add(msg);
        }
    }
}
