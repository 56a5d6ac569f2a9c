using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Android.App;
using Xamarin.InAppBilling;
using Xunit;

// The tests share the current folder's files/ and audio.pcm.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TinnSleepAid.Tests
{
    /// <summary>
    /// One launch of the app by the Android stand-in's launcher, as `dotnet run --project src`
    /// makes it, driven by typed commands; what the launcher printed is read back.
    /// </summary>
    sealed class Session : IDisposable
    {
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private readonly Launcher launcher = new Launcher();

        // A first launch (no saved settings, no audio.pcm, nothing owned), after beforeLaunch.
        public Session(Action beforeLaunch = null)
        {
            if (Directory.Exists("files"))
            {
                Directory.Delete("files", true);
            }
            File.Delete("audio.pcm");
            Store.Owned.Clear();
            beforeLaunch?.Invoke();
            Console.SetOut(output);
            launcher.Start();
        }

        public Activity Activity => launcher.Activity;

        public string Run(params string[] commands)
        {
            int start = output.GetStringBuilder().Length;
            foreach (var command in commands)
            {
                launcher.Execute(command);
            }
            return output.ToString().Substring(start);
        }

        public List<string> Screen() => Run("show").Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).ToList();

        public void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 1200 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(done());
        }

        public static void Save(string name, string value)
        {
            Directory.CreateDirectory("files");
            File.WriteAllText(Path.Combine("files", name), value);
        }

        public static string Saved(string name) => File.ReadAllText(Path.Combine("files", name));

        public static long AudioLength() => File.Exists("audio.pcm") ? new FileInfo("audio.pcm").Length : 0;

        // The open files that are, or were, audio.pcm: one for each track not yet released.
        public static int OpenTracks() =>
            Directory.GetFiles("/proc/self/fd").Count(fd => new FileInfo(fd).LinkTarget?.Contains("audio.pcm") == true);

        public static short[] Audio()
        {
            using var file = new FileStream("audio.pcm", FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            var bytes = new byte[file.Length];
            file.ReadExactly(bytes);
            var samples = new short[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, samples, 0, samples.Length * 2);
            return samples;
        }

        // Sign changes in count samples from 'from': twice the frequency over one second.
        public static int Crossings(short[] audio, int from, int count) =>
            Enumerable.Range(from + 1, count - 1).Count(i => (audio[i - 1] < 0) != (audio[i] < 0));

        public static int Peak(short[] audio, int from, int count) =>
            new ArraySegment<short>(audio, from, count).Max(sample => Math.Abs((int)sample));

        public void Dispose()
        {
            launcher.Stop();
            Console.SetOut(console);
        }
    }
}
