using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Circuit {
/// <summary>
/// Entry point for loading netlist text into a circuit.
/// </summary>
public class SpiceReader
{
	const int Grid = 64;

	/// <summary>
	/// Replaces the circuit with the netlist's resistors, capacitors, diodes and voltage and
	/// current sources (DC, or SIN for a sine). Each node becomes a row of wires, ground ("0")
	/// the lowest with a ground on it, and each part stands upright in a column of its own from
	/// its first node's row to its second's. The first line is the title; "*" lines are comments,
	/// "+" lines continue the one before, ".end" ends the netlist and other "." lines are not
	/// read. A part of another kind is reported as a warning and left out.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Read(string text, CirSim circuit)
	{
		var lines = new List<string>();
		foreach (var raw in text.Split('\n').Skip(1)) {
			var line = raw.Trim();
			if (line.StartsWith("+") && lines.Count > 0)
				lines[lines.Count - 1] += " " + line.Substring(1);
			else if (line.Length > 0 && line[0] != '*')
				lines.Add(line);
		}
		var parts = new List<(string Dump, string N1, string N2)>();
		foreach (var line in lines.TakeWhile(l => !l.StartsWith(".end", StringComparison.OrdinalIgnoreCase))) {
			if (line[0] == '.')
				continue;
			var f = Regex.Replace(line, @"[(),]", " ").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			string values = null;
			switch (f.Length < 3 ? ' ' : char.ToUpperInvariant(line[0])) {
			case 'R':
				values = f.Length > 3 ? "r {0} " + Number(f[3]) : null;
				break;
			case 'C':
				values = f.Length > 3 ? "c {0} " + Number(f[3]) : null;
				break;
			case 'D':
				values = "d {0}";
				break;
			case 'V':
			case 'I':
				values = (char.ToUpperInvariant(line[0]) == 'V' ? "v" : "i") + " {0} " + Source(f.Skip(3).ToArray());
				break;
			}
			if (values == null) {
				circuit.ReportWarning("SPICE: not read: " + line, null);
				continue;
			}
			// A voltage source's second post is its positive end.
			bool positiveSecond = char.ToUpperInvariant(line[0]) == 'V';
			parts.Add((values, positiveSecond ? f[2] : f[1], positiveSecond ? f[1] : f[2]));
		}

		bool IsGround(string n) => n == "0" || n.Equals("gnd", StringComparison.OrdinalIgnoreCase);
		var nodes = parts.SelectMany(p => new[] { p.N1, p.N2 }).Where(n => !IsGround(n)).Distinct().ToList();
		int Row(string n) => IsGround(n) ? (nodes.Count + 1) * Grid : (nodes.IndexOf(n) + 1) * Grid;

		var dump = new StringBuilder();
		var posts = new Dictionary<string, List<int>>();
		for (int k = 0; k != parts.Count; k++) {
			var p = parts[k];
			int x = (k + 1) * Grid;
			dump.AppendLine(string.Format(CultureInfo.InvariantCulture, p.Dump, x + " " + Row(p.N1) + " " + x + " " + Row(p.N2) + " 0"));
			foreach (var n in new[] { p.N1, p.N2 }) {
				if (!posts.TryGetValue(n, out var xs))
					posts[n] = xs = new List<int>();
				xs.Add(x);
			}
		}
		foreach (var node in posts) {
			var xs = node.Value.Distinct().OrderBy(x => x).ToList();
			int y = Row(node.Key);
			for (int i = 1; i < xs.Count; i++)
				dump.AppendLine("w " + xs[i - 1] + " " + y + " " + xs[i] + " " + y + " 0");
			if (IsGround(node.Key))
				dump.AppendLine("g " + xs[0] + " " + y + " " + xs[0] + " " + (y + Grid / 4) + " 0");
		}
		circuit.ReadDump(dump.ToString(), false);
	}

	/// <summary>
	/// A SPICE number: its scale letters (f p n u m k meg g t, and mil) stand for powers of ten, and
	/// what follows them (a unit) is not read.
	/// </summary>
	internal static double Number(string s)
	{
		var m = Regex.Match(s, @"^([-+]?(?:\d+\.?\d*|\.\d+)(?:e[-+]?\d+)?)(meg|mil|[tgkmunpf])?", RegexOptions.IgnoreCase);
		if (!m.Success)
			throw new FormatException("not a number: " + s);
		double v = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
		switch (m.Groups[2].Value.ToLowerInvariant()) {
		case "t": return v * 1e12;
		case "g": return v * 1e9;
		case "meg": return v * 1e6;
		case "k": return v * 1e3;
		case "mil": return v * 25.4e-6;
		case "m": return v * 1e-3;
		case "u": return v * 1e-6;
		case "n": return v * 1e-9;
		case "p": return v * 1e-12;
		case "f": return v * 1e-15;
		}
		return v;
	}

	/// <summary>
	/// A source's waveform, frequency, amplitude, bias, phase and duty cycle as the dump has them,
	/// from "[DC] value" or "SIN(offset amplitude frequency)".
	/// </summary>
	static string Source(string[] f)
	{
		var inv = CultureInfo.InvariantCulture;
		int sin = Array.FindIndex(f, t => t.Equals("SIN", StringComparison.OrdinalIgnoreCase));
		if (sin >= 0)
			return string.Format(inv, "1 {0} {1} {2} 0 0.5", Number(f[sin + 3]), Number(f[sin + 2]), Number(f[sin + 1]));
		var value = f.FirstOrDefault(t => !t.Equals("DC", StringComparison.OrdinalIgnoreCase));
		return string.Format(inv, "0 40 {0} 0 0 0.5", value == null ? 0 : Number(value));
	}
} // HS: SpiceReader

} // NS: Circuit
