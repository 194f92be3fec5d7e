using System;
using System.Collections.Specialized;

namespace Brareza.AssetContractCommon.Summary
{
	/// <summary>
	/// A summary page that hands its posted values to the summary controls on it.
	/// </summary>
	public interface ISummaryPagePostBackDataHandler
	{
		NameValueCollection PostBackData { get; }

		string PageHiddenControlId { get; }
	}
}
