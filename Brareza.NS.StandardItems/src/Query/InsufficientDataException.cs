using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Description of the error condition.
	/// </summary>
    public class InsufficientDataException : BrireRenException
	{
		/// <summary>
		/// Constructor used to instantiate an instance of InsufficientDataException class.
		/// </summary>
		/// <param name="exception">The exception of the failure.</param>
		public InsufficientDataException ( string exception ) : base(exception)
		{
		}
	}

	/// <summary>
	/// Description of the error condition.
	/// </summary>
	public class InvalidResourceTypesException : InsufficientDataException
	{
		/// <summary>
		/// Constructor used to instantiate an instance of InvalidResourceTypesException class.
		/// </summary>
		/// <param name="exception">The exception of the failure.</param>
		public InvalidResourceTypesException ( string exception ) : base(exception)
		{
		}
	}

	/// <summary>
	/// Description of the error condition.
	/// </summary>
	public class InvalidFieldsException : InsufficientDataException
	{
		/// <summary>
		/// Constructor used to instantiate an instance of InvalidFieldsException class.
		/// </summary>
		/// <param name="exception">The exception of the failure.</param>
		public InvalidFieldsException ( string exception ) : base(exception)
		{
		}
	}
}
