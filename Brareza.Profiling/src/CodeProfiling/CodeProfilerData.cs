using System;
using System.IO;
using System.Collections;

namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// Generic CodeProfilerEvent class. 
	/// </summary>
	[Serializable]
	public class CodeProfilerData : ProfilerData
	{
		protected CodeProfilerEventType m_codeProfilerEventType;

		/// <summary>
		/// Construct a type-appropriate CodeProfilerData instance and write its 
		/// contents to the output stream.
		/// </summary>
		/// <param name="data">Generic (base class) CodeProfilerData instance</param>
		/// <param name="writer">BinaryWriter output stream</param>
		public static void Write(CodeProfilerData data, BinaryWriter writer)
		{
			Write(data, writer, -1);
		}

		/// <summary>
		/// Read a type-appropriate CodeProfilerData instance from the 
		/// input stream.
		/// </summary>
		/// <param name="reader">reader</param>
		/// <returns>The read data.</returns>
		public static CodeProfilerData Read(BinaryReader reader)
		{
			return Read(reader, -1);
		}

		/// <summary>
		/// As described above.
		/// </summary>
		/// <param name="data">Generic CodeProfilerData instance</param>
		/// <param name="writer">Output stream</param>
		/// <param name="protocolVersion">Protocol version number</param>
		public static void Write(CodeProfilerData data, BinaryWriter writer, int protocolVersion)
		{
			switch (data.m_codeProfilerEventType)
			{
				case CodeProfilerEventType.StartProfilingEventData:
					StartProfilingEvent startEvent = data as StartProfilingEvent;
					if (startEvent != null)
					{
						// The type code is written only when the runtime type matches the declared
						// type; otherwise nothing at all is written for the record.
						writer.Write((int)data.m_codeProfilerEventType);
						StartProfilingEvent.Write(startEvent, writer);
					}
					break;
				case CodeProfilerEventType.StopProfilingEventData: 
					StopProfilingEvent stopEvent = data as StopProfilingEvent;
					if (stopEvent != null)
					{
						writer.Write((int)data.m_codeProfilerEventType);
						StopProfilingEvent.Write(stopEvent, writer);
					}
					break;
				case CodeProfilerEventType.ParameterUpdateEventData:
					ParameterUpdateEvent updateEvent = data as ParameterUpdateEvent;
					if (updateEvent != null)
					{
						writer.Write((int)data.m_codeProfilerEventType);
						ParameterUpdateEvent.Write(updateEvent, writer);
					}
					break;
				default:
					// Zero is written as a type code with no body; Read returns null for it unless
					// zero is one of the handled codes.
					writer.Write(0);
					break;
			}
		}

		/// <summary>
		/// As described above.
		/// </summary>
		/// <param name="reader">Input stream</param>
		/// <param name="protocolVersion">Protocol version number</param>
		/// <returns>The read data.</returns>
		public static CodeProfilerData Read(BinaryReader reader, int protocolVersion)
		{
			try
			{
				// Subclass readers are called without the protocol version, so all versions share
				// one layout.
				switch ((CodeProfilerEventType)reader.ReadInt32())
				{
					case CodeProfilerEventType.StartProfilingEventData:
						return StartProfilingEvent.Read(reader);
					case CodeProfilerEventType.StopProfilingEventData:
						return StopProfilingEvent.Read(reader);
					case CodeProfilerEventType.ParameterUpdateEventData:
						return ParameterUpdateEvent.Read(reader);
					default:
						break;
				}
			}
			catch
			{
			}
			return null;
		}
	}

	#region Specific data types

	/// <summary>
	/// Sent when exiting a profiled function. Provides stats to
	/// the parent function for reporting purposes.
	/// </summary>
	[Serializable]
	public class StopProfilingEvent : CodeProfilerData
	{
		private Guid m_profilerId = Guid.Empty;
		private double m_duration;
		private Hashtable m_subOperationDurations;

		private FunctionParameter[] m_funcParams;

		/// <summary>
		/// Constructs the StopProfilingEvent
		/// </summary>
		/// <param name="profilerId">a unique id for the event</param>
		/// <param name="duration">duration of time for the event</param>
		/// <param name="subOperationDurations">a hash of sub-events</param>
		/// <param name="funcParams">An array of FunctionParameter instances.</param>
        public StopProfilingEvent(Guid profilerId, double duration, Hashtable subOperationDurations, FunctionParameter[] funcParams)
		{
			m_profilerId = profilerId;
			m_duration = duration;
			m_subOperationDurations = subOperationDurations;
			m_codeProfilerEventType = CodeProfilerEventType.StopProfilingEventData;
			m_funcParams = funcParams;
		}

		/// <summary>
        /// Gets the ProfilerId.
		/// </summary>
		public Guid ProfilerId
		{
			get{return m_profilerId;}
		}

		/// <summary>
        /// Gets the Duration.
		/// </summary>
		public double Duration
		{
			get{return m_duration;}
		}

		/// <summary>
		///  Gets the SubOperationDurations hashtable.
		/// </summary>
		public Hashtable SubOperationDurations
		{
			get
			{
				return m_subOperationDurations;
			}
		}

		/// <summary>
		/// Gets the array of FunctionParameter instances.
		/// </summary>
		public FunctionParameter[] FunctionParameters
		{
			get
			{
				return m_funcParams;
			}
		}

		/// <summary>
        /// Reads the event from an incoming stream.
		/// </summary>
		/// <param name="reader"> reader type BinaryReader</param>
		/// <returns>StopProfilingEvent</returns>
		public static StopProfilingEvent Read(BinaryReader reader)
		{
			try
			{
				Guid profilerId = new Guid(reader.ReadString());
				double duration = reader.ReadDouble();
				Hashtable subOperationDurations = null;
				int subOperationDurationCount = reader.ReadInt32();
				// A count of zero or less leaves the table null rather than empty, matching how
				// Write writes zero for a null table.
				if (subOperationDurationCount > 0)
				{
					subOperationDurations = new Hashtable();
					for (int i = 0; i < subOperationDurationCount; i++)
					{
						string operation = reader.ReadString();
						int count = reader.ReadInt32();
						double subOperationDuration = reader.ReadDouble();
						SubOperationData subOperationData = new SubOperationData();
						subOperationData.OperationCount = count;
						subOperationData.OperationDuration = subOperationDuration;
						// A repeated operation name overwrites the earlier entry instead of
						// failing.
						subOperationDurations[operation] = subOperationData;
					}
				}
                
				int funcParamCount = reader.ReadInt32();
				FunctionParameter[] funcParams = null;
				// Likewise a zero count reads back as a null array, not an empty one.
				if (funcParamCount > 0)
				{
					funcParams = new FunctionParameter[funcParamCount];
					for (int x = 0; x < funcParamCount; x++)
					{
						string name = reader.ReadString();
						string val = reader.ReadString();
						FunctionParameter funcParam = new FunctionParameter(name, val);
						funcParams.SetValue(funcParam, x);
					}
				}

                return new StopProfilingEvent(profilerId, duration, subOperationDurations, funcParams);
            }
			catch
			{
                return null;
			}
		}

		/// <summary>
        /// Writes the event to an outgoing stream.
		/// </summary>
		/// <param name="data">data type StopProfilingEvent</param>
		/// <param name="writer">writer type BinaryWriter</param>
		public static void Write(StopProfilingEvent data, BinaryWriter writer)
		{
			writer.Write(data.m_profilerId.ToString());
			writer.Write(data.m_duration);
			if (data.m_subOperationDurations == null)
			{
				// Zero stands for a null table; Read turns it back into null, so an empty table
				// also reads back as null.
				writer.Write(0);
			}
			else
			{
				writer.Write(data.m_subOperationDurations.Count);
				foreach (DictionaryEntry operationDuration in data.m_subOperationDurations)
				{
					// Keys must be strings and values SubOperationData, or the casts throw partway
					// through writing.
					string operation = (string)operationDuration.Key;
					SubOperationData subOperationData = (SubOperationData)operationDuration.Value;
					writer.Write(operation);
					writer.Write(subOperationData.OperationCount);
					writer.Write(subOperationData.OperationDuration);
				}
			}

			if (data.m_funcParams == null)
			{
				writer.Write(0);
			}
			else
			{
				writer.Write(data.m_funcParams.Length);
				for (int x = 0; x < data.m_funcParams.Length; x++)
				{
					FunctionParameter funcParam = (FunctionParameter)data.m_funcParams.GetValue(x);
					writer.Write(funcParam.Name);
					// Read expects name then value for each parameter in this order; a null name
					// or value makes BinaryWriter throw.
					writer.Write(funcParam.Value);
				}
			}
		}
	}
	#endregion
}
