using System;
using System.Web.Services.Protocols;
using System.Xml;

namespace Brareza.NS.Exceptions
{
	/// <summary>
	/// A web service fault: the error reference as the fault code, the request URL as the actor.
	/// </summary>
	[Serializable]
	public class BrireRenSoapException : SoapException
	{
		public BrireRenSoapException(string errorRef, string message, string actor, Exception inner)
			: base(message, new XmlQualifiedName(errorRef), actor, inner)
		{
		}

		public static void Throw(string errorRef, string message, string actor, Exception inner)
		{
			throw new BrireRenSoapException(errorRef, message, actor, inner);
		}
	}
}
