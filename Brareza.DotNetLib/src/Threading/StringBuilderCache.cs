using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Brareza.DotNetLib.Threading
{
	/// <summary>
	/// Hands out one StringBuilder per thread for reuse; disposing the wrapper gives it back.
	/// </summary>
	internal static class StringBuilderCache
	{
		private const int MaxCachedCapacity = 16 * 1024;
		private const int DefaultCapacity = 256;

		[ThreadStatic]
		private static StringBuilder _cached;

		public static ICachedStringBuilder Get()
		{
			return Get(DefaultCapacity);
		}

		public static ICachedStringBuilder Get(int capacity)
		{
			StringBuilder sb = _cached;
			if (sb != null && capacity <= sb.Capacity)
			{
				_cached = null;
				sb.Clear();
			}
			else
			{
				sb = new StringBuilder(Math.Max(capacity, 16));
			}
			return new CachedStringBuilder(sb);
		}

		public static string ToXml(Action<XmlTextWriter> write)
		{
			return ToXml(DefaultCapacity, Encoding.UTF8, Formatting.None, write);
		}

		public static string ToXml(string elementName, Action<XmlTextWriter> write)
		{
			return ToXml(wr =>
			{
				wr.WriteStartElement(elementName);
				write(wr);
				wr.WriteEndElement();
			});
		}

		public static string ToXml(XmlWriterSettings settings, Action<XmlTextWriter> write)
		{
			return ToXml(DefaultCapacity, settings.Encoding, settings.Indent ? Formatting.Indented : Formatting.None, wr =>
			{
				if (settings.Indent && !string.IsNullOrEmpty(settings.IndentChars))
				{
					wr.IndentChar = settings.IndentChars[0];
					wr.Indentation = settings.IndentChars.Length;
				}
				// As XmlWriter does, only a whole document gets the declaration.
				if (!settings.OmitXmlDeclaration && settings.ConformanceLevel == ConformanceLevel.Document)
				{
					wr.WriteStartDocument();
				}
				write(wr);
			});
		}

		public static string ToXml(int capacity, Encoding encoding, Formatting formatting, Action<XmlTextWriter> write)
		{
			using (ICachedStringBuilder sb = Get(capacity))
			{
				using (var sw = new EncodedStringWriter(sb.Builder, encoding))
				using (var wr = new XmlTextWriter(sw) { Formatting = formatting })
				{
					write(wr);
					wr.Flush();
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Reads the XML text with the given reader function.
		/// </summary>
		public static T FromXml<T>(this string xml, Func<XmlReader, T> read)
		{
			using (var sr = new StringReader(xml))
			using (var r = new XmlTextReader(sr))
			{
				return read(r);
			}
		}

		private sealed class EncodedStringWriter : StringWriter
		{
			private readonly Encoding _encoding;

			public EncodedStringWriter(StringBuilder sb, Encoding encoding)
				: base(sb)
			{
				_encoding = encoding;
			}

			public override Encoding Encoding
			{
				get { return _encoding ?? base.Encoding; }
			}
		}

		private sealed class CachedStringBuilder : ICachedStringBuilder
		{
			private StringBuilder _sb;

			public CachedStringBuilder(StringBuilder sb)
			{
				_sb = sb;
			}

			public StringBuilder Builder
			{
				get { return _sb; }
			}

			public int Capacity
			{
				get { return _sb.Capacity; }
			}

			public int Length
			{
				get { return _sb.Length; }
			}

			public void Append(string value)
			{
				_sb.Append(value);
			}

			public void Append(object value)
			{
				_sb.Append(value);
			}

			public void Append(char sym)
			{
				_sb.Append(sym);
			}

			public void AppendLine(string value)
			{
				_sb.AppendLine(value);
			}

			public void AppendLine()
			{
				_sb.AppendLine();
			}

			public override string ToString()
			{
				return _sb.ToString();
			}

			public void Dispose()
			{
				if (_sb != null && _sb.Capacity <= MaxCachedCapacity)
				{
					_cached = _sb;
				}
				_sb = null;
			}
		}
	}
}
