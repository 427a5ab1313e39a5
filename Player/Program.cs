// The start program: does Unity's part and no more. It builds scene 0 (splash) through Scenes, runs the frame loop in
// real time, and turns standard input lines into the user's mouse and keyboard:
//   click <path> | type <path> <text> | key <KeyCode> | wait <seconds> | dump | quit
//   pick <file> (answers the open-file dialog the program asked for; no file is a cancel; with no dialog open it says so)
// (click and type first wait up to 10 s for the object at the path to be shown).
// It stops at Application.Quit, at "quit", or when input has ended and the time-out (--timeout, seconds) has passed.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using EngineHost;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            float timeout = 30f;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--timeout") timeout = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
            }

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Engine.RealTime = true;
            Scenes.Install();
            Engine.Frame();   // installs the frames' main-thread context before the scene's code starts async work
            SceneManager.LoadScene(0);

            float waitUntil = 0f, endAt = float.MaxValue, since = 0f;
            string line = null;
            while (!Engine.QuitRequested && Time.realtimeSinceStartup < endAt)
            {
                float now = Time.realtimeSinceStartup;
                if (now >= waitUntil)
                {
                    if (line != null || lines.TryTake(out line))
                    {
                        // A click or type waits (frames running) up to 10 s for its object to be shown.
                        string command = line.Trim();
                        since = since > 0f ? since : now;
                        if (!NeedsTarget(command) || GameObject.Find(command.Split(' ')[1]) != null || now - since > 10f)
                        {
                            waitUntil = Run(command, now);
                            line = null;
                            since = 0f;
                            continue;
                        }
                    }
                    else if (lines.IsCompleted && endAt == float.MaxValue) endAt = now + timeout;
                }
                Engine.Frame();
            }
            // The time-out closes the window as a user would: OnApplicationQuit goes out and PlayerPrefs are saved.
            if (!Engine.QuitRequested) Application.Quit();
            Console.Out.Flush();
            return 0;
        }

        private static bool NeedsTarget(string line) => (line.StartsWith("click ") || line.StartsWith("type ")) && line.Split(' ').Length > 1;

        // Runs one command; returns the time before which no further command is taken.
        private static float Run(string line, float now)
        {
            string[] parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return now;
            GameObject target = parts.Length > 1 ? GameObject.Find(parts[1]) : null;
            switch (parts[0])
            {
                case "click" when target != null:
                    Ui.Click(target);
                    break;
                case "type" when target != null:
                    Ui.TypeText(target, parts.Length > 2 ? parts[2] : "");
                    break;
                case "key" when parts.Length > 1 && Enum.TryParse(parts[1], true, out KeyCode key):
                    Engine.Input.Press(key);
                    break;
                case "wait" when parts.Length > 1:
                    return now + float.Parse(parts[1], CultureInfo.InvariantCulture);
                case "pick" when !Picker.FilePicker.IsOpen:
                    Console.WriteLine("? " + line + " (no open-file dialog)");
                    break;
                case "pick":
                    Picker.FilePicker.Pick(line.Length > 5 ? line.Substring(5).Trim() : null);
                    break;
                case "dump":
                    Console.WriteLine(Ui.Dump());
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("? " + line + (parts.Length > 1 && target == null ? " (no active object at that path)" : ""));
                    break;
            }
            Console.WriteLine("> " + line);
            return now;
        }
    }
}
