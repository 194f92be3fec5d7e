using System;
using Brareza.NS.Presentation;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// The session and request state a context menu factory builds its menu for.
	/// </summary>
	[Serializable]
	public class HttpStateArgs
	{
		public string strSessionID;
		public int nSessionTimeout;
		public bool bIsNewSession;
		public Uri RequestUrl;
		public BrowserSupportLevel BrowserLevel;
	}
}
