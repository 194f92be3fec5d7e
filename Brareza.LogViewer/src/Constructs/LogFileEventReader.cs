using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Brareza.Profiling.Threading;

namespace Brareza.LogViewer.Constructs
{
	/// <summary>
	/// Reads &lt;event ...&gt;...&lt;/event&gt; records byte by byte from a log stream and parses
	/// each into Data. An incomplete last record is left unread for a later call.
	/// </summary>
	public class LogFileEventReader : LogEventLocatorBase
	{
		private static readonly byte[] EventTag = Encoding.ASCII.GetBytes("<event");

		private readonly ILogFileStream _stream;
		private readonly List<byte> _bytes = new List<byte>(4096);

		public LogFileEventReader(ILogFileStream stream) : base(stream.Year, stream.PositionSeed)
		{
			_stream = stream;
		}

		protected long Position
		{
			get { return _stream.Position; }
			set { _stream.Position = value; }
		}

		/// <summary>
		/// Loads the next record into Data; false at the end of the data or on an incomplete record,
		/// with Position back where the call began.
		/// </summary>
		public bool Load()
		{
			long start = Position;
			string attr = null, val = null;

			while (!ProfilingPerformance.IsShuttingDown)
			{
				if (!_seek("<event"))
					break;
				LastEventPosition = Position - EventTag.Length;

				if (!_runtil('>', ref attr, inclusive: true) || !_skipw())
					break;

				if (_is("<![CDATA[", 0, false, true))
				{
					if (!_runtil("]]>", ref val, inclusive: true) || !_skipw() || !_is("</event>", 0, false, true))
						break;
					val = val.Replace("]]&gt;", "]]>");
				}
				else
				{
					if (!_runtil("</event>", ref val, inclusive: true))
						break;
					val = HttpUtility.HtmlDecode(val.Trim());
				}

				Spawn(attr, val, (int) (Position - LastEventPosition));
				return true;
			}

			Position = start;
			return false;
		}

		/// <summary>Skips white space; false at the end of the data.</summary>
		protected bool _skipw()
		{
			while (true)
			{
				int c = _stream.Read();
				if (c < 0)
					return false;
				if (!Char.IsWhiteSpace((char) c))
				{
					Position = Position - 1;
					return true;
				}
			}
		}

		/// <summary>Moves past the next occurrence of s; false when there is none.</summary>
		protected bool _seek(string s)
		{
			string skipped = null;
			return _runtil(s, ref skipped, true, false);
		}

		protected bool _runtil(char delimiter, ref string value, bool inclusive)
		{
			return _runtil(delimiter.ToString(), ref value, inclusive);
		}

		/// <summary>
		/// Reads the text before the delimiter into value and moves past the delimiter. inclusive
		/// lets the delimiter stand at the current position (an empty value); otherwise the value
		/// holds at least one character.
		/// </summary>
		protected bool _runtil(string delimiter, ref string value, bool inclusive)
		{
			return _runtil(delimiter, ref value, inclusive, true);
		}

		private bool _runtil(string delimiter, ref string value, bool inclusive, bool keep)
		{
			byte[] p = Encoding.UTF8.GetBytes(delimiter);
			int m = 0;
			int count = 0;
			_bytes.Clear();

			while (true)
			{
				int c = _stream.Read();
				if (c < 0)
					return false;

				if (c == p[m] && (inclusive || count > 0 || m > 0))
				{
					if (++m == p.Length)
					{
						if (keep)
							value = Encoding.UTF8.GetString(_bytes.ToArray());
						return true;
					}
					continue;
				}

				if (m > 0)
				{
					// The first byte of the broken match belongs to the value; rescan after it.
					Position = Position - m - 1;
					c = _stream.Read();
					m = 0;
				}

				count++;
				if (keep)
					_bytes.Add((byte) c);
			}
		}

		/// <summary>
		/// Tells whether s stands offset bytes ahead; consume moves past it on a match, otherwise
		/// Position is kept.
		/// </summary>
		protected bool _is(string s, int offset, bool ignoreCase, bool consume)
		{
			long start = Position;
			bool match = true;
			Position = start + offset;

			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				int c = _stream.Read();
				if (c < 0 || (ignoreCase ? Char.ToLowerInvariant((char) c) != Char.ToLowerInvariant((char) b) : c != b))
				{
					match = false;
					break;
				}
			}

			if (!match || !consume)
				Position = start;
			return match;
		}
	}
}
