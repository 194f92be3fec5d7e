/*
 * Reads <event ...>...</event> records from a UTF-8 log stream by scanning bytes, without an XML
 * parser. LocateEntry finds a byte pattern in buffer-sized chunks, ReadEvent uses it to cut out
 * one event's text, and Load splits that into the attribute header and body, extends a CDATA body
 * that contains an early "</event>", and passes both to the base class to fill Data. Load leaves
 * the stream at NextEventPosition, so repeated ReadEvent calls walk the file event by event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Monitoring;
using Brareza.LogViewer.UI.Controls;
using Brareza.LogViewer.UI.Forms;
using Brareza.LogViewer.Utility;
using Brareza.Profiling.Threading;

namespace Brareza.LogViewer.Constructs
	{
	public sealed class LogEventLocator : LogEventLocatorBase
		{
		#region Constants

		private static readonly byte[] EventStart = Encoding.UTF8.GetBytes("<event ");
		private static readonly byte[] EventEnd = Encoding.UTF8.GetBytes("</event>");
		private static readonly byte[] CDataEnd = Encoding.UTF8.GetBytes("]]>");

		#endregion


		private readonly Stream _stream;

		public readonly byte[] Buffer = new byte[4096];


		public LogEventLocator(Stream stream, int year, long positionSeed = 0) : base(year, positionSeed)
			{
			_stream = stream;
			}

		/// <summary>
		/// Uses Array.IndexOf to jump to each candidate first byte, then compares the rest.
		/// gotFirst is set to the latest candidate even when the full compare fails, and
		/// LocateEntry uses it as a resume point; data not longer than the pattern gives -1.
		/// </summary>
		private static int FindMatch(byte[] data, byte[] pattern, int datasize, ref int gotFirst)
			{
			int sizemax = datasize - pattern.Length;

			if (sizemax <= 0)
				{
				return -1;
				}

			for (int pos = 0; pos < sizemax; pos++)
				{
				pos = Array.IndexOf(data, pattern[0], pos, sizemax - pos + 1);

				if (pos < 0)
					{
					return -1;
					}

				gotFirst = pos; // we located the scan start marker in this buffer

				// run a full pattern comparison
				int i = 1;
				for (; i < pattern.Length; i++)
					{
					if (pattern[i] != data[pos + i])
						{
						break;
						}
					}

				// done if all the loop always gets consumed
				if (i == pattern.Length)
					{
					return pos;
					}
				}

			return -1;
			}

		public long NextEventPosition;

		private string _entry;

		public bool ReadEvent()
			{
			Guid id = Load(_stream);

			return id != Guid.Empty;
			}

		/// <summary>
		/// Returns the absolute offset of entry, reading up to 4096 bytes per chunk. After a miss
		/// the next read starts entry.Length bytes before the chunk's end, so a match split across
		/// chunks is still found: with a full 4096-byte chunk and the 8-byte "&lt;/event&gt;", the
		/// next chunk starts 4088 bytes further on.
		/// </summary>
		public static long LocateEntry(Stream stream, byte[] entry, byte[] buffer, int busize, bool locateFirst,
		                               ref long next)
			{
			long init = 0;

			int first = -1;

			while (true)
				{
				long pos = stream.Position;

				if (init == 0)
					{
					init = pos;
					}

				int n = stream.Read(buffer, 0, Math.Min(4096, busize));

				if (n < entry.Length)
					{
					return -1;
					}

				int ret = FindMatch(buffer, entry, n, ref first);

				if (ret >= 0)
					{
					return init + ret;
					}

				if (locateFirst)
					{
					// On a miss, next moves to the last first-byte candidate, or past the chunk
					// when none was seen, so the caller can resume there.
					next = first >= 0 ? pos + first : pos + n;
					}

				if (n < busize)
					{
					return -1;
					}

				int next2 = n - entry.Length;

				init += next2;

				stream.Position = init;
				}
			}

		public static string ReadEvent(Stream stream, byte[] buffer, out long start, ref long next)
			{
			start = LocateEntry(stream, EventStart, buffer, buffer.Length, true, ref next);

			if (start < 0)
				{
				return null;
				}

			stream.Position = start + EventStart.Length;

			long end = LocateEntry(stream, EventEnd, buffer, buffer.Length, false, ref next);

			if (end < 0)
				{
				return null;
				}

			// Offsets are bytes: an event at 100 whose "</event>" starts at 180 gives size 88 and
			// next 188.
			long size = end - start + EventEnd.Length;

			next = end + EventEnd.Length;

			byte[] dst = buffer.Length >= size ? buffer : new byte[size];

			stream.Position = start;

			int n = stream.Read(dst, 0, (int) size);

			if (n != size)
				{
				return null;
				}

			return Encoding.UTF8.GetString(dst, 0, (int) size);
			}

		public static bool AddBody(Stream stream, byte[] buffer, ref string entry, ref string body, long start, long end)
			{
			stream.Position = start;

			long size = end - start;

			byte[] dst = buffer.Length >= size ? buffer : new byte[size];

			int n = stream.Read(dst, 0, (int) size);

			if (n != size)
				{
				return false;
				}

			string next = Encoding.UTF8.GetString(dst, 0, (int) size);

			entry += next;
			body += next;

			return true;
			}

		public Guid Load(Stream stream)
			{
			long cur = stream.Position;

			LastEventPosition = cur;

			long next = cur;

			try
				{
				_entry = ReadEvent(stream, Buffer, out LastEventPosition, ref next);

				if (_entry == null)
					{
					// EOF
					return Guid.Empty;
					}

				// The first '>' is taken as the end of the start tag; the header is the text
				// between "<event " and it.
				int tapos = _entry.IndexOf('>');

				if (tapos < 0)
					{
					throw new Exception("no event tag closure");
					}

				string header = _entry.Substring(EventStart.Length, tapos - EventStart.Length);

				int codeOffset = EventStart.Length + header.Length + 1;

				string code = _entry.Substring(codeOffset, _entry.Length - (codeOffset + EventEnd.Length)).Trim();

				LogData entry;

				if (code.StartsWith(@"<![CDATA["))
					{
					// A CDATA body without "]]>" at its end means the "</event>" found lies inside
					// the CDATA; next is moved back onto it and the text up to and including the
					// real "]]>" is appended.
					if (!code.EndsWith(@"]]>"))
						{
						// locate the end of the CDATA
						next -= EventEnd.Length;

						long codeEnd = LocateEntry(stream, CDataEnd, Buffer, Buffer.Length, false, ref next);

						if (codeEnd < 0)
							{
							// CDATA was not found inside this file, no more events can be parsed.

							stream.Position = LastEventPosition;
							return Guid.Empty;
							}

						NextEventPosition = codeEnd + CDataEnd.Length;

						if (!AddBody(stream, Buffer, ref _entry, ref code, next, NextEventPosition))
							{
							Trace.TraceError("[LV2 E " + ProfilingPerformance.ProcessId.ToString() + @"] Incomplete CDATA found: " + _entry);
							stream.Position = codeEnd;
							return Guid.Empty;
							}

						next = NextEventPosition;
						}

					// Strips "<![CDATA[" (9 characters) and "]]>" (3), 12 in all, and turns
					// escaped "]]&gt;" back into "]]>".
					code = code.Substring(9, code.Length - 12).Replace("]]&gt;", "]]>");
					}
				else
					{
					code = HttpUtility.HtmlDecode(code);
					}

				// The size passed is the byte count from where Load started to the stream's
				// current position.
				entry = Spawn(header, code, (int) (stream.Position - cur));

				return entry != null ? entry.DataHash : Guid.Empty;
				}
			catch (Exception e)
				{
				// Parse errors are shown in a dialog, and Load returns Guid.Empty.
				DialogBase.ShowExternal(e);
				}
			finally
				{
				// Runs on every path, so the stream always ends at next, whichever way Load exits.
				NextEventPosition = next;

				stream.Position = next;
				}

			return Guid.Empty;
			}

		/// <summary>
		/// Matches description, source and module, and the process name only when DeepSearch is on;
		/// returns false when Data is null.
		/// </summary>
		public bool IsMatch(System.Text.RegularExpressions.Regex re)
			{
			if (Data == null)
				{
				return false;
				}

			if (re.IsMatch(Data.Description))
				{
				return true;
				}

			if (re.IsMatch(Data.Source))
				{
				return true;
				}

			if (re.IsMatch(Data.Module))
				{
				return true;
				}

			if (!LogGridViewData.DeepSearch)
				{
				return false;
				}

			if (re.IsMatch(Data.ProcessName))
				{
				return true;
				}

			return false;
			}


		/// <summary>
		/// Checks the same fields as IsMatch, as case-insensitive substrings in the current
		/// culture.
		/// </summary>
		public bool ContainsString(string s, bool sense)
			{
			if (Data == null)
				{
				return false;
				}

			if (Data.Description.IndexOf(s, StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
				return true;
				}

			if (Data.Source.IndexOf(s, StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
				return true;
				}

			if (Data.Module.IndexOf(s, StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
				return true;
				}

			if (!LogGridViewData.DeepSearch)
				{
				return false;
				}

			if (Data.ProcessName.IndexOf(s, StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
				return true;
				}

			return false;
			}
		}
	}
