using System;
using System.IO;
using System.Text;

namespace CW_Forever
{
	/// <summary>
	/// Writes 8-bit unsigned PCM samples to a stream as a RIFF/WAVE file. The header is written
	/// with empty sizes at construction and finished by Close, so the output must be seekable.
	/// </summary>
	public class WaveWriter8Bit
	{
		private const int HeaderSize = 44;

		private Stream _output;
		private readonly int _sampleRate;
		private readonly short _channels;
		private readonly bool _closeUnderlyingStream;
		private readonly long _headerStart;
		private long _dataLength;

		public WaveWriter8Bit(Stream output, int sampleRate, bool stereo, bool closeUnderlyingStream)
		{
			_output = output;
			_sampleRate = sampleRate;
			_channels = (short)(stereo ? 2 : 1);
			_closeUnderlyingStream = closeUnderlyingStream;
			_headerStart = output.Position;
			WriteHeader();
		}

		public int SampleRate
		{
			get { return _sampleRate; }
		}

		/// <summary>
		/// The number of samples written so far (one byte per channel each).
		/// </summary>
		public long GetStreamPos()
		{
			return _dataLength / _channels;
		}

		/// <summary>
		/// Appends the given buffer, from its current position to its end, to the sample data.
		/// </summary>
		public void CopyToStream(Stream stream)
		{
			_dataLength += stream.Length - stream.Position;
			stream.CopyTo(_output);
		}

		/// <summary>
		/// Fills in the header's sizes, then closes the output only if closeUnderlyingStream was
		/// true. A second call does nothing.
		/// </summary>
		public void Close()
		{
			if (_output == null)
			{
				return;
			}
			_output.Position = _headerStart;
			WriteHeader();
			_output.Position = _headerStart + HeaderSize + _dataLength;
			_output.Flush();
			if (_closeUnderlyingStream)
			{
				_output.Close();
			}
			_output = null;
		}

		private void WriteHeader()
		{
			using (BinaryWriter bw = new BinaryWriter(_output, Encoding.ASCII, true))
			{
				bw.Write(Encoding.ASCII.GetBytes("RIFF"));
				bw.Write((int)(HeaderSize - 8 + _dataLength));
				bw.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
				bw.Write(16);                           // fmt chunk size
				bw.Write((short)1);                     // PCM
				bw.Write(_channels);
				bw.Write(_sampleRate);
				bw.Write(_sampleRate * _channels);      // bytes per second
				bw.Write(_channels);                    // bytes per sample frame
				bw.Write((short)8);                     // bits per sample
				bw.Write(Encoding.ASCII.GetBytes("data"));
				bw.Write((int)_dataLength);
			}
		}
	}
}
