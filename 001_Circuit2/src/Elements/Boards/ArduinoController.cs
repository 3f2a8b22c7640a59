/*
 * Sorts a board's pins and LEDs into the roles a controller drives. FromParticleBoard first gives
 * each pin an electrical type from its name, and only then builds the controller, whose
 * constructor picks the I2C and reset pins by those types.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Circuit.Elements;
using CLanguage.Interpreter;

namespace Circuit2.Elements.Boards
{
	public partial class ArduinoController
	{
		ArduinoController(string name, Port[] ports, BoardLed[] leds) : base(name, ports, leds, null)
		{
			var pins = ports.OfType<BoardPin>().ToArray();
			// The first LED whose name is on the list; null when none matches.
			powerLed = leds.FirstOrDefault(l => powerLedNames.Contains(l.Name));
			ledLed = leds.FirstOrDefault(l => ledNames.Contains(l.Name));
			sdas = pins.Where(p => p.ElectricalType == PortElectricalType.I2cSda).ToArray();
			scls = pins.Where(p => p.ElectricalType == PortElectricalType.I2cScl).ToArray();
			resets = pins.Where(p => p.ElectricalType == PortElectricalType.Reset).ToArray();
			// "D13" is digital pin 13; "A0" is the first analog pin.
			digitalPins = Enumerable.Range(0, MaxDigitialPins).Select(i => pins.Where(p => digitalPinRegex.Match(p.Name.ToLowerInvariant() + "_") is var m && m.Success && int.Parse(m.Groups[1].Value) == i).ToArray()).ToArray();
			// Taken in port order, not by number, so a board listing "A1" before "A0" keeps that
			// order; extra pins past MaxAnalogPins are dropped.
			analogPins = pins.Where(p => Regex.IsMatch(p.Name, "^a[0-9]+$", RegexOptions.IgnoreCase)).Take(MaxAnalogPins).ToArray();
			arduinoMachineInfo = new Lazy<Machine>(() => new Machine());
		}

		/// <summary>
		/// The controller of a board read from its file, its pins typed by their names.
		/// </summary>
		public static ArduinoController FromParticleBoard(string boardName, string fileName, Port[] ports, BoardLed[] leds)
		{
			foreach (var p in ports.OfType<BoardPin>())
			{
				// This must come before construction, since the constructor filters pins by
				// ElectricalType.
				p.ElectricalType = BoardControllers.ElectricalTypeOf(p.Name);
			}
			return new ArduinoController(boardName, ports, leds);
		}
	}
}
