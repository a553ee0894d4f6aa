/*
 * Command-line demo of the collector. It reads the host, then either USER PASSWORD or --api-key
 * KEY, then option pairs into the settings. It prints each change and error event and runs the
 * collector for about the requested number of cycles.
 */
using System;
using System.Threading.Tasks;
using Welrotra.Monitor;
using Welrotra.Types.Entities;
using Welrotra.Types.Enum;

namespace Welrotra.Examples
{
    /// <summary>
    /// Starts a data collector, prints what it reports, and stops after a number of cycles.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: WelrotraMonitorExample HOST (USER PASSWORD | --api-key KEY) " +
            "[--ssl Validate|TrustAll|TrustFingerprint] [--fingerprint SHA256] [--api Auto|ForceV2|ForceV4] [--cycles N]";

        public static async Task<int> Main(string[] args)
        {
            // A host plus two credential words is the minimum; fewer prints the usage text and
            // exits with 2.
            if (args.Length < 3)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var settings = new WelrotraDataCollectorSettings(args[0]);
            int cycles = 1;
            if (args[1] == "--api-key")
            {
                settings.ApiKey = args[2];
            }
            else
            {
                settings.Username = args[1];
                settings.Password = args[2];
            }
            // Options are read in pairs from index 3. With six arguments, i = 5 fails i + 1 < 6,
            // so a trailing option without a value is ignored. An unknown option exits with 2,
            // while a bad enum or number value throws out of Main.
            for (int i = 3; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--ssl": settings.SslMode = Enum.Parse<SslCertificateMode>(args[i + 1], true); break;
                    case "--fingerprint": settings.SslFingerprint = args[i + 1]; break;
                    case "--api": settings.PreferredApiVersion = Enum.Parse<ApiVersionPreference>(args[i + 1], true); break;
                    case "--cycles": cycles = int.Parse(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            using var collector = new WelrotraDataCollector(settings);
            collector.RepositoryChanged += (_, e) =>
            {
                Console.WriteLine($"{e.Timestamp:u} {e.TotalChanges} changes");
                foreach (var change in e.Changes)
                {
                    Console.WriteLine($"  {change.ChangeType,-8} {change.EntityType,-15} {change.Uuid} {NameOf(change.Entity)}");
                }
            };
            collector.CollectionError += (_, e) =>
                Console.WriteLine($"{e.Timestamp:u} error collecting {e.EntityType?.ToString() ?? "cycle"}: {e.Message}");

            // The first cycle runs at once and the others every CollectionInterval; stopping half an
            // interval after the last one has started lets it finish.
            collector.Start();
            // With a 60 s interval and 3 cycles, this waits 150 s: cycles start at 0, 60 and 120
            // s, and Stop comes at 150 s.
            await Task.Delay(settings.CollectionInterval * (cycles - 0.5));
            collector.Stop();
            return 0;
        }

        /// <summary>
        /// VDisks show their disk address; any other entity gives null, which prints as nothing.
        /// </summary>
        private static string NameOf(IEntityIdentifier entity) => entity switch
        {
            VirtualMachineBase vm => vm.Name,
            HostBase host => host.Name,
            ClusterBase cluster => cluster.Name,
            DatastoreBase datastore => datastore.Name,
            SnapshotBase snapshot => snapshot.Name,
            VDiskBase disk => disk.DiskAddress,
            _ => null
        };
    }
}
