using System;
using System.Reflection;
using System.Runtime.Serialization;
using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// A tab strip was given a tab that is null, not a tab, or not in the strip.
	/// </summary>
	[Serializable]
	public class InvalidTabException : BrireRenException
	{
		public InvalidTabException(string messageRef, object[] messageParms, string resBaseName, Assembly resAssembly) : base(messageRef, messageParms, resBaseName, resAssembly) { }

		protected InvalidTabException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
