using System;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query.Legacy
{
	/// <summary>
	/// Create sub types for each context, so only the message string need to be passed in
	/// </summary>
	[Serializable, Obsolete("Legacy reporting.")]
	public class ParameterParsingException : BrireRenException 
	{
		public ParameterParsingException(string s) : base(s) 
		{
		}

		/// <summary>
		/// Keeps the underlying parse error as the inner exception, so its details are preserved.
		/// </summary>
		public ParameterParsingException(string s, Exception ex) : base(s,ex)
		{
		}
	}
}
