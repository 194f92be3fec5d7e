using Brareza.NS;

namespace Brareza.SV
{
	/// <summary>
	/// Application class for the site, and all of its behavior comes from BrarezaWebApplication.
	/// </summary>
	public class Global : Brareza.NS.UI.BrarezaWebApplication
	{
		public Global()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
		}
	}
}
