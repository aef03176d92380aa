/*
 * Checks Sample8Bit through its public members: how channel writes show in mono and stereo
 * samples, and how equality separates mono from stereo and left from right.
 */
using CW_Forever;
using Xunit;

namespace CW_Forever.Tests
{
    public class Sample8BitTests
    {
        [Fact]
        public void MonoMirrorsEitherChannelAndStereoDoesNot()
        {
            Sample8Bit mono = new Sample8Bit(false);
            mono.RightChannel = 10;
            Assert.Equal(10, mono.LeftChannel);
            mono.LeftChannel = 20;
            Assert.Equal(20, mono.RightChannel);

            Sample8Bit stereo = new Sample8Bit(true);
            stereo.LeftChannel = 10;
            // In stereo, setting the left channel leaves the right one at 128.
            Assert.Equal(128, stereo.RightChannel);
        }

        [Fact]
        public void EqualityTellsMonoFromStereo()
        {
            Assert.True(new Sample8Bit(128) == new Sample8Bit(false));
            // Equal channel values still differ when one sample is mono and the other stereo.
            Assert.True(new Sample8Bit(128) != new Sample8Bit(128, 128));
            Assert.False(new Sample8Bit(1, 2).Equals(new Sample8Bit(2, 1)));
        }
    }
}
