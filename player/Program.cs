// The host program: loads the game's first scene and runs the player loop, taking typed commands.
using System;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace GameHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // After input ends, up to this many frames run, unless --frames gives another count.
            int frameLimit = 3600;
            string dataPath = Path.Combine(AppContext.BaseDirectory, "persistent");
            // Flags are read as pairs; an unknown flag is skipped with its value, and a last flag
            // with no value is ignored.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--frames") frameLimit = int.Parse(args[i + 1]);
                else if (args[i] == "--data") dataPath = args[i + 1];
            }
            Console.WriteLine(Host.Help);
            // The server listens on the port named by the client's address settings.
            Host.Start(dataPath, null, SettingsPort());
            string line;
            // Reading stops at end of input or once the engine asks to quit.
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                try
                {
                    string output = Host.Execute(line);
                    // Each printed output ends with exactly one line break added if missing.
                    if (output.Length > 0) Console.Write(output.EndsWith("\n") ? output : output + "\n");
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            // Frames keep running after a finite input script ends, until the limit or a quit.
            for (int frame = 0; frame < frameLimit && !Engine.QuitRequested; frame++) Engine.Frame();
            Host.Stop();
            return 0;
        }

        /// <summary>
        /// The port of the server address the client reads: GAME_SERVER_URL when it is set, else the
        /// shipped settings' (StreamingAssets/server_settings.json).
        /// </summary>
        static int SettingsPort()
        {
            string url = Environment.GetEnvironmentVariable(SQSettings.SERVER_URL_VARIABLE);
            if (string.IsNullOrEmpty(url))
            {
                string settings = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets", "server_settings.json"));
                using (JsonDocument doc = JsonDocument.Parse(settings))
                    url = doc.RootElement.GetProperty("server_url").GetString();
            }
            return new Uri(url).Port;
        }
    }
}
