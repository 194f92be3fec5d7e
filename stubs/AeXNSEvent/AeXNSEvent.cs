// Stand-in for the AeXNSEvent COM library: an event with data blocks of rows that renders as XML. The COM server
// that queues events to the server is not rebuilt.
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace AeXNSEvent
{
	public enum RowMode
	{
		ROW_MODE_AUTO = 0
	}

	public interface IAeXNSEventResource
	{
	}

	public interface IAeXNSEventDataRow
	{
		void AddField(object value);
	}

	public interface IAeXNSEventDataBlock
	{
		IAeXNSEventDataRow AddRow(RowMode mode);
	}

	public interface IAeXNSEvent
	{
		string To { get; set; }
		IAeXNSEventResource DefaultResource { get; }
		IAeXNSEventDataBlock AddDataBlock(string dataClassGuid, IAeXNSEventResource resource);
		string Xml { get; }
		void SendQueued(string queueName);
	}

	public class AeXNSEventClass : IAeXNSEvent
	{
		private readonly List<DataBlock> _blocks = new List<DataBlock>();
		private readonly Resource _defaultResource = new Resource();

		public string To { get; set; }

		public IAeXNSEventResource DefaultResource
		{
			get { return _defaultResource; }
		}

		public IAeXNSEventDataBlock AddDataBlock(string dataClassGuid, IAeXNSEventResource resource)
		{
			var block = new DataBlock(dataClassGuid);
			_blocks.Add(block);
			return block;
		}

		public string Xml
		{
			get
			{
				var sb = new StringBuilder();
				sb.Append("<message><to>").Append(SecurityElement.Escape(To)).Append("</to>");
				foreach (DataBlock block in _blocks)
				{
					sb.Append("<dataBlock dataClassGuid=\"").Append(SecurityElement.Escape(block.DataClassGuid)).Append("\">");
					foreach (DataRow row in block.Rows)
					{
						sb.Append("<row>");
						foreach (object value in row.Fields)
						{
							sb.Append("<field>").Append(SecurityElement.Escape(value == null ? string.Empty : value.ToString())).Append("</field>");
						}
						sb.Append("</row>");
					}
					sb.Append("</dataBlock>");
				}
				return sb.Append("</message>").ToString();
			}
		}

		/// <summary>No queue host here: the event is accepted and dropped.</summary>
		public void SendQueued(string queueName)
		{
		}

		private sealed class Resource : IAeXNSEventResource
		{
		}

		private sealed class DataBlock : IAeXNSEventDataBlock
		{
			public readonly string DataClassGuid;
			public readonly List<DataRow> Rows = new List<DataRow>();

			public DataBlock(string dataClassGuid)
			{
				DataClassGuid = dataClassGuid;
			}

			public IAeXNSEventDataRow AddRow(RowMode mode)
			{
				var row = new DataRow();
				Rows.Add(row);
				return row;
			}
		}

		private sealed class DataRow : IAeXNSEventDataRow
		{
			public readonly List<object> Fields = new List<object>();

			public void AddField(object value)
			{
				Fields.Add(value);
			}
		}
	}
}
