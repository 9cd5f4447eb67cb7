// Stand-in for the gym's coaching server and the diet service, for running and testing the app here.
using System;
using System.IO;
using Microsoft.Extensions.Hosting;

namespace StandInServer;

/// <summary>
/// dotnet run --project stubs/Server -- [--urls http://127.0.0.1:5000] [--state DIR]
/// Without --state the state lives in a folder under the system temp directory.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var url = "http://127.0.0.1:5000";
        var state = Path.Combine(Path.GetTempPath(), "standin-server");
        for (var i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--urls") url = args[++i];
            else if (args[i] == "--state") state = args[++i];
        }
        var app = StandIn.Start(url, state);
        Console.WriteLine($"Stand-in server listening on {url}, state in {state}");
        app.WaitForShutdownAsync().GetAwaiter().GetResult();
    }
}
