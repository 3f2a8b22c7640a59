// The library's example: reads a circuit dump, simulates it for a while and prints what every
// element reports.
//
//   dotnet run --project 002_Circuit/example -- <circuit dump file> [seconds]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Circuit;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: circuit-example <circuit dump file> [seconds to simulate, default 0.001]");
            return 2;
        }
        double seconds = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 0.001;

        var sim = new CirSim(new NoCircuitRepo());
        sim.Error += (s, e) => Console.WriteLine("error: " + e.GetException().Message);
        sim.ReadDump(File.ReadAllText(args[0]), false);

        // Each update runs one frame: as many time steps as the dump's options ask for.
        while (sim.SimTime < seconds && !sim.IsStopped)
        {
            double before = sim.SimTime;
            sim.Update();
            // A circuit with nothing to solve has no time steps.
            if (sim.SimTime == before)
                break;
        }

        Console.WriteLine("t = " + CircuitElm.getUnitText(sim.SimTime, "s") + (sim.IsStopped ? " (stopped)" : ""));
        foreach (var elm in sim.Elements)
            Console.WriteLine(string.Join("; ", elm.Infos.Where(s => s != null)));
        return sim.HasError ? 1 : 0;
    }
}
