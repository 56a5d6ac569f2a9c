/*
 * Drives the tone app through a Session harness and checks what it shows, what audio it writes and
 * what settings it saves. Each test opens a Session, sends text commands such as "type", "tap" and
 * "slide", then reads the screen as one line per widget. Audio is checked on the raw 16-bit
 * samples, at 20000 samples a second, for zero crossings (pitch) and peak level (volume). Tests
 * that start playback stop it again or wait until it ends.
 */
using System.IO;
using System.Linq;
using System.Threading;

using Android.Media;
using Xunit;

namespace TinnSleepAid.Tests
{
    public class ToneJobsTests
    {
        /// <summary>
        /// The progress bar reads 99 of 100 once a timed playback has run to its end, so tests wait
        /// for this line.
        /// </summary>
        private const string Finished = "Progress_Bar ProgressBar 99/100";

        [Fact]
        public void FirstLaunchShowsTheDefaultsAndTheProducts()
        {
            using var session = new Session();
            var screen = session.Screen();
            Assert.Contains("Frequency EditText \"6000\"", screen);
            Assert.Contains("Volume EditText \"50\"", screen);
            Assert.Contains("Duration EditText \"30\"", screen);
            Assert.Contains("whiteNoise CheckBox \"White noise\"", screen);
            Assert.Contains("btnStart Button \"Start\"", screen);
            Assert.Contains("productList Spinner [donation_0.99|donation_1.99|donation_2.99|donation_3.99|donation_4.99]", screen);
        }

        [Fact]
        public void LaunchRestoresASavedWhiteNoiseMode()
        {
            // The callback saves settings that the launch is then expected to restore.
            using var session = new Session(() =>
            {
                Session.Save("ToneFrequency", "500");
                Session.Save("ToneDuration", "5");
                Session.Save("WhiteNoise", "true");
            });
            var screen = session.Screen();
            Assert.Contains("Frequency EditText \"500\" disabled", screen);
            Assert.Contains("Duration EditText \"5\"", screen);
            Assert.Contains("whiteNoise CheckBox \"White noise\" checked", screen);
            // The volume field shows 10 here, not the saved tone values, because white noise is
            // on.
            Assert.Contains("Volume EditText \"10\"", screen);
        }

        [Fact]
        public void StartPlaysAFadingSineAndSavesTheSettings()
        {
            using var session = new Session();
            session.Run("type Frequency 440", "type Volume 50", "type Duration 20", "tap btnStart");
            Assert.Contains("btnStart Button \"Stop\"", session.Screen());
            int buffer = AudioTrack.GetMinBufferSize(20000, ChannelOut.Mono, Encoding.Pcm16bit);
            // Rounds 20 minutes of samples (24,000,000) up to a whole number of buffers. With a
            // 7000-sample buffer: (24,000,000 + 6999) / 7000 = 3429, times 7000 = 24,003,000.
            int samples = (20 * 60 * 20000 + buffer - 1) / buffer * buffer;
            // AudioLength counts bytes, and each 16-bit sample takes 2.
            session.WaitFor(() => Session.AudioLength() >= 2L * samples);
            Assert.Contains(Finished, session.Screen());

            short[] audio = Session.Audio();
            Assert.Equal(samples, audio.Length);
            // A 440 Hz sine crosses zero about 880 times in one second of 20000 samples.
            Assert.InRange(Session.Crossings(audio, 0, 20000), 870, 890);
            // Volume 50 gives a start peak near half of full scale (16383). Halfway through it is
            // near a quarter, and the last second is near silence, so the fade is linear.
            Assert.InRange(Session.Peak(audio, 0, 1000), 16300, 16383);
            Assert.InRange(Session.Peak(audio, audio.Length / 2, 1000), 8100, 8192);
            Assert.InRange(Session.Peak(audio, audio.Length - 20000, 20000), 0, 20);
            // Pressing Start saves these four fields under the keys listed.
            Assert.Equal(new[] { "440", "20", "false", "50" },
                new[] { "ToneFrequency", "ToneDuration", "WhiteNoise", "ToneMaxVolume" }.Select(Session.Saved));

            session.Run("tap btnStart");
            var screen = session.Screen();
            Assert.Contains("btnStart Button \"Start\"", screen);
            Assert.Contains("Progress_Bar ProgressBar 0/100", screen);
        }

