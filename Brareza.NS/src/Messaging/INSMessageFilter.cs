/*
 * A filter names the message source and the type Guid it applies to, and EvaluateNSMessage returns
 * a bool for a given message.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.Messaging
{
	/// <summary>
	/// Summary description for INSMessageFilter.
	/// </summary>
	[Guid("CFE27A48-E466-4899-8D11-4BFA879D50B9")]
	public interface INSMessageFilter
	{
		bool EvaluateNSMessage(INSMessage message);
		string NSMessageSource { get; }
		Guid NSMessageTypeGuid { get;  }
	}
}
