using System;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// A templated control was rendered without one of the templates it requires.
	/// </summary>
	[Serializable]
	public class MissingTemplateException : BrireRenException
	{
		public MissingTemplateException(string message, string templateName) : base(message)
		{
		}

		protected MissingTemplateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
