/*
 * Tests run CW_FOREVER against a MemoryStream or a temporary file and check the WAV it writes: the
 * 44-byte header fields, data lengths counted in dit units, the tone's amplitude and ramp, the
 * time limit, the reported events and whether Dispose closes the stream. Most expected lengths are
 * sums of dit multiples, so a change in timing shows up as a length mismatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CW_Forever;
using Xunit;

// CW_FOREVER keeps its element buffers in static fields, so generators must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CW_Forever.Tests
{
    public class CW_ForeverTests
    {
        // At 20 WPM a dit is 1.2 / 20 * 12000 = 720 samples.
        private const int Dit = 720;

        /// <summary>
        /// Frequency is fixed at 600 Hz. The using block ends before ToArray, so the generator has
        /// finished the file. Skipping 44 bytes removes the header, leaving a length equal to the
        /// sample count.
        /// </summary>
        private static byte[] Generate(string text, double wpm, double fwWpm, int spacing, int volume = 100, int maxTime = 0, int softness = 1)
        {
            MemoryStream ms = new MemoryStream();
            using (CW_FOREVER cw = new CW_FOREVER(ms, false))
            {
                cw.GenerateCwWavFile(text, 600, wpm, fwWpm, spacing, volume, maxTime, softness);
            }
            return ms.ToArray().Skip(44).ToArray();
        }

        [Fact]
        public void TextBecomesAnEightBitMonoWavFile()
        {
            string path = Path.GetTempFileName();
            using (CW_FOREVER cw = new CW_FOREVER(File.Create(path)))
            {
                cw.GenerateCwWavFile("E", 600, 20, 20, 1, 100, 0, 1);
            }
            byte[] wav = File.ReadAllBytes(path);
            File.Delete(path);

            Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
            // The RIFF size excludes the 8-byte "RIFF" tag and size field, as WriteHeader writes
            // HeaderSize - 8 plus the data length.
            Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
            Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(wav, 8, 8));
            Assert.Equal(1, BitConverter.ToInt16(wav, 20));         // PCM
            Assert.Equal(1, BitConverter.ToInt16(wav, 22));         // mono
            Assert.Equal(12000, BitConverter.ToInt32(wav, 24));
            // In mono 8-bit audio one frame is one byte, so bytes per second equals the sample
            // rate and block align is 1.
            Assert.Equal(12000, BitConverter.ToInt32(wav, 28));
            Assert.Equal(1, BitConverter.ToInt16(wav, 32));
            Assert.Equal(8, BitConverter.ToInt16(wav, 34));
            Assert.Equal("data", Encoding.ASCII.GetString(wav, 36, 4));
            // Character gap, dit, word space.
            Assert.Equal(3 * Dit + Dit + 4 * Dit, BitConverter.ToInt32(wav, 40));
            Assert.Equal(44 + 8 * Dit, wav.Length);

            byte[] data = wav.Skip(44).ToArray();
            // Unsigned 8-bit PCM is silent at 128, so the leading 3-dit character gap holds only
            // that value.
            Assert.All(data.Take(3 * Dit), b => Assert.Equal(128, b));
            byte[] tone = data.Skip(3 * Dit).Take(Dit).ToArray();
            Assert.Contains(tone, b => b > 200);
            Assert.Contains(tone, b => b < 56);
            // The tone swings both ways around 128, so its average rounds to 128 with zero decimal
            // places.
            Assert.Equal(128.0, tone.Average(b => b), 0);
            Assert.All(data.Skip(4 * Dit), b => Assert.Equal(128, b));
        }

        [Theory]
        // A at 20 WPM sent at 10 WPM: character gap 3 * 1440, dit, element gap, dah, word space 4 * 1440.
        [InlineData("A", 20, 10, 1, 4320 + Dit + Dit + 3 * Dit + 5760)]
        [InlineData("E", 20, 20, 0, 3 * Dit + Dit)]
        [InlineData("E", 20, 20, 2, 3 * Dit + Dit + 4 * Dit + 4 * Dit + 3 * Dit)]
        // Lower case is not in the table: only the character gap and the word space.
        [InlineData("e", 20, 20, 1, 3 * Dit + 4 * Dit)]
        public void ElementsFollowTheSpeedsAndSpacing(string text, double wpm, double fwWpm, int spacing, int samples)
        {
            // The header is already stripped, so the expected value counts samples, not bytes.
            Assert.Equal(samples, Generate(text, wpm, fwWpm, spacing).Length);
        }

        [Fact]
        public void EachCallRebuildsTheElementsFromItsOwnSpeeds()
        {
            MemoryStream ms = new MemoryStream();
            using (CW_FOREVER cw = new CW_FOREVER(ms, false))
            {
                cw.GenerateCwWavFile("E", 600, 20, 20, 1, 100, 0, 1);
                cw.GenerateCwWavFile("E", 600, 10, 10, 1, 100, 0, 1);
            }
            // A single header comes first. The second call runs at 10 WPM, where a dit is 1440
            // samples, so its 8 units take 11520 samples. The total is 44 + 5760 + 11520 = 17324
            // bytes.
            Assert.Equal(44 + 8 * Dit + 8 * 2 * Dit, ms.Length);
        }

        [Fact]
        public void VolumeScalesThePeakAndSoftnessLengthensTheRamp()
        {
            // Volume 50 gives a peak of 127 * 50 / 100 = 63; softness 2 ramps over 30 samples.
            byte[] tone = Generate("T", 20, 20, 1, 50, 0, 2).Skip(3 * Dit).Take(3 * Dit).ToArray();

            // T is one dah, so the 3 dits after the character gap are all tone and must stay
            // within the halved peak.
            Assert.All(tone, b => Assert.InRange(b, 128 - 63, 128 + 63));
            // 600 Hz at 12000 Hz peaks every 20 samples from sample 5; sample 25 is 25/30 up the ramp.
            Assert.Equal(128 + 63 * 25 / 30, tone[25]);
            Assert.Equal(128 + 63, tone[45]);
            for (int i = 0; i < 30; i++)
            {
                // While the ramp rises, each sample stays under the linear envelope, with one step
                // of slack for rounding.
                Assert.InRange(Math.Abs(tone[i] - 128), 0, 63.0 * i / 30 + 1);
            }
        }

        [Fact]
        public void TimeLimitStopsAtAWordBoundary()
        {
            // Each "PARIS " is 50 dits, 3 seconds at 20 WPM.
            string text = string.Join(" ", Enumerable.Repeat("PARIS", 40));

            // A limit of 0 applies no cap: 40 words × 50 dits × 720 = 1,440,000 samples. A
            // 1-minute limit keeps 21 words, because the check happens only between words.
            Assert.Equal(40 * 50 * Dit, Generate(text, 20, 20, 1, 100, 0).Length);
            // Past one minute after the 21st word, then the closing word space.
            Assert.Equal(21 * 50 * Dit, Generate(text, 20, 20, 1, 100, 1).Length);
        }

        [Fact]
        public void EventsReportEachWordAndTheStatus()
        {
            List<string> events = new List<string>();
            using (CW_FOREVER cw = new CW_FOREVER(new MemoryStream()))
            {
                cw._eventWordGenerated += (sender, word, count) => events.Add(word + " " + count);
                cw._eventStatus += (sender, status, seconds) => events.Add(status + " " + seconds);
                // CQ is 34 dits with its word space, DE 18: 37440 samples, 3.12 seconds.
                cw.GenerateCwWavFile("CQ DE", 600, 20, 20, 1, 100, 0, 1);
            }

            // The status events report whole seconds, so 3.12 s appears as 3.
            Assert.Equal(new[] { "START: Generate CW .WAV File! 0", "CQ 3", "DE 5", "DONE: Generating  CW .WAV File! 3" }, events);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DisposeClosesTheStreamOnlyWhenAsked(bool closeUnderlyingStream)
        {
            MemoryStream ms = new MemoryStream();
            CW_FOREVER cw = new CW_FOREVER(ms, closeUnderlyingStream);
            cw.GenerateCwWavFile("E", 600, 20, 20, 1, 100, 0, 1);
            cw.Dispose();

            // A closed MemoryStream reports CanWrite as false, which shows whether Dispose closed
            // it.
            Assert.Equal(!closeUnderlyingStream, ms.CanWrite);
        }
    }
}
