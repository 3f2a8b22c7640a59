/*
 * Lists every board the app offers: 47 LibraryItem entries, all in the Boards category. The groups
 * appear in order: five Adafruit types, six Arduino types and thirty-six ParticleIot types, and
 * each board class declared in those three groups appears exactly once. Each entry pairs a display
 * text with a parameterless factory, so the text shown and the type created are tied together only
 * here. Arduino texts differ from their class names, while ParticleIot texts repeat the class
 * name.
 */
using UIKit;

namespace Circuit2.Elements.Boards
{
    /// <summary>
    /// Static and stateless apart from the one array, which is built the first time the class is
    /// touched. A board type reaches the library only by adding an entry here.
    /// </summary>
    public static class BoardsLibrary
    {
        /// <summary>
        /// The field is readonly, but the array elements can still be replaced. Entry order is
        /// array order. Every factory call runs a constructor, so each pick yields a fresh element
        /// with its own controller and never shares one between circuits. For example, choosing
        /// "Photon" twice gives two separate Photon instances.
        /// </summary>
        public static readonly LibraryItem[] Boards =
        {
            new LibraryItem(LibraryCategories.Boards, "Adafruit Alphanumeric-0.54-4x14-BACKPACK", () => new Adafruit.A054AlphanumericV01()),
            new LibraryItem(LibraryCategories.Boards, "Adafruit 0.5mm 4 Pin FPC Breakout", () => new Adafruit.A05mm4Pin()),
            new LibraryItem(LibraryCategories.Boards, "Adafruit Monochrome 128x64 OLED", () => new Adafruit.A096in128x64OledStemmaQt()),
            new LibraryItem(LibraryCategories.Boards, "Adafruit Mini TFT", () => new Adafruit.A096in160x80TftDisplay()),
            new LibraryItem(LibraryCategories.Boards, "Adafruit 10-DOF IMU", () => new Adafruit.A10dof()),
            new LibraryItem(LibraryCategories.Boards, "Arduino 2560Rev3e", () => new Arduino.Mega2560Rev3e()),
            new LibraryItem(LibraryCategories.Boards, "Arduino Uno Rev3e", () => new Arduino.UnoThRev3e()),
            new LibraryItem(LibraryCategories.Boards, "Arduino Zero", () => new Arduino.DueV02g()),
            new LibraryItem(LibraryCategories.Boards, "Arduino Uno rev 2", () => new Arduino.UnoRevgMu()),
            new LibraryItem(LibraryCategories.Boards, "Arduino Nano 33 IoT", () => new Arduino.Nano33bleV20()),
            new LibraryItem(LibraryCategories.Boards, "Arduino Nano 33 Ble", () => new Arduino.Nanov33()),
            new LibraryItem(LibraryCategories.Boards, "Adapterboardv02", () => new ParticleIot.Adapterboardv02()),
            new LibraryItem(LibraryCategories.Boards, "AssetTrackerV003", () => new ParticleIot.AssetTrackerV003()),
            new LibraryItem(LibraryCategories.Boards, "Autofeatherdoubler", () => new ParticleIot.Autofeatherdoubler()),
            new LibraryItem(LibraryCategories.Boards, "Autofeatherpower2", () => new ParticleIot.Autofeatherpower2()),
            new LibraryItem(LibraryCategories.Boards, "Autofeatherpower3", () => new ParticleIot.Autofeatherpower3()),
            new LibraryItem(LibraryCategories.Boards, "Core", () => new ParticleIot.Core()),
            new LibraryItem(LibraryCategories.Boards, "ElectronPowerBq24298", () => new ParticleIot.ElectronPowerBq24298()),
            new LibraryItem(LibraryCategories.Boards, "ElectronPowerMax8606", () => new ParticleIot.ElectronPowerMax8606()),
            new LibraryItem(LibraryCategories.Boards, "ElectronV012", () => new ParticleIot.ElectronV012()),
            new LibraryItem(LibraryCategories.Boards, "ElectronV020", () => new ParticleIot.ElectronV020()),
            new LibraryItem(LibraryCategories.Boards, "Featherab1805Li", () => new ParticleIot.Featherab1805Li()),
            new LibraryItem(LibraryCategories.Boards, "Featherab1805Sc", () => new ParticleIot.Featherab1805Sc()),
            new LibraryItem(LibraryCategories.Boards, "Feathertpl5010", () => new ParticleIot.Feathertpl5010()),
            new LibraryItem(LibraryCategories.Boards, "IndoorAirQualityShield", () => new ParticleIot.IndoorAirQualityShield()),
            new LibraryItem(LibraryCategories.Boards, "M81wire", () => new ParticleIot.M81wire()),
            new LibraryItem(LibraryCategories.Boards, "M8420ma", () => new ParticleIot.M8420ma()),
            new LibraryItem(LibraryCategories.Boards, "M8breakout4", () => new ParticleIot.M8breakout4()),
            new LibraryItem(LibraryCategories.Boards, "M8Gpio", () => new ParticleIot.M8Gpio()),
            new LibraryItem(LibraryCategories.Boards, "M8KeypadLcd", () => new ParticleIot.M8KeypadLcd()),
            new LibraryItem(LibraryCategories.Boards, "M8Level", () => new ParticleIot.M8Level()),
            new LibraryItem(LibraryCategories.Boards, "M8Quad420maBoost", () => new ParticleIot.M8Quad420maBoost()),
            new LibraryItem(LibraryCategories.Boards, "M8RelayDualLatching", () => new ParticleIot.M8RelayDualLatching()),
            new LibraryItem(LibraryCategories.Boards, "M8RelayQuad", () => new ParticleIot.M8RelayQuad()),
            new LibraryItem(LibraryCategories.Boards, "M8Thermocouple", () => new ParticleIot.M8Thermocouple()),
            new LibraryItem(LibraryCategories.Boards, "Max6120", () => new ParticleIot.Max6120()),
            new LibraryItem(LibraryCategories.Boards, "Motorshield", () => new ParticleIot.Motorshield()),
            new LibraryItem(LibraryCategories.Boards, "Photon", () => new ParticleIot.Photon()),
            new LibraryItem(LibraryCategories.Boards, "PhotonV019", () => new ParticleIot.PhotonV019()),
            new LibraryItem(LibraryCategories.Boards, "PhotonV100", () => new ParticleIot.PhotonV100()),
            new LibraryItem(LibraryCategories.Boards, "ProgrammerShield", () => new ParticleIot.ProgrammerShield()),
            new LibraryItem(LibraryCategories.Boards, "RelayShield", () => new ParticleIot.RelayShield()),
            new LibraryItem(LibraryCategories.Boards, "Rgbbreakoutboard", () => new ParticleIot.Rgbbreakoutboard()),
            new LibraryItem(LibraryCategories.Boards, "SocketV1", () => new ParticleIot.SocketV1()),
            new LibraryItem(LibraryCategories.Boards, "Somusb2", () => new ParticleIot.Somusb2()),
            new LibraryItem(LibraryCategories.Boards, "Trackerbase2", () => new ParticleIot.Trackerbase2()),
            new LibraryItem(LibraryCategories.Boards, "Trackerbaseexp2", () => new ParticleIot.Trackerbaseexp2()),
        };
    }
}
