using System;
using Brareza.NS.Utilities;

namespace Brareza.WebControls
{
	/// <summary>
	/// Resource manager of the web controls' UI text, under the name the controls create it by
	/// within their namespace: a key with no resource text answers with the key itself.
	/// </summary>
	public class ResourceManager : BrarezaResourceManager
	{
		public ResourceManager(Type resourceSource) : base(resourceSource)
		{
		}
	}
}
