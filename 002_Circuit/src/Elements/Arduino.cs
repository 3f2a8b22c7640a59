using System;
using System.Collections.Generic;
using CLanguage.Interpreter;

namespace Circuit.Elements
{
    /// <summary>
    /// A target voltage and the resistance it is driven through, as the board's pin table holds
    /// them.
    /// </summary>
    public struct V5<T>
    {
        public T Voltage;
        public T R;

        public V5(T voltage, T r)
        {
            Voltage = voltage;
            R = r;
        }
    }

    /// <summary>
    /// The levels a pin reports to the program.
    /// </summary>
    public static class BasicUtilities
    {
        public const int IsDigitalPinLow = 0;
        public const int IsDigitalPinHigh = 1;
    }

    /// <summary>
    /// The glue between an Arduino element and the program it runs: it compiles the sketch with
    /// the C interpreter, runs setup() once and loop() over and over, and turns what the sketch
    /// calls into commands for the element: pin changes, delays, console output, a halt.
    /// </summary>
    /// <remarks>
    /// One program runs at a time, as the element calls these members without saying which board
    /// it is. The sketch reaches the board through pinMode, digitalWrite, digitalRead,
    /// analogRead, analogWrite, delay, delayMicroseconds, millis, micros and Serial.begin, print,
    /// println and write.
    /// </remarks>
    public static class Arduino
    {
        public enum ConsoleAction
        {
            BeginLine,
            Endline,
            Print,
            Write,
        }

        /// <summary>
        /// What the program asks of the board next.
        /// </summary>
        public struct StepCommand
        {
            public bool IsReset;
            public bool IsPinStateChanged;
            public bool IsDelay;
            public bool IsHalt;
            public bool IsConsoleAction;

            public int Pin;
            public bool PinState;

            /// <summary>
            /// The delay in milliseconds.
            /// </summary>
            public double DelayDuration;

            public ConsoleAction ConsoleAction;
            public int ConsoleNumber;

            public static StepCommand Halt => new StepCommand { IsHalt = true };
            public static StepCommand Delay(double ms) => new StepCommand { IsDelay = true, DelayDuration = ms };
            public static StepCommand PinChanged(int pin, bool state) => new StepCommand { IsPinStateChanged = true, Pin = pin, PinState = state };
            public static StepCommand Console(ConsoleAction action, int number = 0) => new StepCommand { IsConsoleAction = true, ConsoleAction = action, ConsoleNumber = number };
        }

        /// <summary>
        /// The most calls run in search of the next command; a loop() that asks nothing of the
        /// board then waits a millisecond, as a busy sketch would.
        /// </summary>
        const int MaxCallsPerCommand = 10000;

        static IArduinoController _board;
        static CallInterpreter _program;
        static bool _setupDone;
        static readonly System.Collections.Generic.Queue<StepCommand> _pending = new System.Collections.Generic.Queue<StepCommand>();
        static readonly int[] _digitalIn = new int[32];
        static readonly Dictionary<int, int> _analogIn = new Dictionary<int, int>();

        /// <summary>
        /// The messages of the last compilation.
        /// </summary>
        public static ArduinoErrorPrinter LastErrors { get; private set; } = new ArduinoErrorPrinter();

        /// <summary>
        /// Compiles code for board and starts it from setup(). Compile errors are written to the
        /// board's console and the program halts.
        /// </summary>
        public static void Compile(string code, IArduinoController board)
        {
            _board = board;
            _pending.Clear();
            _setupDone = false;
            LastErrors = new ArduinoErrorPrinter();
            _program = new CallInterpreter(code, CreateMachine(), LastErrors);
            foreach (var error in LastErrors.Errors)
            {
                foreach (char ch in error.ToString())
                    _pending.Enqueue(StepCommand.Console(ConsoleAction.Write, ch));
                _pending.Enqueue(StepCommand.Console(ConsoleAction.Endline));
            }
            if (_program.HasErrors || !_program.HasFunction("loop"))
            {
                if (!_program.HasErrors)
                {
                    foreach (char ch in "error: the sketch has no loop()")
                        _pending.Enqueue(StepCommand.Console(ConsoleAction.Write, ch));
                    _pending.Enqueue(StepCommand.Console(ConsoleAction.Endline));
                }
                _program = null;
                return;
            }
            _program.Reset(_program.HasFunction("setup") ? "setup" : "loop");
            _setupDone = !_program.HasFunction("setup");
        }

