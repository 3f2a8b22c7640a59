/*
 * Electrical roles a port can play: ground, supply rails, reset, and serial, I2C and SPI lines.
 * Unknown is 0.
 */
namespace Circuit2.Elements
{
	public enum PortElectricalType
	{
		Unknown = 0,
		Gnd = 1,
		Vss = 2,
		Vcc = 3,
		Vdd = 4,
		V3 = 5,
		V5 = 6,
		V12 = 7,
		Vin = 8,
		Vbat = 9,
		Vusb = 10,
		Reset = 11,
		SerialTx = 12,
		SerialRx = 13,
		I2cScl = 14,
		I2cSda = 15,
		SpiMosi = 16,
		SpiMiso = 17,
		SpiSck = 18,
		PowerVin3v3 = 19,
		PowerVin5v = 20,
	}
}
