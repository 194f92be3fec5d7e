/*
 * Message contract: priority and source are read-only, while the creation date and the XML body
 * can be set.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.Messaging
{
	[ Guid("5DF37C65-1B94-4a62-9140-5F80E4AB5F9D") ]
	public interface INSMessage
	{
		DateTime CreatedDate { get; set; }
		NSMessagePriority Priority { get; }
		string Source { get; }
		string Xml { get; set; }
	}
}
