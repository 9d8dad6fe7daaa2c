// Stand-in for the game's servers: the Photon game server (Relay) and the shop's REST endpoints (Shop), on 127.0.0.1.
using System;
using System.Threading;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = int.Parse(Setting(args, "--port", "SERVER_PORT", "5055"));
        string shopPort = Setting(args, "--shop-port", "SHOP_PORT", "5080");
        string key = Setting(args, "--consumer-key", "SHOP_KEY", "YOUR_CONSUMER_KEY");
        string secret = Setting(args, "--consumer-secret", "SHOP_SECRET", "YOUR_CONSUMER_SECRET");

        new Relay(port).Start();
        Shop.Start($"http://127.0.0.1:{shopPort}/", key, secret);
        Console.WriteLine($"Server listening on 127.0.0.1:{port}");
        Thread.Sleep(Timeout.Infinite);
    }

    // A command-line option wins over the environment variable, which wins over the default
    static string Setting(string[] args, string option, string env, string fallback)
    {
        int i = Array.IndexOf(args, option);
        if (i >= 0 && i + 1 < args.Length) return args[i + 1];
        string value = Environment.GetEnvironmentVariable(env);
        return string.IsNullOrEmpty(value) ? fallback : value;
    }
}
