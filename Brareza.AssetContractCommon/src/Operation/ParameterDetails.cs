using System;

namespace Brareza.AssetContractCommon.Operation
{
	/// <summary>
	/// One input or output parameter of an operation: its display type and the strings of its label and control.
	/// </summary>
	[Serializable]
	public class ParameterDetails
	{
		private Guid m_paramTypeGuid;
		private Guid m_lblStringGuid;
		private Guid m_ctrlStringGuid;

		public ParameterDetails(Guid paramTypeGuid, Guid lblStringGuid, Guid ctrlStringGuid)
		{
			m_paramTypeGuid = paramTypeGuid;
			m_lblStringGuid = lblStringGuid;
			m_ctrlStringGuid = ctrlStringGuid;
		}

		public Guid ParamTypeGuid
		{
			get { return m_paramTypeGuid; }
		}

		public Guid LblStringGuid
		{
			get { return m_lblStringGuid; }
		}

		public Guid CtrlStringGuid
		{
			get { return m_ctrlStringGuid; }
		}
	}
}