        /// <summary>
        /// Runs the program until it asks something of the board, and returns that.
        /// </summary>
        public static StepCommand DelayEnded()
        {
            for (int calls = 0; _pending.Count == 0; calls++)
            {
                if (_program == null)
                    return StepCommand.Halt;
                if (calls == MaxCallsPerCommand)
                    return StepCommand.Delay(1);
                if (!_program.Step())
                {
                    // setup() or loop() returned: loop() runs again.
                    _setupDone = true;
                    _program.Reset("loop");
                }
            }
            return _pending.Dequeue();
        }

        /// <summary>
        /// The level of a digital pin, one of <see cref="BasicUtilities"/>.
        /// </summary>
        public static void InputFromAVR(int digitalIndex, int state)
        {
            if (digitalIndex >= 0 && digitalIndex < _digitalIn.Length)
                _digitalIn[digitalIndex] = state;
        }

        /// <summary>
        /// The 10-bit reading of an analog channel.
        /// </summary>
        public static void AnalogToAVR(int channel, int state, int value)
        {
            _analogIn[channel] = Math.Max(0, Math.Min(1023, value));
        }

        /// <summary>
        /// A digital pin's level and voltage.
        /// </summary>
        public static void DigitalToAVR(int digitalIndex, int state, double voltage)
        {
            InputFromAVR(digitalIndex, state);
        }

        static Machine CreateMachine()
        {
            var m = new Machine();
            m.Constants["HIGH"] = 1;
            m.Constants["LOW"] = 0;
            m.Constants["INPUT"] = 0;
            m.Constants["OUTPUT"] = 1;
            m.Constants["INPUT_PULLUP"] = 2;
            m.Constants["LED_BUILTIN"] = 13;
            m.Constants["true"] = 1;
            m.Constants["false"] = 0;
            for (int i = 0; i != 6; i++)
                m.Constants["A" + i] = 14 + i;

            m.AddInternalFunction("pinMode", a =>
            {
                var mode = Int(a, 1) == 1 ? PinMode.Output : Int(a, 1) == 2 ? PinMode.InputPullup : PinMode.Input;
                _board.SetDigitalPinMode(Int(a, 0), mode);
                return 0;
            });
            m.AddInternalFunction("digitalWrite", a =>
            {
                int pin = Int(a, 0);
                bool high = Int(a, 1) != 0;
                _board.SetDigitalPinVoltage(pin, high ? (_board.Is3V ? 3.3 : 5.0) : 0.0);
                _pending.Enqueue(StepCommand.PinChanged(pin, high));
                return 0;
            });
            m.AddInternalFunction("analogWrite", a =>
            {
                // The average of the PWM wave: duty 0-255 of the supply.
                int pin = Int(a, 0);
                double duty = Math.Max(0, Math.Min(255, Int(a, 1))) / 255.0;
                _board.SetDigitalPinVoltage(pin, duty * (_board.Is3V ? 3.3 : 5.0));
                _pending.Enqueue(StepCommand.PinChanged(pin, duty >= 0.5));
                return 0;
            });
            m.AddInternalFunction("digitalRead", a => _digitalIn[Math.Max(0, Math.Min(_digitalIn.Length - 1, Int(a, 0)))]);
            m.AddInternalFunction("analogRead", a =>
            {
                int pin = Int(a, 0);
                return _analogIn.TryGetValue(pin >= 14 ? pin - 14 : pin, out var v) ? v : 0;
            });
            m.AddInternalFunction("delay", a => { _pending.Enqueue(StepCommand.Delay(Int(a, 0))); return 0; });
            m.AddInternalFunction("delayMicroseconds", a => { _pending.Enqueue(StepCommand.Delay(Int(a, 0) / 1000.0)); return 0; });
            m.AddInternalFunction("millis", a => (int)(_board.SimTime * 1e3));
            m.AddInternalFunction("micros", a => (int)(_board.SimTime * 1e6));
            m.AddInternalFunction("Serial.begin", a => 0);
            m.AddInternalFunction("Serial.print", a => { Print(a); return 0; });
            m.AddInternalFunction("Serial.write", a => { Print(a); return 0; });
            m.AddInternalFunction("Serial.println", a =>
            {
                Print(a);
                _pending.Enqueue(StepCommand.Console(ConsoleAction.Endline));
                return 0;
            });
            return m;
        }

        static int Int(object[] args, int i) => i < args.Length && args[i] is int v ? v : 0;

        static void Print(object[] args)
        {
            if (args.Length == 0)
                return;
            if (args[0] is string s)
                foreach (char ch in s)
                    _pending.Enqueue(StepCommand.Console(ConsoleAction.Write, ch));
            else
                _pending.Enqueue(StepCommand.Console(ConsoleAction.Print, Int(args, 0)));
        }
    }
}
