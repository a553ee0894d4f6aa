// Stand-in for the Welrotra management service: starts it and prints what a client needs.
using System;
using System.Threading.Tasks;

namespace WelrotraService;

public static class Program
{
    /// <summary>
    /// Arguments: [inventory file] [--no-v4] [--user NAME] [--password PASSWORD] [--api-key KEY].
    /// </summary>
    public static async Task Main(string[] args)
    {
        await using var standIn = await StandIn.StartAsync(args);
        Console.WriteLine($"Welrotra service stand-in listening on https://localhost:{StandIn.Port}/");
        Console.WriteLine($"Certificate SHA-256 fingerprint: {standIn.Fingerprint}");
        Console.WriteLine($"User: {standIn.User}  Password: {standIn.Password}  API key: {standIn.ApiKey}");
        await standIn.WaitForShutdownAsync();
    }
}
