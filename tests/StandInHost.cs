using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelrotraService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welrotra.Tests
{
    /// <summary>
    /// Keeps one stand-in running in this process for the tests that talk to the service. A test
    /// that needs other arguments gets a new one; a test that changes the service's state gets a
    /// new one, and the next test after it another.
    /// </summary>
    public static class StandInHost
    {
        public const string Host = "localhost";

        // Ids from the inventory the stand-in ships.
        public const string Web01 = "00000003-7b7b-4000-8000-000000000001";
        public const string Host1 = "00000002-4a4a-4000-8000-000000000001";
        public const string ClusterId = "00000001-c1c1-4000-8000-000000000001";
        private static readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);
        private static StandIn _current;
        private static string[] _currentArgs;
        private static bool _changed;

        public static async Task<StandIn> StartAsync(bool changesState = false, params string[] args)
        {
            await Gate.WaitAsync();
            try
            {
                if (_current != null && !changesState && !_changed && _currentArgs.SequenceEqual(args))
                    return _current;
                if (_current != null)
                    await _current.DisposeAsync();
                _current = await StandIn.StartAsync(args);
                _currentArgs = args;
                _changed = changesState;
                return _current;
            }
            finally
            {
                Gate.Release();
            }
        }
    }
}
