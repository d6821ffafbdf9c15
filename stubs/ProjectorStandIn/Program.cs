// Starts the projector stand-in: see Projector.cs and README.md.
//   dotnet run --project stubs/ProjectorStandIn -- [--address 127.0.0.1] [--command-port 9720]
//       [--fallback-port 23] [--tftp-port 69] [--power 1] [--resolution 4] [--model 0x8051]
//       [--geometric-type 0]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace ProjectorStandIn
{
    /// <summary>
    /// Reads "--name value" pairs, builds and starts a Projector on the chosen address and ports
    /// with the chosen power, resolution, model and geometric type, then blocks forever.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            Func<string, string, string> option = (name, fallback) => options.ContainsKey(name) ? options[name] : fallback;
            Func<string, int> number = text => text.StartsWith("0x") ? int.Parse(text.Substring(2), NumberStyles.HexNumber) : int.Parse(text);

            var projector = new Projector(option("address", "127.0.0.1"), number(option("tftp-port", "69")), number(option("command-port", "9720")), number(option("fallback-port", "23")));
            projector.Power = number(option("power", "1"));
            projector.ResolutionClass = number(option("resolution", "4"));
            projector.ModelId = number(option("model", "0x8051"));
            projector.GeometricType = number(option("geometric-type", "0"));
            projector.Start();
            Console.WriteLine("Projector stand-in on {0}: commands on TCP {1} and {2}, files on UDP {3}.", option("address", "127.0.0.1"), option("command-port", "9720"), option("fallback-port", "23"), option("tftp-port", "69"));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
