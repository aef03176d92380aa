using System;

namespace CW_Forever
{
	/// <summary>
	/// Represents a single 8-bit unsigned (offset) PCM sample with one or two channels.
	/// Mono is emulated by having the two channels of a stereo sample be equal.
	/// </summary>
	public struct Sample8Bit : IEquatable<Sample8Bit>
	{
		private byte _leftChannel;
		private byte _rightChannel;
		/// <summary>
		/// Fixed at construction, so the setters below can rely on it to decide whether writing one
		/// channel must also overwrite the other.
		/// </summary>
		private readonly bool _stereo;

		/// <summary>
		/// Initializes a new instance of the Sample8Bit struct with a mono sample.
		/// </summary>
		/// <param name="monoChannel">The value of the mono channel of the sample.</param>
		public Sample8Bit(byte monoChannel)
		{
			_leftChannel = monoChannel;
			_rightChannel = monoChannel;
			_stereo = false;
		}
		/// <summary>
		/// Initializes a new instance of the Sample8Bit struct with a stereo sample.
		/// </summary>
		/// <param name="leftChannel">The value of the left channel of the sample.</param>
		/// <param name="rightChannel">The value of the right channel of the sample.</param>
		public Sample8Bit(byte leftChannel, byte rightChannel)
		{
			_leftChannel = leftChannel;
			_rightChannel = rightChannel;
			_stereo = true;
		}
		/// <summary>
		/// Initializes a new instance of the Sample8Bit struct with a sample of specified
		/// stereo property.
		/// </summary>
		/// <param name="stereo">false for mono, true for stereo</param>
		public Sample8Bit(bool stereo)
		{
			// 128 is the midpoint of the unsigned 0-255 range, so a new sample starts as silence
			// rather than full negative swing.
			_leftChannel = 128;
			_rightChannel = 128;
			_stereo = stereo;
		}

		public byte LeftChannel
		{
			get { return _leftChannel; }
			set
			{
				_leftChannel = value;
				// Emulates mono when not stereo
				if (!_stereo)
				{
					_rightChannel = value;
				}
			}
		}
		public byte RightChannel
		{
			get { return _rightChannel; }
			set
			{
				_rightChannel = value;
				// Emulates mono when not stereo
				if (!_stereo)
				{
					_leftChannel = value;
				}
			}
		}
		public bool Stereo
		{
			get { return _stereo; }
		}

		public override bool Equals(object obj)
		{
			return obj is Sample8Bit && Equals((Sample8Bit)obj);
		}
		public override int GetHashCode()
		{
			int lHash = _leftChannel;
			int rHash = _rightChannel;
			// Left goes in the top byte and right in the bottom, so distinct channel pairs never
			// collide; stereo is left out, so mono and stereo samples with equal channels share a
			// hash while Equals keeps them apart.
			return (lHash << 24) | rHash;
		}
		public bool Equals(Sample8Bit other)
		{
			// Stereo is compared too, so mono 128 never equals stereo (128, 128).
			return (_leftChannel == other._leftChannel) && (_rightChannel == other._rightChannel) &&
				(_stereo == other._stereo);
		}

		public static bool operator ==(Sample8Bit a, Sample8Bit b)
		{
			return a.Equals(b);
		}
		public static bool operator !=(Sample8Bit a, Sample8Bit b)
		{
			return !a.Equals(b);
		}
	}
}
