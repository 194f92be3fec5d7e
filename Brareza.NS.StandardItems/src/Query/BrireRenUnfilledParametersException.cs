using System;
using System.Runtime.Serialization;

using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Thrown when a query is run or resolved while some of its parameters have no valid value.
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	[Serializable]
	public class BrireRenUnfilledParametersException : BrireRenException
	{
		public BrireRenUnfilledParametersException(ParameterArray parameters) : base("The query has parameters without a valid value.")
		{
		}

		protected BrireRenUnfilledParametersException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
