/*
 * Reads options, starts a game server in process when no address is given, points the game at a
 * player data folder and loads a first scene through Engine. Frames then run in one of two loops:
 * RunScript runs one frame after each command and waits through Engine.Wait, while RunWatched
 * takes terminal lines from a background thread and paces frames to a stopwatch. Both hand each
 * command to Execute, which returns false for quit; Engine.QuitRequested also ends either loop.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Plays Unity's part: sets the persistent data folder and the game server setting, registers
    /// the scene table, loads Title (or the --scene one) and runs frames, reading one command a line between them.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed to stderr with exit code 2 for an unknown option, and to stdout when the watched
        /// loop starts, for an unknown command, an unreadable wait and an unknown swipe direction.
        /// </summary>
        const string Usage = "usage: Host [--data DIR] [--server URL | --server-data DIR] [--scene NAME] [SCRIPT]\n"
            + "commands: click NAME | tap URL | key NAME | swipe left|right|up|down | send OBJECT METHOD [ARG] | wait SECONDS | show | quit";

        public static int Main(string[] args)
        {
            string data = Path.GetFullPath("playerdata");
            string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            string serverData = Path.Combine("stubs", "GameServer", "data");
            string script = null;
            string scene = "Title";
            // An option takes the next argument only when one is left, so a trailing --data falls
            // through to the dash check and exits with usage; any other argument is the script
            // path, and the last one given wins.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = Path.GetFullPath(args[++i]);
                else if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
                else if (args[i] == "--server-data" && i + 1 < args.Length) serverData = args[++i];
                else if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
                else if (args[i].StartsWith("-")) { Console.Error.WriteLine(Usage); return 2; }
                else script = args[i];
            }
            // With no address from the environment or --server, a server over serverData is
            // started and waited on, and the address it reports is used from then on.
            if (server == null)
            {
                var app = GameServer.Program.Build(serverData, "http://127.0.0.1:5080");
                app.StartAsync().Wait();
                server = GameServer.Program.Address(app);
            }
            // Both server variables hold the same address, and both are set before the scene table
            // is registered and the first scene loads.
            Directory.CreateDirectory(data);
            Engine.PersistentDataPath = data;
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
            Environment.SetEnvironmentVariable("EXAMPLE_HOSTS_URL", server);
            SceneTable.Register();
            Engine.LoadFirstScene(scene);

            bool watched = script == null && !Console.IsInputRedirected;
            if (watched) RunWatched();
            else RunScript(script == null ? Console.In : new StreamReader(script));
            return 0;
        }

        /// <summary>Input from a file or a pipe: each command, then a frame; wait runs game time.</summary>
        static void RunScript(TextReader input)
        {
            string line;
            // Ends at end of input, on an engine quit request or on a quit command. Blank lines
            // and lines starting with # are skipped without a frame; other lines are echoed with
            // "> " so the output reads as a transcript.
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                // A quit command leaves before the frame that would follow it.
                if (!Execute(line.Trim(), Engine.Wait)) break;
                Engine.Frame();
            }
        }

        /// <summary>A person at the terminal: frames keep pace with the clock while commands arrive.</summary>
        static void RunWatched()
        {
            Console.WriteLine(Usage);
            // Console.ReadLine blocks, so a background thread fills this queue while frames keep
            // running. At end of input it queues quit, and IsBackground keeps a blocked read from
            // holding the process open.
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.Add("quit");
            });
            reader.IsBackground = true;
            reader.Start();
            var clock = Stopwatch.StartNew();
            long frames = 0;
            // Runs frames until Time.time is within half a frame step of the target. With a step
            // of 0.02, waiting 1 second from time 3 stops once Time.time reaches 3.99.
            Action<float> paced = seconds =>
            {
                float end = Time.time + seconds;
                while (Time.time < end - Engine.FrameStep / 2 && !Engine.QuitRequested) Step(clock, ref frames);
            };
            while (!Engine.QuitRequested)
            {
                string line;
                while (lines.TryTake(out line))
                {
                    if (line.Trim().Length == 0) continue;
                    if (!Execute(line.Trim(), paced)) return;
                }
                Step(clock, ref frames);
            }
        }

        /// <summary>
        /// Paces frames to the wall clock: after n frames the target is n × FrameStep × 1000 ms.
        /// With a step of 0.02, frame 50 targets 1000 ms; at 940 ms elapsed it sleeps 60. When
        /// behind it does not sleep, so frames run back to back until they catch up.
        /// </summary>
        static void Step(Stopwatch clock, ref long frames)
        {
            Engine.Frame();
            frames++;
            var ahead = frames * Engine.FrameStep * 1000 - clock.ElapsedMilliseconds;
            if (ahead > 0) Thread.Sleep((int)ahead);
        }

        /// <summary>Runs one command; false when the person quits.</summary>
        static bool Execute(string line, Action<float> wait)
        {
            // Commands match exactly, so case counts; rest is empty when there is no space.
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "quit":
                    return false;
                case "show":
                    Console.Write(Engine.Show());
                    break;
                case "wait":
                    float seconds;
                    // The invariant culture reads 0.5 the same under any locale.
                    if (float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds)) wait(seconds);
                    else Console.WriteLine(Usage);
                    break;
                case "key":
                    KeyCode key;
                    // Names match KeyCode members ignoring case; a number is accepted too.
                    if (Enum.TryParse(rest, true, out key)) Engine.Press(key);
                    else Console.WriteLine("key: no key named " + rest);
                    break;
                case "click":
                    Engine.Click(rest);
                    break;
                case "swipe":
                    Swipe(rest);
                    break;
                case "send":
                    Send(rest);
                    break;
                case "tap":
                    var webView = UnityEngine.Object.FindObjectOfType<UniWebView>();
                    if (webView != null) webView.Tap(rest);
                    else Console.WriteLine("tap: no web view is open");
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
            return true;
        }

        /// <summary>A finger dragged 200 pixels from the screen's centre, the way it names.</summary>
        static void Swipe(string direction)
        {
            var centre = new Vector2(Screen.width / 2, Screen.height / 2);
            switch (direction)
            {
                case "left": Engine.Swipe(centre, centre + new Vector2(-200f, 0f)); break;
                case "right": Engine.Swipe(centre, centre + new Vector2(200f, 0f)); break;
                case "up": Engine.Swipe(centre, centre + new Vector2(0f, 200f)); break;
                case "down": Engine.Swipe(centre, centre + new Vector2(0f, -200f)); break;
                default: Console.WriteLine(Usage); break;
            }
        }

        /// <summary>The object's name may hold spaces: the longest name that exists is taken.</summary>
        static void Send(string rest)
        {
            // Names are tried from the longest prefix down, leaving at least one word for the
            // method. For "Main Camera Move 3 4" the tries are "Main Camera Move 3", then "Main
            // Camera Move", then "Main Camera", which gets method Move and arg "3 4". A single
            // word gives no try.
            var words = rest.Split(' ');
            for (int i = words.Length - 1; i >= 1; i--)
            {
                var name = string.Join(" ", words, 0, i);
                if (!Engine.HasObject(name)) continue;
                var arg = i + 1 < words.Length ? string.Join(" ", words, i + 1, words.Length - i - 1) : null;
                Engine.Send(name, words[i], arg);
                return;
            }
            Console.WriteLine("send: no object for " + rest);
        }
    }
}
