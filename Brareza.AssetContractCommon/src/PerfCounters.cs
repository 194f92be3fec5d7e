/*
 * Exposes one static GUID, TimeToEditGuid; braces in its string parse the same as the unbraced
 * form.
 */
using System;

namespace Brareza.AssetContractCommon
{
	public class PerfCounters
	{
		public PerfCounters()
		{
		}

		public static readonly Guid TimeToEditGuid = new Guid("{88c14635-c175-427d-9a0c-d97fbbe3be10}");
	}
}
