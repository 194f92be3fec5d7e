/*
 * A consumer contract with only a settable ReadOnly flag.
 */
namespace Brareza.NS.UI.Controls
{
	public interface IDownloadBlockoutWindowConsumer
	{
		bool ReadOnly
		{
			get; set;
		}

	}
}
