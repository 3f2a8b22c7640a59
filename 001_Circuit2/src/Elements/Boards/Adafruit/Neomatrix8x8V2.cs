/*
 * Declares a flat set of board types, each a public class that derives from EagleBoard and adds no
 * fields, methods or overrides. Every instance therefore carries only the state and behavior
 * EagleBoard defines, and the classes differ from one another, and from EagleBoard, only by their
 * runtime type. No class here refers to another, so they share no state and need no order of
 * calls.
 */
namespace Circuit2.Elements.Boards.Adafruit
{
    /// <summary>
    /// Has an empty body, so it gets the default public parameterless constructor the language
    /// supplies, which runs EagleBoard's construction with no arguments. The same holds for every
    /// class below. Declaring a constructor with parameters here would remove that default, and any
    /// code that creates the type with no arguments would then fail to build.
    /// </summary>
    public class Neomatrix8x8 : EagleBoard
    {}

    /// <summary>
    /// Has the same members as Neomatrix8x8 but does not derive from it, so a type check for one
    /// never matches an instance of the other. Code that must treat both alike has to test for each
    /// one, or for EagleBoard.
    /// </summary>
    public class Neomatrix8x8V2 : EagleBoard
    {}

    /// <summary>
    /// These classes are concrete and implement nothing, so EagleBoard cannot have any abstract
    /// member left unimplemented. Adding one there would stop every class in this namespace from
    /// building until each one overrides it.
    /// </summary>
    public class Neoparticle24 : EagleBoard
    {}

    public class NeopixelRing12 : EagleBoard
    {}
    
    public class NeopixelRing24 : EagleBoard
    {
    }

    /// <summary>
    /// Is a sibling of NeopixelRing24, not a subtype of it, so a parameter or cast typed as
    /// NeopixelRing24 rejects instances of this class even though both expose identical members.
    /// </summary>
    public class NeopixelRing24B : EagleBoard
    {}

    public class NeopixelShieldV2 : EagleBoard
    {
    }

    public class Neopxl8Friend : EagleBoard 
    { }

    public class NonLatchingRelayBreakout : EagleBoard 
    { }

    public class Oled128x32Mono : EagleBoard 
    {}

    public class Oled128x32MonoI2c : EagleBoard
    { }

    public class Oled128x32MonoI2cStemmaQtRevB : EagleBoard
    {}

    public class OledFeatherwing : EagleBoard
    { }


    public class Pa1010dMiniGps : EagleBoard {}

    public class Pam8302 : EagleBoard { }

    public class Pca9685RevC : EagleBoard 
    {
    }

    public class Pcf8523Rtc : EagleBoard 
    {}

    public class Pcf8591 : EagleBoard
    {}

    public class Pct2075 : EagleBoard 
    {}

    public class PermaProtoBonnet : EagleBoard 
    {}

    public class PermaProtoPiFullSize : EagleBoard { }

    public class PermaProtoPiHalfSize : EagleBoard { }

    public class PermaProtoPiQuarterSize : EagleBoard { }

    public class PigrrlButtonpcb : EagleBoard
    {}

    public class PigrrlZeroButtonpad : EagleBoard 
    {}

    public class PirtcPcf8523 : EagleBoard 
    {}

    public class Pitft24inHat : EagleBoard
    {}

    public class Pitft28inchResistivePcb : EagleBoard
    {}

    public class Pitft32in : EagleBoard
    {}

    public class Piuart : EagleBoard
    {
    }

    public class Pixie : EagleBoard 
    {}

    public class Pmsa003i : EagleBoard 
    {
    }

    public class Pn532BreakoutV14 : EagleBoard
    {}

    public class Pn532BreakoutV16 : EagleBoard
    {}

    public class Pn532ShieldV10 : EagleBoard
    {}

    public class Pn532ShieldV13 : EagleBoard
    {}

    public class Powerboost1000Basic : EagleBoard 
    {
    }

    public class Powerboost1000cRevB : EagleBoard
    { }

    public class Powerboost500Basic : EagleBoard 
    {}

    public class Powerboost500c : EagleBoard
    {}

    public class PowerboostShield : EagleBoard
    {}
    
    public class PowerrelayWing : EagleBoard
    {}


    public class PowerSwitch : EagleBoard 
    { }

    public class ProtoPiPlate : EagleBoard
    {}

    public class ProTrinket3v3 : EagleBoard 
    {
    }

    public class ProTrinket5v0 : EagleBoard
    {
    }

    public class ProtrinketBackpack : EagleBoard 
    {
    }

    public class PwmServoShield : EagleBoard 
    {
    }

    public class QualiaDriver : EagleBoard 
    {
    }

    public class Ra8875TftBreakout : EagleBoard
    {}

    public class RadioFeatherwing : EagleBoard 
    {}

    public class RelayFeatherwing : EagleBoard
    {}


    public class RfmLoraBreakout : EagleBoard 
    {}

    public class Rgblcdplate : EagleBoard 
    {}

    public class Rgblcdshield : EagleBoard
    {}

    public class RgbMatrixHat : EagleBoard
    {
    }

    public class RgbMatrixShield : EagleBoard 
    {}

    public class SdioMicrosd : EagleBoard
    {}

    public class ServoBonnetRevB : EagleBoard 
    {}

    public class ServoHatRevA : EagleBoard 
    {
    }

