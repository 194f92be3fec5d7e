using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	///	Exception that occurs when a parameter resolves to be empty or the parameter filter is turned on but parameter value cannot be found.
	/// </summary>
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class EmptyParameterException : BrireRenException
	{
		/// <summary>
		/// Member variable for parameter name that results in an empty parameter
		/// </summary>
		public string		ParameterName;

		/// <summary>
		/// Constructor for this class
		/// </summary>
		/// <param name="parameterName">Name of the parameter</param>
		public EmptyParameterException(string parameterName) : base("Empty Parameter")
		{
			// The name is kept apart from the message, which is always "Empty Parameter".
			ParameterName = parameterName;
		}

		/// <summary>
		/// Used to read an Exception object from a serialization stream.
		/// </summary>
		/// <param name="info">Serialization Info</param>
		/// <param name="context">The contextual information about the source or destination.</param>
		protected EmptyParameterException(SerializationInfo info, StreamingContext context) : base (info, context) 
		{
			// The key must match the one written in GetObjectData, or deserialization fails.
			ParameterName = (string)info.GetValue("ParameterName", typeof(string));
		}

		/// <summary>
		/// Used to write an Exception object to a serialization stream.
		/// </summary>
		/// <param name="info">Serialization Info</param>
		/// <param name="context">The contextual information about the source or destination.</param>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// ParameterName is added before the base data so both travel together when the
			// exception crosses a serialization boundary.
			info.AddValue("ParameterName", ParameterName, typeof(string));
			base.GetObjectData(info, context);
		}
	}
}
