// The start: does the host's part and reads typed lines (or a file of them), one phone action or
// host step each: `connect 1 Ann`, `disconnect 1`, `1 {"action":"continue"}`, `wait 2`, `state`, `quit`.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs the host from the console. It starts GameHost with hooks that print scene loads and each
/// change of the scene id in the platform's custom state. It then reads commands line by line, from
/// the file named by the first argument or from standard input. Each understood command is followed
/// by one engine frame, and lines that fail to parse are reported and skipped.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        // The hooks run inside GameHost.Start before the scenes are registered and the title
        // screen is loaded, so that first load is printed too.
        GameHost.Start(() => {
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene: " + scene.name + (mode == LoadSceneMode.Additive ? " (additive)" : ""));
        string lastStateScene = null;
        EngineHost.onFrameEnd += () =>
        {
            // The null-conditional steps leave s null when there is no platform, state or scene
            // id, and a null s is never printed.
            string s = GameHost.platform?.GetCustomDeviceState()?["scene"]?["id"]?.ToString();
            if (s != null && s != lastStateScene) Console.WriteLine("state scene: " + s);
            lastStateScene = s;
        };
        });
        GameHost.platform.HostMessageSent += (device, data) => Console.WriteLine("to " + device + ": " + data.ToString(Newtonsoft.Json.Formatting.None));
        Console.WriteLine("ready: connect N NAME, disconnect N, N {json}, wait SECONDS, state, quit");
        string line;
        while ((line = input.ReadLine()) != null)
        {
            // Splitting into at most three parts keeps a nickname or JSON after the second word in
            // one piece.
            string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            try
            {
                switch (parts[0])
                {
                    case "quit": return;
                    case "connect": GameHost.platform.HostConnect(int.Parse(parts[1]), parts.Length > 2 ? parts[2] : "Player" + parts[1]); break;
                    case "disconnect": GameHost.platform.HostDisconnect(int.Parse(parts[1])); break;
                    case "wait": EngineHost.Run(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                    case "state": Console.WriteLine(GameHost.platform.GetCustomDeviceState()?.ToString() ?? "{}"); break;
                    // Any other first word is read as a device number, and the rest of the line
                    // after it is sent as that device's message; for example `1
                    // {"action":"continue"}` sends the JSON to device 1.
                    default: GameHost.platform.HostMessage(int.Parse(parts[0]), line.Trim().Substring(parts[0].Length).Trim()); break;
                }
                EngineHost.Frame();
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is Newtonsoft.Json.JsonException)
            {
                // Only format, missing-argument and JSON errors are caught here; any other
                // exception propagates out of Main.
                Console.WriteLine("not understood: " + line + " (" + e.Message + ")");
            }
        }
    }
}
