/*
 * Priority values are signed weights around Normal at zero. Status values run from New at 0 to
 * Failed at 3.
 */
using Brareza.Database;

namespace Brareza.NS.Messaging
{
	public enum NSMessagePriority {
		VeryHigh = 1000,
		High = 500,
		MedHigh = 250,
		Normal = 0,
		Low = -500,
		VeryLow = -1000
	}
	
	public enum NSMessageStatus {
		New = 0,
		Opened,
		Closed,
		Failed
	}
}
