using System;
using System.Runtime.Serialization;

using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Thrown when a parameter value does not have the form its type needs.
	/// </summary>
	[Serializable]
	public class BrireRenBadFormatException : BrireRenException
	{
		private readonly string m_parameterName;

		public BrireRenBadFormatException(string parameterName) : base("The value of parameter \"" + parameterName + "\" is badly formatted.")
		{
			m_parameterName = parameterName;
		}

		/// <summary>
		/// The name of the parameter whose value is badly formatted.
		/// </summary>
		public string BadlyFormatedParameter
		{
			get { return m_parameterName; }
		}

		protected BrireRenBadFormatException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			m_parameterName = info.GetString("BadlyFormatedParameter");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("BadlyFormatedParameter", m_parameterName);
		}
	}
}
