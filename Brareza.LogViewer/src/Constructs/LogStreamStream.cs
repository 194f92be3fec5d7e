using System;
using System.IO;

namespace Brareza.LogViewer.Constructs
{
	/// <summary>
	/// A log source over any stream: Read returns the next byte, or -1 at the end.
	/// </summary>
	public class LogStreamStream : ILogFileStream, IDisposable
	{
		protected Stream Stream;
		private readonly long _positionSeed;
		private readonly int _year;

		public LogStreamStream(Stream stream, long positionSeed, int year)
		{
			Stream = stream;
			_positionSeed = positionSeed;
			_year = year;
		}

		public LogStreamStream(Stream stream, long positionSeed) : this(stream, positionSeed, DateTime.UtcNow.Year)
		{
		}

		public long Position
		{
			get { return Stream.Position; }
			set { Stream.Position = value; }
		}

		public long PositionSeed { get { return _positionSeed; } }

		public int Year { get { return _year; } }

		public long Length { get { return Stream.Length; } }

		public int Read()
		{
			return Stream.ReadByte();
		}

		public void Close()
		{
			Dispose();
		}

		public virtual void Dispose()
		{
			if (Stream != null)
				Stream.Dispose();
			Stream = null;
		}
	}
}
