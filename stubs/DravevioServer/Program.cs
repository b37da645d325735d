// Starts the lap-time server stand-in (see LapTimeServer.cs) until Ctrl+C.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DravevioServer
{
    public static class Program
    {
        private const string Usage = "usage: DravevioServer [--address http://127.0.0.1:5080] [--laps <folder>] [--latest-version 1.0.0] --account <email>:<password>:<user name> ...";

        public static int Main(string[] args)
        {
            var address = "http://127.0.0.1:5080";
            var laps = Path.Combine(Directory.GetCurrentDirectory(), "laps");
            var latestVersion = "1.0.0";
            var accounts = new List<Account>();

            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--address": address = args[i + 1]; break;
                    case "--laps": laps = args[i + 1]; break;
                    case "--latest-version": latestVersion = args[i + 1]; break;
                    case "--account":
                        var parts = args[i + 1].Split(':', 3);
                        if (parts.Length != 3)
                        {
                            Console.Error.WriteLine(Usage);
                            return 2;
                        }
                        accounts.Add(new Account(parts[0], parts[1], parts[2]));
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            using var server = new LapTimeServer(address, laps, latestVersion, accounts);
            server.Start();
            Console.WriteLine($"Lap-time server stand-in listening on {server.Address} ({accounts.Count} accounts, laps in {server.LapFolder})");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            return 0;
        }
    }
}