    public class Sgp30RevC : EagleBoard 
    {}

    public class Sharpmemorydisplay : EagleBoard 
    {}

    public class Sht31Breakout : EagleBoard 
    {}

    public class Shtc3 : EagleBoard
    {}

    public class Si1145Breakout : EagleBoard 
    {}

    public class Si471xPcb : EagleBoard
    {}

    public class Si5351a : EagleBoard 
    {}

    public class Si7021Original : EagleBoard 
    {}

    public class Si7021TemperatureAndHumidity : EagleBoard
    {}

    public class Sim808Breakout : EagleBoard 
    {}

    public class SmtDataloggerShield : EagleBoard 
    {}

    public class SmtDataloggerShieldRevB : EagleBoard 
    {}

    public class SmtDataloggerShieldRevC : EagleBoard 
    {}

    public class SoicTssop8300milDip : EagleBoard
    {}

    public class SpiFram : EagleBoard 
    {}

    public class SpiFram2And4Mbit : EagleBoard
    {}

    public class Spw2430SiliconMicRevB : EagleBoard
    {}

    public class St25dv16 : EagleBoard
    {}

    public class Stmpe610 : EagleBoard
    {}

    public class SuperLuckyMultiFpc : EagleBoard 
    {}

    public class SwdBreakout : EagleBoard 
    {}

    public class Tb6612 : EagleBoard
    {}

    public class Tca9548a : EagleBoard 
    {}

    public class TCobbler : EagleBoard
    {}

    public class TCobblerPlus : EagleBoard 
    {}

    public class Tcs34725 : EagleBoard
    {}

    public class TerminalFeatherwing : EagleBoard 
    {}

    public class Tfp401To40pinTft : EagleBoard
    {}

    public class Tft144Breakout : EagleBoard 
    {}

    public class Tft144BreakoutRevB : EagleBoard
    {}

    public class Tftlcd8bit : EagleBoard
    {}


    public class Timesquare : EagleBoard 
    {}

    public class Tlc5947 : EagleBoard
    {}

    public class Tlc59711V1 : EagleBoard
    {}

    public class Tlv493d : EagleBoard
    {}


    public class Tmp006 : EagleBoard
    {}

    public class Tpa2016d2 : EagleBoard
    {}

    public class Tpl5110 : EagleBoard 
    {}

    public class Tpl5111ResetEnableTimer : EagleBoard 
    {}

    public class Tps61023 : EagleBoard
    {}

    public class Trellis4x43mmHt16k33 : EagleBoard
    {}

    public class Trinket33v : EagleBoard 
    {}

    public class Trinket3vMicrousb : EagleBoard 
    {}

    public class Trinket5v : EagleBoard
    {}

    public class Trinket5vMicrousb : EagleBoard
    {}

    public class Triplewing : EagleBoard 
    {}

    
    public class Ts2012Tpa2012ClassDAudioAmp : EagleBoard
    {}

    public class Tsl25615vRevA : EagleBoard
    {}

    public class Tsl2561V01 : EagleBoard 
    {}

    public class Tsl2591 : EagleBoard 
    {}

    /// <summary>
    /// Adds nothing beyond Tsl2591, so both resolve every inherited member in the same way. Only
    /// type checks or lookups keyed by type can tell their instances apart.
    /// </summary>
    public class Tsl2591Original : EagleBoard 
    {
    }

    public class Tvbgone3 : EagleBoard 
    {}

    public class Txb0104 : EagleBoard
    { }

    public class Txb0108 : EagleBoard
    {}

    public class Uda1334I2sDac : EagleBoard
    {}


    public class UltimateGps : EagleBoard
    {}

    public class UltimateGpsHat : EagleBoard
    {}

    public class UltimateGpsUsb : EagleBoard
    {}

    public class Usbboarduino20 : EagleBoard 
    {
    }

    public class UsbCMicrolipoCharger : EagleBoard
    {}

    public class UsbIsolator : EagleBoard
    {}

    public class UsbLiionLipolyCharger : EagleBoard
    {}

    public class UsbPowerGauge : EagleBoard 
    {}

    public class UsbSerialCharLcd : EagleBoard 
    {}

    public class UsbTypeCDownstreamBreakoutRevB : EagleBoard
    {}

    public class Vcnl4000 : EagleBoard
    {}

    public class Vcnl4010 : EagleBoard 
    {}

    public class Vcnl4040 : EagleBoard 
    {}

    public class Veml6070 : EagleBoard 
    {}

    public class Veml6075 : EagleBoard
    {
    }

    public class Veml7700 : EagleBoard 
    {}

    public class VerterTps630602aBoostbuck : EagleBoard 
    {}

    public class Vl530xStemmaQt : EagleBoard
    {}

    public class Vl53l0x : EagleBoard 
    {}

    public class Vl6180TimeOfFlightSensor : EagleBoard 
    {}

    public class Vl6180x : EagleBoard
    {}

    public class Vs1053Breakout : EagleBoard
    {}

    public class Winc1500Breakout : EagleBoard
    {}

    /// <summary>
    /// None of these classes is sealed, so each one, this last one included, can serve as a base
    /// for a further type. Such a subclass can override only what EagleBoard marks virtual or
    /// abstract, because these classes add nothing of their own to override.
    /// </summary>
    public class Winc1500Shield : EagleBoard
    {}

}
