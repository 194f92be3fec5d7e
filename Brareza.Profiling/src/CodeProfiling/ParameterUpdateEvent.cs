using System;
using System.IO;

namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// Sent while a profiled call runs, with the full list of its parameters so far.
	/// </summary>
	[Serializable]
	public class ParameterUpdateEvent : CodeProfilerData
	{
		private Guid m_profilerId;
		private FunctionParameter[] m_funcParams;

		public ParameterUpdateEvent(Guid profilerId, FunctionParameter[] funcParams)
		{
			m_profilerId = profilerId;
			m_funcParams = funcParams;
			m_codeProfilerEventType = CodeProfilerEventType.ParameterUpdateEventData;
		}

		public static void Write(ParameterUpdateEvent data, BinaryWriter writer)
		{
			writer.Write(data.m_profilerId.ToString());
			FunctionParameter.Write(data.m_funcParams, writer);
		}

		public static ParameterUpdateEvent Read(BinaryReader reader)
		{
			try
			{
				Guid profilerId = new Guid(reader.ReadString());
				return new ParameterUpdateEvent(profilerId, FunctionParameter.Read(reader));
			}
			catch
			{
				return null;
			}
		}
	}
}
