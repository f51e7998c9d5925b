// The start: does Unity's part and no more. It builds the first level, runs the frames, builds each level the code
// loads (Levels.cs), feeds the input lines of standard input to the engine and prints the log.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using Server;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = int.MaxValue;
            bool debug = false, autoPlay = false;
            (int, int)? screen = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--debug") debug = true;
                else if (args[i] == "--autoplay") autoPlay = true;
                else if (args[i] == "--screen" && i + 1 < args.Length) { string[] size = args[++i].Split('x'); screen = (int.Parse(size[0]), int.Parse(size[1])); }
                else { Console.Error.WriteLine("usage: Player [--frames N] [--debug] [--autoplay] [--screen WxH]"); return 2; }
            }
            string data = Path.Combine(AppContext.BaseDirectory, "PersistentData");
            Start(data, debug, autoPlay, -1, Path.Combine(data, "server.json"), screen);
            int run = Run(Console.In, Console.IsInputRedirected, frames);
            Quit();
            Console.WriteLine("player: " + run + " frames, level " + Application.loadedLevelName);
            return Host.MissingLevel == null ? 0 : 1;
        }

        public static GameServer Server { get; private set; }

        // Starts the server stand-in on the build config's port (-1) or the given one (0: any free port), keeping its
        // state in serverState if given, and points the build config's servers and Facebook's app requests at it, then
        // builds the first level, as Unity loads the first scene, on the device's screen (width, height) if given.
        public static void Start(string persistentDataPath, bool debug, bool autoPlay, int serverPort, string serverState = null, (int, int)? screen = null)
        {
            Host.Reset(persistentDataPath);
            if (screen != null) (Screen.width, Screen.height) = screen.Value;
            Debug.SetDebugBuild(debug);
            BuildConfig.ConfigEntry config = BuildConfig.ActiveConfig;
            Server?.Stop();
            Server = new GameServer(serverPort < 0 ? new Uri(config.ApiServer).Port : serverPort, Host.ResourcesPath, serverState);
            Server.Start();
            string local = Server.Url.TrimEnd('/');
            config.ApiServer = local;
            config.AssetServer = local + "/assets";
            config.MetricsUrl = local + "/metrics";
            Facebook.FB.RequestsServer = Server.Url;
            Levels.AutoPlay = autoPlay;
            Levels.Register();
            Host.LevelBuilder = Levels.Build;
            Host.LoadFirstLevel(Levels.First);
        }

        // Runs frames, one input line a frame, until the code is idle with no input left, a level has no entry, or
        // the frames run out. Returns the frames run.
        public static int Run(TextReader input, bool readEachFrame, int maxFrames)
        {
            Time.RealTime = !readEachFrame;
            int frame = 0, wait = 0, quietSince = 0, writes = 0;
            bool inputEnded = input == null;
            var log = new CountingWriter(Console.Out);
            Console.SetOut(log);
            var typed = new BlockingCollection<string>();
            if (!readEachFrame && input != null)
                new Thread(() => { string l; while ((l = input.ReadLine()) != null) typed.Add(l); typed.CompleteAdding(); }) { IsBackground = true }.Start();
            while (frame < maxFrames)
            {
                Input.NextFrame();
                if (wait > 0) wait--;
                else if (!inputEnded)
                {
                    // Redirected input: a line a frame. A terminal: frames in real time, a line as it is typed, and
                    // when the game is idle it waits for the next one.
                    string line = null;
                    if (readEachFrame) inputEnded = (line = input.ReadLine()) == null;
                    else if (Host.Idle) inputEnded = !typed.TryTake(out line, Timeout.Infinite);
                    else if (!typed.TryTake(out line, (int)(Time.Step * 1000))) inputEnded = typed.IsCompleted;
                    if (line != null) wait = Apply(line.Trim());
                }
                Host.Frame();
                frame++;
                if (Host.MissingLevel != null)
                {
                    Console.WriteLine("player: level \"" + Host.MissingLevel + "\" has no entry yet");
                    break;
                }
                if (log.Writes != writes) { writes = log.Writes; quietSince = frame; }
                if (inputEnded && wait == 0 && (Host.Idle || frame - quietSince >= QuietFrames)) break;
            }
            return frame;
        }

        // A game that waits for the player but keeps a loop running is never idle: with no input left, the run ends
        // once the log has been quiet this long (30 s of game time).
        const int QuietFrames = 900;

        sealed class CountingWriter : TextWriter
        {
            readonly TextWriter _out;
            public int Writes;
            public CountingWriter(TextWriter output) { _out = output; }
            public override System.Text.Encoding Encoding { get { return _out.Encoding; } }
            public override void Write(char value) { Writes++; _out.Write(value); }
            public override void Write(string value) { Writes++; _out.Write(value); }
            public override void WriteLine(string value) { Writes++; _out.WriteLine(value); }
            public override void Flush() { _out.Flush(); }
        }

        // The app quits, as a run ends: OnApplicationQuit, then the frames that what it started needs to finish (until
        // the code is idle, a second at most), so that what it sends reaches the server.
        public static void Quit()
        {
            Host.Broadcast("OnApplicationQuit");
            Host.RunUntilIdle(30);
        }

        // One input line: press X Y, move X Y, release, choose LABEL, wait N, pause, resume, turn, back. Returns the frames
        // to wait.
        static int Apply(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return 0;
            switch (words[0])
            {
                case "press":
                    Input.SetPointer(true, new Vector3(Number(words[1]), Number(words[2]), 0f));
                    UIManager.instance.PointerDown(Input.mousePosition);
                    return 0;
                case "move":
                    Input.SetPointer(true, new Vector3(Number(words[1]), Number(words[2]), 0f));
                    UIManager.instance.PointerMove(Input.mousePosition);
                    return 0;
                case "release":
                    Input.SetPointer(false, Input.mousePosition);
                    UIManager.instance.PointerUp(Input.mousePosition);
                    return 0;
                case "back":   // the phone's back key, held for a frame
                    Input.SetKey(KeyCode.Escape, true);
                    return 0;
                case "turn":   // the device turned in the hand: width and height swap
                    (Screen.width, Screen.height) = (Screen.height, Screen.width);
                    return 0;
                case "wait":
                    return Math.Max(0, (int)Number(words[1]) - 1);
                case "pause":
                case "resume":
                    Host.Broadcast("OnApplicationPause", words[0] == "pause");   // the app goes to the background and back
                    return 0;
                case "choose":
                    Levels.Choose(line.Substring(line.IndexOf(' ') + 1).Trim());
                    return 0;
                default:
                    Console.WriteLine("player: unknown input \"" + line + "\"");
                    return 0;
            }
        }

        static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
    }
}
