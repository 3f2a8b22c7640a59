using UIKit;

namespace Circuit2.Elements.Boards
{
    /// <summary>
    /// Boards listed here are offered in the add-part catalogue in this order.
    /// </summary>
    public static class BoardsLibrary
    {
        /// <summary>
        /// Each create lambda makes a new instance, so adding a board twice gives two independent
        /// elements. Display names need not match class names; "Arduino Zero", for example, creates
        /// DueV02g.
        /// </summary>
        public static readonly LibraryItem[] Boards =
        {
            new LibraryItem { name = "Adafruit Alphanumeric-0.54-4x14-BACKPACK", create = () => new Adafruit.A054AlphanumericV01() },
            new LibraryItem { name = "Adafruit 0.5mm 4 Pin FPC Breakout", create = () => new Adafruit.A05mm4Pin() },
            new LibraryItem { name = "Adafruit Monochrome 128x64 OLED", create = () => new Adafruit.A096in128x64OledStemmaQt() },
            new LibraryItem { name = "Adafruit Mini TFT", create = () => new Adafruit.A096in160x80TftDisplay() },
            new LibraryItem { name = "Adafruit 10-DOF IMU", create = () => new Adafruit.A10dof() },
            new LibraryItem { name = "Arduino 2560Rev3e", create = () => new Arduino.Mega2560Rev3e() },
            new LibraryItem { name = "Arduino Uno Rev3e", create = () => new Arduino.UnoThRev3e() },
            new LibraryItem { name = "Arduino Zero", create = () => new Arduino.DueV02g() },
            new LibraryItem { name = "Arduino Uno rev 2", create = () => new Arduino.UnoRevgMu() },
            new LibraryItem { name = "Arduino Nano 33 IoT", create = () => new Arduino.Nano33bleV20() },
            new LibraryItem { name = "Arduino Nano 33 Ble", create = () => new Arduino.Nanov33() },
            new LibraryItem { name = "Adapterboardv02", create = () => new ParticleIot.Adapterboardv02() },
            new LibraryItem { name = "AssetTrackerV003", create = () => new ParticleIot.AssetTrackerV003() },
            new LibraryItem { name = "Autofeatherdoubler", create = () => new ParticleIot.Autofeatherdoubler() },
            new LibraryItem { name = "Autofeatherpower2", create = () => new ParticleIot.Autofeatherpower2() },
            new LibraryItem { name = "Autofeatherpower3", create = () => new ParticleIot.Autofeatherpower3() },
            new LibraryItem { name = "Core", create = () => new ParticleIot.Core() },
            new LibraryItem { name = "ElectronPowerBq24298", create = () => new ParticleIot.ElectronPowerBq24298() },
            new LibraryItem { name = "ElectronPowerMax8606", create = () => new ParticleIot.ElectronPowerMax8606() },
            new LibraryItem { name = "ElectronV012", create = () => new ParticleIot.ElectronV012() },
            new LibraryItem { name = "ElectronV020", create = () => new ParticleIot.ElectronV020() },
            new LibraryItem { name = "Featherab1805Li", create = () => new ParticleIot.Featherab1805Li() },
            new LibraryItem { name = "Featherab1805Sc", create = () => new ParticleIot.Featherab1805Sc() },
            new LibraryItem { name = "Feathertpl5010", create = () => new ParticleIot.Feathertpl5010() },
            new LibraryItem { name = "IndoorAirQualityShield", create = () => new ParticleIot.IndoorAirQualityShield() },
            new LibraryItem { name = "M81wire", create = () => new ParticleIot.M81wire() },
            new LibraryItem { name = "M8420ma", create = () => new ParticleIot.M8420ma() },
            new LibraryItem { name = "M8breakout4", create = () => new ParticleIot.M8breakout4() },
            new LibraryItem { name = "M8Gpio", create = () => new ParticleIot.M8Gpio() },
            new LibraryItem { name = "M8KeypadLcd", create = () => new ParticleIot.M8KeypadLcd() },
            new LibraryItem { name = "M8Level", create = () => new ParticleIot.M8Level() },
            new LibraryItem { name = "M8Quad420maBoost", create = () => new ParticleIot.M8Quad420maBoost() },
            new LibraryItem { name = "M8RelayDualLatching", create = () => new ParticleIot.M8RelayDualLatching() },
            new LibraryItem { name = "M8RelayQuad", create = () => new ParticleIot.M8RelayQuad() },
            new LibraryItem { name = "M8Thermocouple", create = () => new ParticleIot.M8Thermocouple() },
            new LibraryItem { name = "Max6120", create = () => new ParticleIot.Max6120() },
            new LibraryItem { name = "Motorshield", create = () => new ParticleIot.Motorshield() },
            new LibraryItem { name = "Photon", create = () => new ParticleIot.Photon() },
            new LibraryItem { name = "PhotonV019", create = () => new ParticleIot.PhotonV019() },
            new LibraryItem { name = "PhotonV100", create = () => new ParticleIot.PhotonV100() },
            new LibraryItem { name = "ProgrammerShield", create = () => new ParticleIot.ProgrammerShield() },
            new LibraryItem { name = "RelayShield", create = () => new ParticleIot.RelayShield() },
            new LibraryItem { name = "Rgbbreakoutboard", create = () => new ParticleIot.Rgbbreakoutboard() },
            new LibraryItem { name = "SocketV1", create = () => new ParticleIot.SocketV1() },
            new LibraryItem { name = "Somusb2", create = () => new ParticleIot.Somusb2() },
            new LibraryItem { name = "Trackerbase2", create = () => new ParticleIot.Trackerbase2() },
            new LibraryItem { name = "Trackerbaseexp2", create = () => new ParticleIot.Trackerbaseexp2() },
        };
    }
}
