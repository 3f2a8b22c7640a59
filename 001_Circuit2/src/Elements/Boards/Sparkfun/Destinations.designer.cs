using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Circuit2.Elements.Boards.Sparkfun
{
	public class GatorbytesButtonBoard: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GatorbytesButtonBoard()
        {

        }
	}
	public class GatorbytesLedBoard: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GatorbytesLedBoard()
        {

        }
	}
	public class GatorbytesSensorBoard: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GatorbytesSensorBoard()
        {

        }
	}
	public class GatorEnvironment: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GatorEnvironment()
        {

        }
	}
	public class Gatorlog: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Gatorlog()
        {

        }
	}
	public class Gatormicrophone: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Gatormicrophone()
        {

        }
	}
	public class Gatorparticle: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Gatorparticle()
        {

        }
	}
	public class GatorRtc: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GatorRtc()
        {

        }
	}
	public class GatorUv: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GatorUv()
        {

        }
	}
	public class GeigerCounter: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GeigerCounter()
        {

        }
	}
	public class Gp2106Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Gp2106Breakout()
        {

        }
	}
	public class GpioBlock: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GpioBlock()
        {

        }
	}
	public class GpsBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GpsBreakout()
        {

        }
	}
	public class GpsEvaluationBoardGp2106: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GpsEvaluationBoardGp2106()
        {

        }
	}
	public class GpsNeoM9nAnt: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GpsNeoM9nAnt()
        {

        }
	}
	public class GpsNeoM9nUfl: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GpsNeoM9nUfl()
        {

        }
	}
	public class GpsShield: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GpsShield()
        {

        }
	}
	public class GramPiano: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GramPiano()
        {

        }
	}
	public class GraphicLcdBackpack: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GraphicLcdBackpack()
        {

        }
	}
	public class GyratorEq: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GyratorEq()
        {

        }
	}
	public class GyroBreakoutL3g4200d: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GyroBreakoutL3g4200d()
        {

        }
	}
	public class GyroBreakoutLpy503al: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GyroBreakoutLpy503al()
        {

        }
	}
	public class H2ohno: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public H2ohno()
        {

        }
	}
	public class HapticMotorDriverDrv2605lV20: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HapticMotorDriverDrv2605lV20()
        {

        }
	}
	public class Hih6130Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Hih6130Breakout()
        {

        }
	}
	public class Hmc5883lBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Hmc5883lBreakout()
        {

        }
	}
	public class Hmc6343Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Hmc6343Breakout()
        {

        }
	}
	public class Htu21dBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Htu21dBreakout()
        {

        }
	}
	public class HumiditySensorBreakoutHih4030: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HumiditySensorBreakoutHih4030()
        {

        }
	}
	public class Hx711LoadCell: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Hx711LoadCell()
        {

        }
	}
	public class I2cExpanderPcf8575: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public I2cExpanderPcf8575()
        {

        }
	}
	public class I2sAudioBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public I2sAudioBreakout()
        {

        }
	}
	public class IcdIcd2: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IcdIcd2()
        {

        }
	}
	public class ImuBreakoutIcm20948: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImuBreakoutIcm20948()
        {

        }
	}
	public class ImuDigitalComboBoard6DegreesOfFreedomItg3200Adxl345: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImuDigitalComboBoard6DegreesOfFreedomItg3200Adxl345()
        {

        }
	}
	public class ImuFusionBoard: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImuFusionBoard()
        {

        }
	}
	public class Ina169Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Ina169Breakout()
        {

        }
	}
	public class InfraredProximityBreakoutVcnl4000: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfraredProximityBreakoutVcnl4000()
        {

        }
	}
	public class IrReceiver: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IrReceiver()
        {

        }
	}
	public class IrThermometerEvalMlx90614: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IrThermometerEvalMlx90614()
        {

        }
	}
	public class Isd1932BreakoutV21: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Isd1932BreakoutV21()
        {

        }
	}
	public class Isl29125Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Isl29125Breakout()
        {

        }
	}
	public class JoystickBreakoutV12: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public JoystickBreakoutV12()
        {

        }
	}
	public class JoystickShieldKit: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public JoystickShieldKit()
        {

        }
	}
	public class L6470Autodriver: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public L6470Autodriver()
        {

        }
	}
	public class Largedigitdriver: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Largedigitdriver()
        {

        }
	}
	public class LargeDigitShield: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LargeDigitShield()
        {

        }
	}
	public class LcdTftBreakout1in8128x160: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LcdTftBreakout1in8128x160()
        {

        }
	}
	public class LedArray8x7: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LedArray8x7()
        {

        }
	}
	public class LedRingcoder: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LedRingcoder()
        {

        }
	}
	public class LevelTranslatorPca9306: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LevelTranslatorPca9306()
        {

        }
	}
	public class LilSoundieAudioPlayer: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LilSoundieAudioPlayer()
        {

        }
	}
	public class LilyminiProtosnap: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LilyminiProtosnap()
        {

        }
	}
	public class LilypadButton: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LilypadButton()
        {

        }
	}
	public class LilypadCoincellBattery: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LilypadCoincellBattery()
        {

        }
	}
	public class LilypadLed5pcs: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LilypadLed5pcs()
        {

        }
	}
	public class LilypadPowerSupply: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LilypadPowerSupply()
        {

        }
	}
	public class LilypadRainbowLedV02: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LilypadRainbowLedV02()
        {

        }
	}
	public class LilypadReed: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LilypadReed()
        {

        }
	}
	public class LilypadSimblee: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LilypadSimblee()
        {

        }
	}
	public class LilypadSlideSwitch: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LilypadSlideSwitch()
        {

        }
	}
	public class LilypadSwitchedBattery: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LilypadSwitchedBattery()
        {

        }
	}
	public class LineFollowerArray: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LineFollowerArray()
        {

        }
	}
	public class LipoChargerBasicMicrousb: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LipoChargerBasicMicrousb()
        {

        }
	}
	public class LipoChargerBasicMiniusb: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LipoChargerBasicMiniusb()
        {

        }
	}
	public class Lipochargerbooster5v1a: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Lipochargerbooster5v1a()
        {

        }
	}
	public class LipoChargerPlus: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LipoChargerPlus()
        {

        }
	}
	public class LipoFuelGauge: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LipoFuelGauge()
        {

        }
	}
	public class LiPowerBoostConverter: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LiPowerBoostConverter()
        {

        }
	}
	public class Lipowershield: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Lipowershield()
        {

        }
	}
	public class Lis3dhBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Lis3dhBreakout()
        {

        }
	}
	public class Lmd1820xBreakoutV12: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Lmd1820xBreakoutV12()
        {

        }
	}
	public class LoadSensorCombinator: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoadSensorCombinator()
        {

        }
	}
	public class LogicLevelBidirectional: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LogicLevelBidirectional()
        {

        }
	}
	public class LogicLevelConverter: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LogicLevelConverter()
        {

        }
	}
	public class Logomatic: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Logomatic()
        {

        }
	}
	public class Lp55231Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Lp55231Breakout()
        {

        }
	}
	public class Ls20126BreakoutV11: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Ls20126BreakoutV11()
        {

        }
	}
	public class Lsm303BreakoutBoardV12: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Lsm303BreakoutBoardV12()
        {

        }
	}
	public class Lsm303c6DofImuBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Lsm303c6DofImuBreakout()
        {

        }
	}
	public class Lsm6ds3Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Lsm6ds3Breakout()
        {

        }
	}
	public class Lsm9ds0Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Lsm9ds0Breakout()
        {

        }
	}
	public class Lsm9ds1Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Lsm9ds1Breakout()
        {

        }
	}
	public class Ltc4150Bob: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Ltc4150Bob()
        {

        }
	}
	public class Ludusprotoshield: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Ludusprotoshield()
        {

        }
	}
	public class Lumidrive: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Lumidrive()
        {

        }
	}
	public class MachinelearningMmCarrier: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MachinelearningMmCarrier()
        {

        }
	}
	public class Mag3110Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mag3110Breakout()
        {

        }
	}
	public class MagicianEncoder: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MagicianEncoder()
        {

        }
	}
	public class MagjackBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MagjackBreakout()
        {

        }
	}
	public class MakeyMakey: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MakeyMakey()
        {

        }
	}
	public class Max30101Qwiic: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Max30101Qwiic()
        {

        }
	}
	public class Max30105Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Max30105Breakout()
        {

        }
	}
	public class Max3232Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Max3232Breakout()
        {

        }
	}
	public class Mcp4725Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mcp4725Breakout()
        {

        }
	}
	public class MegaProMini33v: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MegaProMini33v()
        {

        }
	}
	public class MegaProV13: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MegaProV13()
        {

        }
	}
	public class MegaShieldV13: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MegaShieldV13()
        {

        }
	}
	public class Mg2639CellularShield: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mg2639CellularShield()
        {

        }
	}
	public class MicPreampV12: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MicPreampV12()
        {

        }
	}
	public class MicroBitBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MicroBitBreakout()
        {

        }
	}
	public class MicroBitMotoBit: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MicroBitMotoBit()
        {

        }
	}
	public class MicromodDataloggingCarrierboard: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MicromodDataloggingCarrierboard()
        {

        }
	}
	public class MicromodInputAndDisplayCarrier: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MicromodInputAndDisplayCarrier()
        {

        }
	}
	public class MicroOledBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MicroOledBreakout()
        {

        }
	}
	public class MicropressureSensor: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MicropressureSensor()
        {

        }
	}
	public class MicrosdBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MicrosdBreakout()
        {

        }
	}
	public class MicrosdShield: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MicrosdShield()
        {

        }
	}
	public class MicrosdSniffer: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MicrosdSniffer()
        {

        }
	}
	public class Microview: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Microview()
        {

        }
	}
	public class Microviewusb: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Microviewusb()
        {

        }
	}
	public class MidiBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MidiBreakout()
        {

        }
	}
	public class MidiShield: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MidiShield()
        {

        }
	}
	public class MiniFetShield: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MiniFetShield()
        {

        }
	}
	public class Minigen: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Minigen()
        {

        }
	}
	public class Minimoto: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Minimoto()
        {

        }
	}
	public class MiniusbBreakoutV13: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MiniusbBreakoutV13()
        {

        }
	}
	public class MipProminiPack: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MipProminiPack()
        {

        }
	}
	public class MipProtoBack: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MipProtoBack()
        {

        }
	}
	public class MipProtoPack: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MipProtoPack()
        {

        }
	}
	public class Ml8511Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Ml8511Breakout()
        {

        }
	}
	public class Mlx90640QwiicBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mlx90640QwiicBreakout()
        {

        }
	}
	public class Mma8452qBreakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mma8452qBreakout()
        {

        }
	}
	public class MonoAudioAmpTpa2005d1: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MonoAudioAmpTpa2005d1()
        {

        }
	}
	public class MosfetPowerControlKit: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MosfetPowerControlKit()
        {

        }
	}
	public class MosfetPowerController: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MosfetPowerController()
        {

        }
	}
	public class MotorDriverTb6612fngV11: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MotorDriverTb6612fngV11()
        {

        }
	}
	public class Mp3BreakoutVs1033d: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mp3BreakoutVs1033d()
        {

        }
	}
	public class Mp3BreakoutVs1063: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mp3BreakoutVs1063()
        {

        }
	}
	public class Mp3shield: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mp3shield()
        {

        }
	}
	public class Mp3Trigger: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mp3Trigger()
        {

        }
	}
	public class Mpl3115a2Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mpl3115a2Breakout()
        {

        }
	}
	public class Mpr121Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mpr121Breakout()
        {

        }
	}
	public class Mpr121BreakoutV13: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mpr121BreakoutV13()
        {

        }
	}
	public class Mpr121CapTouchKeypad: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mpr121CapTouchKeypad()
        {

        }
	}
	public class Mpu9150Breakout: EagleBoard
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mpu9150Breakout()
        {

        }
	}
}
