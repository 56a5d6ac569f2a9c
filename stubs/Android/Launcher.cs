// Stand-in for the Android host's launcher and main thread: the program's Main. It starts the
// activity marked MainLauncher = true, then reads typed taps from standard input, one a line
// (see README.md), running what was posted to the main thread after OnCreate and after each one.
// At the end of input it calls OnDestroy and exits 0. Not Android itself.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;

using Android.Views;
using Android.Widget;

namespace Android.App
{
    // The main thread's queue: what is posted runs later, on the launcher's thread.
    internal static class MainThread
    {
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

        internal static void Post(Action action) => posted.Enqueue(action);

        internal static void RunPending()
        {
            while (posted.TryDequeue(out var action))
            {
                action();
            }
        }
    }

    public class Launcher
    {
        public Activity Activity { get; private set; }

        public static int Main() => new Launcher().Run(Console.In);

        public int Run(TextReader input)
        {
            Start();
            for (string line = input.ReadLine(); line != null; line = input.ReadLine())
            {
                Execute(line);
            }
            Stop();
            return 0;
        }

        public void Start()
        {
            var type = typeof(Launcher).Assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Activity = (Activity)Activator.CreateInstance(type);
            Activity.PerformCreate(null);
            MainThread.RunPending();
        }

        public void Stop() => Activity.PerformDestroy();

        // One typed command: show, tap ID, tap ID N, type ID TEXT or slide ID N.
        public void Execute(string line)
        {
            string[] words = line.Split(' ', 3);
            switch (words[0])
            {
                case "show":
                    foreach (var view in Activity.Content.Tree(true).Where(v => v.IdName != null))
                    {
                        string value = view.Describe();
                        if (value != null)
                        {
                            Console.WriteLine($"{view.IdName} {view.GetType().Name} {value}{(view.Enabled ? "" : " disabled")}");
                        }
                    }
                    break;
                case "tap":
                case "type":
                case "slide":
                    Act(words[0], words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
                    break;
                case "":
                    break;
                default:
                    Console.WriteLine($"unknown command: {line}");
                    break;
            }
            MainThread.RunPending();
        }

        private void Act(string command, string id, string argument)
        {
            var view = Activity.Content.Tree(false).FirstOrDefault(v => v.IdName == id);
            if (view == null)
            {
                Console.WriteLine($"no view with id '{id}'");
            }
            else if (!Activity.Content.Tree(true).Contains(view))
            {
                Console.WriteLine($"{id} is hidden");
            }
            else if (!view.Enabled)
            {
                Console.WriteLine($"{id} is disabled");
            }
            else if (command == "tap" && argument == "")
            {
                view.PerformClick();
            }
            else if (command == "tap" && view is AdapterView list && int.TryParse(argument, out int position) && position >= 0 && position < list.Count)
            {
                list.TapItem(position);
            }
            else if (command == "type" && view is EditText field)
            {
                field.Text = argument;
            }
            else if (command == "slide" && view is SeekBar bar && int.TryParse(argument, out int progress))
            {
                bar.Progress = progress;
            }
            else
            {
                Console.WriteLine($"can't {command} {id} {argument}".TrimEnd());
            }
        }
    }
}
