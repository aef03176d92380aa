using System;
using System.IO;
using CW_Forever;

namespace Example
{
    /// <summary>
    /// Writes the given text as Morse audio to a WAV file: 600 Hz, 20 WPM sent at a Farnsworth
    /// speed of 15 WPM, word spacing 1, volume 80 percent, a 5 minute limit, softness 1.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: example OUTPUT.wav \"TEXT\"");
                return 1;
            }
            using (CW_FOREVER cw = new CW_FOREVER(File.Create(args[0])))
            {
                cw._eventWordGenerated += (sender, word, count) => Console.WriteLine("word: " + word + " (" + count + " characters)");
                cw._eventStatus += (sender, status, seconds) => Console.WriteLine(status + " (" + seconds + " s)");
                cw.GenerateCwWavFile(args[1], 600, 20, 15, 1, 80, 5, 1);
            }
            return 0;
        }
    }
}