        [Fact]
        public void WhiteNoisePlaysNoiseAndUncheckingBringsBackTheToneVolume()
        {
            // A saved tone volume of 45 must come back once white noise is turned off again.
            using var session = new Session(() => Session.Save("ToneMaxVolume", "45"));
            session.Run("type Frequency 440", "tap whiteNoise");
            var screen = session.Screen();
            Assert.Contains("Frequency EditText \"440\" disabled", screen);
            // Turning on white noise disables the frequency field and swaps in the white-noise
            // volume.
            Assert.Contains("Volume EditText \"30\"", screen);

            session.Run("type Duration 1", "tap btnStart");
            session.WaitFor(() => session.Screen().Contains(Finished));
            short[] audio = Session.Audio();
            // Far more than 880 crossings per second shows noise rather than a sine.
            Assert.True(Session.Crossings(audio, 0, 20000) > 5000);
            // Volume 30 caps the peak near 30% of 32767, which is about 9830.
            Assert.InRange(Session.Peak(audio, 0, 20000), 9700, 9830);
            session.Run("tap btnStart");
            Assert.Equal("true", Session.Saved("WhiteNoise"));
            Assert.Equal("30", Session.Saved("WhiteNoiseMaxVolume"));

            session.Run("tap whiteNoise");
            screen = session.Screen();
            Assert.Contains("Frequency EditText \"440\"", screen);
            Assert.Contains("Volume EditText \"45\"", screen);
        }

        [Fact]
        public void FieldsCorrectEmptyAndOutOfRangeValues()
        {
            using var session = new Session();
            // Pairs run in order, because the empty-volume fallback depends on the mode: 80 for
            // the tone and 30 after white noise is checked. Frequency is clamped to 0..10000 and
            // volume to 0..100.
            foreach (var (command, shown) in new[]
            {
                ("type Frequency ", "Frequency EditText \"0\""),
                ("type Frequency 12000", "Frequency EditText \"10000\""),
                ("type Volume 150", "Volume EditText \"100\""),
                ("type Volume -5", "Volume EditText \"0\""),
                ("type Volume ", "Volume EditText \"80\""),
                ("tap whiteNoise", "whiteNoise CheckBox \"White noise\" checked"),
                ("type Volume ", "Volume EditText \"30\""),
            })
            {
                session.Run(command);
                Assert.Contains(shown, session.Screen());
            }

            // An empty duration falls back to 30 and Start still begins playback.
            session.Run("type Duration ", "tap btnStart");
            var screen = session.Screen();
            Assert.Contains("Duration EditText \"30\"", screen);
            Assert.Contains("btnStart Button \"Stop\"", screen);
            // Stops the playback this test began.
            session.Run("tap btnStart");
        }

        [Fact]
        public void FindShowsTheTuningScreenWithTheFieldsValues()
        {
            using var session = new Session();
            session.Run("type Frequency 7000", "type Volume 40", "tap btnFind");
            var screen = session.Screen();
            // The tuning screen replaces the main form, so none of its fields or its Start button
            // are shown.
            Assert.DoesNotContain(screen, line => line.StartsWith("Frequency ") || line.StartsWith("btnStart "));
            Assert.Contains("Frequency_SeekBar SeekBar 7000/10000", screen);
            Assert.Contains("Frequency_TextView TextView \"7000\"", screen);
            Assert.Contains("Volume_SeekBar SeekBar 40/100", screen);
            Assert.Contains("Volume_TextView TextView \"40\"", screen);

            // Moving the bar updates its text view straight away.
            session.Run("slide Volume_SeekBar 25");
            Assert.Contains("Volume_TextView TextView \"25\"", session.Screen());
        }

