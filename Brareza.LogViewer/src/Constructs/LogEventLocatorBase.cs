/*
 * Turns one event's header text and body into a LogData record. ParseAttributes runs a character
 * state machine over the header, collecting name/value pairs in a pooled AttributeBuilder and
 * decoding five named XML entities; OnAttribute stores each known attribute in its LogData field
 * and ignores the rest. Spawn(header, body, size) fills the record held in Data and derives its
 * DataHash; Spawn(fileName) then takes that record out of the locator and stamps it with file
 * name, entry length and position.
 */
using System;
using System.Text;
using Brareza.LogViewer.Monitoring;
using Brareza.LogViewer.Utility;
using Brareza.Profiling.Threading;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.Constructs
	{
	public class LogEventLocatorBase : IDisposable
		{
		/// <summary>
		/// Record being filled; set to null when Spawn(fileName) hands it out.
		/// </summary>
		public LogData Data;

		public int EntryLength;

		public long LastEventPosition;

		/// <summary>
		/// Shared by all instances and guarded by its own lock; each distinct attribute name is
		/// lowercased only once.
		/// </summary>
		private static readonly TinyDictionary<string, string> String2LoweCase = new TinyDictionary<string, string>(15);

		private readonly int _year;

		private readonly long _positionSeed;

		private class AttributeBuilder
			{
			public readonly StringBuilder Name = new StringBuilder(256);

			public readonly StringBuilder Value = new StringBuilder(256);


			public EParseState State;
			public char Quote;


			public LogEventLocatorBase.AttributeBuilder Reset()
				{
				Name.Length = 0;
				Value.Length = 0;
				State = EParseState.None;
				Quote = (char) 0;

				return this;
				}
			}

		private AttributeBuilder _builder;
		private static readonly  ReusableObjectCache<LogEventLocatorBase.AttributeBuilder> AttributeBuilderCache = new ReusableObjectCache<LogEventLocatorBase.AttributeBuilder>((ProfilingPerformance.CurrentProcessorCount * 2), null, null, (sb) => sb.Reset());

		public LogEventLocatorBase(int year, long positionSeed)
			{
			this._year = year;
			this._positionSeed = positionSeed;
			this._builder = AttributeBuilderCache.Get();
			}


		private LogData Spawn()
			{
			return Data = Data.Clear(true);
			}

		public LogData Spawn(string fileName)
			{
			if (Data == null)
				{
				return null;
				}

			LogData d = Data;
			Data = null;

			d.FileName = fileName;

			d.EntryLength = EntryLength;

			// The cast keeps only the low 32 bits of the offset plus seed.
			d.Position = (uint) (LastEventPosition + _positionSeed);

			return d;
			}

		protected virtual void Dispose(bool dispose)
			{
			AttributeBuilderCache.Return(ref _builder);
			}

		public void Dispose()
			{
			Dispose(true);
			}

		protected LogData Spawn(string header, string body, int size)
			{
			LogData data = Spawn();

			ParseAttributes(header, data);

			// Date ticks form one half; the other combines the tick count shifted into the high 32
			// bits with position and seed, so tick count 5, position 100, seed 0 gives
			// 0x0000000500000064.
			data.DataHash = GuidOps.ToGuid((ulong) data.Date.Ticks, ((ulong) data.TickCount << 32) ^ (ulong) LastEventPosition ^ (ulong) _positionSeed);

			EntryLength = size;

			data.Description = body != null ? LogViewerInterns.Intern(body) : string.Empty;

			return data;
			}

		private void OnAttribute(string name, string value, LogData data)
			{
			switch (name)
				{
				case "module":

					data.Module = LogViewerInterns.Intern(value);

					break;

				case "source":

					data.Source = LogViewerInterns.Intern(value);

					break;

				case "date":

					data.Date = LogMonitor.GetDateTime(value, _year);

					break;

				case "pid":

					data.ProcessId = int.TryParse(value, out int pid) ? pid : 0;

					break;

				case "thread":

					data.ThreadId = Int32.TryParse(value, out int tid) ? tid : 0;

					break;

				case "tickcount":

					data.TickCount = Str2TickCount(value);

					break;

				case "process":

					data.ProcessName = LogViewerInterns.Intern(value);

					break;

				case "hostname":

					data.HostName = LogViewerInterns.Intern(value);

					break;

				case "severity":

					// The byte cast keeps the low 8 bits: severity 300 becomes 44; unparsable pid,
					// thread or severity values become 0.
					data.Priority = int.TryParse(value, out int sev) ? (byte) sev : (byte) 0;

					break;
				}
			}

		/// <summary>
		/// Negative text parses as int and is reinterpreted, so "-1" gives 4294967295; other text
		/// parses as uint; empty, null or unparsable input gives 0.
		/// </summary>
		internal static uint Str2TickCount(string val)
			{
			if (string.IsNullOrEmpty(val))
				{
				return 0U;
				}

			if (val[0] == '-')
				{
				int tc;

				if (int.TryParse(val, out tc))
					{
					return (uint) tc;
					}
				}
			else
				{
				uint tc;

				if (uint.TryParse(val, out tc))
					{
					return tc;
					}
				}

			return 0U;
			}


		private static string ToLowercase(string value)
			{
			lock (String2LoweCase)
				{
				string lower;

				if (String2LoweCase.TryGetValue(value, out lower))
					{
					return lower;
					}

				lower = value.ToLower();

				String2LoweCase[value] = lower;

				return lower;
				}
			}

		private void OnAttribute(AttributeBuilder builder, LogData data)
			{
			// Names are lowercased so OnAttribute's matching ignores case; values keep their case.
			string name = ToLowercase(builder.Name.ToString());
			string value = builder.Value.ToString();

			builder.Reset();

			OnAttribute(name, value, data);
			}

		private enum EParseState
			{
			None,
			Name,
			Equ,
			Quote,
			Value
			}

		/// <summary>
		/// Example: for pid="12" module=x, 'p' moves None to Name, '=' to Quote, the opening quote
		/// to Value and is recorded, the closing quote emits pid=12, and the space is skipped;
		/// "module=" leads to Quote, 'x' starts an unquoted Value, and the header's end emits
		/// module=x.
		/// </summary>
		private void ParseAttributes(string header, LogData data)
			{
			AttributeBuilder builder = _builder.Reset();

			int hlen = header.Length;

			for (int j = 0; j < hlen; j++)
				{
				char c = header[j];

				switch (builder.State)
					{
					case EParseState.None:
						if (Char.IsWhiteSpace(c))
							{
							continue;
							}

						builder.State = EParseState.Name;

						builder.Name.Append(c);

						break;

					case EParseState.Name:
						if (Char.IsWhiteSpace(c))
							{
							builder.State = EParseState.Equ;

							break;
							}

						if (c == '=')
							{
							builder.State = EParseState.Quote;

							break;
							}

						builder.Name.Append(c);

						break;

					// A name followed by whitespace: if the next non-space character is not '=',
					// the name is emitted with an empty value, and j-- makes the loop read that
					// character again as the start of the next name.
					case EParseState.Equ:
						if (Char.IsWhiteSpace(c))
							{
							continue;
							}

						if (c == '=')
							{
							builder.State = EParseState.Quote;

							break;
							}

						OnAttribute(builder, data);

						j--; // push j back

						break;

					case EParseState.Quote:
						if (Char.IsWhiteSpace(c))
							{
							continue;
							}

						if (c == '\'' || c == '"')
							{
							builder.Quote = c;

							builder.State = EParseState.Value;

							break;
							}

						if (c == '&')
							{
							j = Unescape(header, j, ref c);
							}

						builder.Value.Append(c);

						builder.State = EParseState.Value;

						break;

					case EParseState.Value:
						if (builder.Quote != (char) 0)
							{
							if (builder.Quote == c)
								{
								OnAttribute(builder, data);
								}
							else
								{
								if (c == '&')
									{
									j = Unescape(header, j, ref c);
									}

								builder.Value.Append(c);
								}
							}
						else if (Char.IsWhiteSpace(c))
							{
							OnAttribute(builder, data);
							}
						else
							{
							if (c == '&')
								{
								j = Unescape(header, j, ref c);
								}

							builder.Value.Append(c);
							}

						break;
					}
				}

			if (builder.State != EParseState.None)
				{
				OnAttribute(builder, data);
				}
			}

		/// <summary>
		/// Decodes lt, gt, amp, apos and quot, in any case, when a ';' follows: c gets the
		/// character and the returned index is the ';', so the loop resumes after it. Any other
		/// name, such as #34, or no ';' leaves c as '&amp;' and the index unchanged.
		/// </summary>
		private static int Unescape(string header, int i, ref char c)
			{
			int pos = i + 1;

			int semi = header.IndexOf(';', pos);

			if (semi >= 0)
				{
				switch (header.Substring(pos, semi - pos).ToLower())
					{
					case "lt":
						c = '<';

						i = semi;

						break;

					case "gt":
						c = '>';

						i = semi;

						break;

					case "amp":
						c = '&';

						i = semi;

						break;

					case "apos":
						c = '\'';

						i = semi;

						break;

					case "quot":
						c = '"';

						i = semi;

						break;
					}
				}

			return i;
			}
		}
	}
