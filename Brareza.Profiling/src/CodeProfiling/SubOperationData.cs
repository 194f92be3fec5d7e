/*
 * Serializable holder for an operation count and a duration, kept as plain read-write values with
 * no checks on range or units.
 */
using System;
using System.Security;
using System.Security.Principal;
using Brareza.Profiling;

namespace Brareza.Profiling.CodeProfiling
{
	[Serializable]
	public class SubOperationData
	{
		private int m_OperationCount;
		private double m_OperationDuration;

		public SubOperationData ( )
		{
		}

		public int OperationCount
		{
			get
			{
				return m_OperationCount;
			}

			set
			{
				m_OperationCount = value;
			}
		}

		public double OperationDuration
		{
			get
			{
				return m_OperationDuration;
			}

			set
			{
				m_OperationDuration = value;
			}
		}
	}
}