        [Fact]
        public void FindInWhiteNoiseModeDisablesTheFrequencyBar()
        {
            using var session = new Session(() => Session.Save("WhiteNoise", "true"));
            session.Run("tap btnFind");
            var screen = session.Screen();
            // In white-noise mode the frequency bar and its text are shown but disabled, and
            // volume shows the white-noise value.
            Assert.Contains("Frequency_SeekBar SeekBar 6000/10000 disabled", screen);
            Assert.Contains("Frequency_TextView TextView \"6000\" disabled", screen);
            Assert.Contains("Volume_SeekBar SeekBar 10/100", screen);
        }

        [Fact]
        public void StartTestPlaysTheBarsToneUntilTappedAgain()
        {
            using var session = new Session();
            // 1000 Hz at 60% volume. Test playback has no duration field and runs until stopped.
            session.Run("tap btnFind", "slide Frequency_SeekBar 1000", "slide Volume_SeekBar 60", "tap btnStartTest");
            Assert.Contains("btnStartTest Button \"Stop\"", session.Screen());
            // 40000 bytes is one second of samples.
            session.WaitFor(() => Session.AudioLength() >= 40000);

            // Notes the open track count so the restart below can be checked for leaked tracks.
            int tracks = Session.OpenTracks();
            session.Run("tap btnStartTest");
            Assert.Contains("btnStartTest Button \"Start\"", session.Screen());
            // After the short pause no more bytes are written, so Stop really halts the stream.
            Thread.Sleep(200);
            long stopped = Session.AudioLength();
            Thread.Sleep(300);
            Assert.Equal(stopped, Session.AudioLength());
            // Less than 900 seconds of audio was written before the stop.
            Assert.True(stopped < 900 * 20000 * 2);

            short[] audio = Session.Audio();
            // A 1000 Hz tone gives about 2000 crossings per second. A peak near 60% of 32767
            // (19661) matches the volume bar.
            Assert.InRange(Session.Crossings(audio, 0, 20000), 1990, 2010);
            Assert.InRange(Session.Peak(audio, 0, 20000), 19600, 19661);

            // Clears the output so the second start writes new audio that can be waited on.
            File.Delete("audio.pcm");
            session.Run("tap btnStartTest");
            session.WaitFor(() => Session.AudioLength() > 0);
            session.Run("tap btnStartTest");
            // Starting and stopping again must not leave more tracks open than before.
            Assert.InRange(Session.OpenTracks(), 0, tracks);
        }

        [Fact]
        public void QuickStartsAndStopsGoOn()
        {
            // Fast start and stop pairs on both screens must leave the app responsive, with the
            // test button back at Start.
            using var session = new Session();
            for (int i = 0; i < 20; i++)
            {
                session.Run("tap btnStart", "tap btnStart");
            }
            session.Run("tap btnFind");
            for (int i = 0; i < 20; i++)
            {
                session.Run("tap btnStartTest", "tap btnStartTest");
            }
            // Gives pending stops time to settle before the screen is read.
            Thread.Sleep(300);
            Assert.Contains("btnStartTest Button \"Start\"", session.Screen());
        }

        [Fact]
        public void SetCopiesTheTunedValuesBackToTheMainScreen()
        {
            using var session = new Session();
            session.Run("tap btnFind", "slide Frequency_SeekBar 700", "slide Volume_SeekBar 20", "tap btnStartTest");
            session.WaitFor(() => Session.AudioLength() > 0);
            // Set copies both bar values into the main fields, stops the test tone and returns to
            // a stopped main screen.
            session.Run("tap btnSet");
            var screen = session.Screen();
            Assert.Contains("Frequency EditText \"700\"", screen);
            Assert.Contains("Volume EditText \"20\"", screen);
            Assert.Contains("btnStart Button \"Start\"", screen);
            Assert.Contains("btnStartTest Button \"Start\"", screen);
        }
    }
}
