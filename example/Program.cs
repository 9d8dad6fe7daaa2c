// The host: settings, the scenes, the real-time frame loop and a player's typed commands, read on a
// background thread and run on the main thread between frames.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        // Arguments set the same settings the stand-ins read from the environment.
        for (int i = 0; i < args.Length; i += 2)
        {
            string setting = args[i] switch { "--save" => "GAME_SAVE_DIR", "--server" => "PHOTON_SERVER", "--shop" => "HOST_MAP", _ => null };
            if (setting == null || i + 1 == args.Length)
            {
                Console.Error.WriteLine("usage: Host [--save DIR] [--server HOST:PORT] [--shop HOST:PORT]");
                return;
            }
            Environment.SetEnvironmentVariable(setting, setting == "HOST_MAP" ? "shop.example=" + args[i + 1] : args[i + 1]);
        }
        // The shop's name is served by the stand-in server on this machine unless said otherwise.
        if (Environment.GetEnvironmentVariable("HOST_MAP") == null) Environment.SetEnvironmentVariable("HOST_MAP", "shop.example=127.0.0.1:5080");

        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.Add("quit");
        });
        reader.IsBackground = true;

        Scenes.Register();
        SceneManager.LoadScene(0);
        reader.Start();
        while (!Engine.Quit)
        {
            Commands.Tick();
            // One command a frame, so a click's effects are seen by the next command.
            if (lines.TryTake(out string line)) Commands.Run(line, Console.Out);
        }
        Console.Out.Flush();
        // Network threads of the stand-ins must not keep the process alive.
        Environment.Exit(0);
    }
}
