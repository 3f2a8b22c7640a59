namespace Circuit.Elements
{
    /// <summary>
    /// How a pin of a board is used by the program running on it.
    /// </summary>
    public enum PinMode
    {
        Input,
        Output,
        InputPullup
    }

    /// <summary>
    /// The board an Arduino program runs on, as the program's glue sees it: its supply, its time,
    /// and how it drives its digital pins.
    /// </summary>
    public interface IArduinoController
    {
        bool Is3V { get; }
        double SimTime { get; }
        void SetNeedsAnalysis();
        double GroundVoltage { get; }
        void SetDigitalPinVoltage(int digitalIndex, double voltage);
        void SetDigitalPinMode(int digitalIndex, PinMode mode);
    }

    /// <summary>
    /// A pin of a board that can put out a PWM signal.
    /// </summary>
    public interface IBoardPin
    {
        void SetPwmVoltage(double simTime, double newFrequency, double dc);
    }
}
