// Stand-in for the phone's home screen: starts the stand-in server on this machine, points the
// app's settings at it, taps the app's icon and keeps the phone's main thread running.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PhoneStandIn;
using TrainingProgramPRO.Helpers;

static class Program
{
    static int Main(string[] args)
    {
        int seconds = args.Length > 1 && args[0] == "--seconds" ? int.Parse(args[1]) : int.MaxValue;
        var url = Settings.FreeUrl();
        var state = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "stand-in-server");
        var server = StandInServer.StandIn.Start(url, state);
        Settings.PointAt(url);
        Console.WriteLine($"[launcher] server at {url}; tapping the app's icon");
        Phone.Launch(typeof(TrainingProgramPRO.Droid.MainActivity).Assembly);
        var end = DateTime.UtcNow.AddSeconds(Math.Min(seconds, 100000000));
        while (DateTime.UtcNow < end)
            if (!Phone.RunOnce()) System.Threading.Thread.Sleep(10);
        System.Threading.SynchronizationContext.SetSynchronizationContext(null);
        server.StopAsync().Wait(TimeSpan.FromSeconds(5));
        return 0;
    }
}

public static class Settings
{
    // An address on this machine with a port that no one listens on.
    public static string FreeUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return url;
    }

    // Points every address the app reads at the stand-in server at url.
    public static void PointAt(string url)
    {
        Constants.RestUrl = url + "/api/";
        Constants.SiteUrl = url;
        Constants.PriravexUrl = url + "/diet/";
        Constants.VimeoUrl = url + "/vimeo/";
        Constants.YouTubeUrl = url + "/youtube/";
    }
}
