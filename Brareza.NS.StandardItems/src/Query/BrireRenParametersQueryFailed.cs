using System;
using System.Runtime.Serialization;

using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Thrown when the query that lists the values of a parameter fails.
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	[Serializable]
	public class BrireRenParametersQueryFailed : BrireRenException
	{
		public BrireRenParametersQueryFailed(Parameter parameter, Exception inner)
			: base("The query for the values of parameter \"" + (parameter == null ? string.Empty : parameter.Name) + "\" failed.", inner)
		{
		}

		protected BrireRenParametersQueryFailed(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
