/*
 * Serializable state-service reply that pairs a success flag with the exception behind a failure.
 * Both properties are settable, and the parameterless constructor leaves Result false and Failure
 * null.
 */
using System;

namespace Brareza.TaskManagement.Common.ClientTask.Data
{
	[Serializable]
	public class StateServiceResponse
	{
		protected Exception m_failure;
		protected bool m_result;

		public bool Result
		{
			get { return m_result; }
			set { m_result = value; }
		}

		public Exception Failure
		{
			get { return m_failure; }
			set { m_failure = value; }
		}

		public StateServiceResponse(bool result, Exception failure)
		{
			m_result = result;
			m_failure = failure;
		}
		
		public StateServiceResponse()
		{

		}
	}
}
