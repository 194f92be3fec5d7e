/*
 * User-facing query exceptions whose Message is a localized string looked up by the concrete
 * exception's class name.
 */
using System;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Query
{
	public abstract class QueryBuilderUserException : BrireRenException
	{
		private Type m_messageType;
		public QueryBuilderUserException(Type messageType) : base("User format exception. This should have been caught by the page.")
		{
			m_messageType = messageType;
		}

		/// <summary>
		/// For SummaryNeedsMultipleFieldsException, this looks up the key
		/// "SummaryNeedsMultipleFieldsException" in QueryBuilderSummary's resources.
		/// </summary>
		public override string Message
		{
			get
			{
				BrarezaResourceManager rm = new BrarezaResourceManager(m_messageType);
				return rm.GetString(this.GetType().Name);
			}
		}
	}

	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class SummaryNeedsMultipleFieldsException : QueryBuilderUserException
	{
		public SummaryNeedsMultipleFieldsException() : base(typeof(QueryBuilderSummary))
		{
		}
	}
}
