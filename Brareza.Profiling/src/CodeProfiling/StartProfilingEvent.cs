using System;
using System.IO;
using System.Security.Principal;
using System.Threading;

namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// Sent when entering a profiled function: where the call is, who makes it and its place in the call tree.
	/// </summary>
	[Serializable]
	public class StartProfilingEvent : CodeProfilerData
	{
		private Guid m_profilerId;
		private string m_method;
		private string m_category;
		private string m_subCategory;
		private string m_stackTrace;
		private FunctionParameter[] m_funcParams;
		private string m_appDomainName;
		private int m_threadId;
		private string m_processName;
		private string m_userName;
		private DateTime m_startTime;
		private int m_stackDepth;
		private Guid m_parentProfilerId;

		public StartProfilingEvent(Guid profilerId, string method, string category, string subCategory, string stackTrace,
			FunctionParameter[] funcParams, string appDomainName, int threadId, string processName, string userName,
			DateTime startTime, int stackDepth, Guid parentProfilerId)
		{
			m_profilerId = profilerId;
			m_method = method;
			m_category = category;
			m_subCategory = subCategory;
			m_stackTrace = stackTrace;
			m_funcParams = funcParams;
			m_appDomainName = appDomainName;
			m_threadId = threadId;
			m_processName = processName;
			m_userName = userName;
			m_startTime = startTime;
			m_stackDepth = stackDepth;
			m_parentProfilerId = parentProfilerId;
			m_codeProfilerEventType = CodeProfilerEventType.StartProfilingEventData;
		}

		public static string CurrentAppDomainName
		{
			get { return AppDomain.CurrentDomain.FriendlyName; }
		}

		public static int CurrentThreadId
		{
			get { return Thread.CurrentThread.ManagedThreadId; }
		}

		/// <summary>
		/// The identity the thread runs as, so impersonated calls show the impersonated user.
		/// </summary>
		public static string CurrentUserName
		{
			get
			{
				try
				{
					return WindowsIdentity.GetCurrent().Name;
				}
				catch
				{
					return Environment.UserName;
				}
			}
		}

		/// <summary>
		/// Null strings are written empty.
		/// </summary>
		public static void Write(StartProfilingEvent data, BinaryWriter writer)
		{
			writer.Write(data.m_profilerId.ToString());
			writer.Write(data.m_method ?? String.Empty);
			writer.Write(data.m_category ?? String.Empty);
			writer.Write(data.m_subCategory ?? String.Empty);
			writer.Write(data.m_stackTrace ?? String.Empty);
			FunctionParameter.Write(data.m_funcParams, writer);
			writer.Write(data.m_appDomainName ?? String.Empty);
			writer.Write(data.m_threadId);
			writer.Write(data.m_processName ?? String.Empty);
			writer.Write(data.m_userName ?? String.Empty);
			writer.Write(data.m_startTime.Ticks);
			writer.Write(data.m_stackDepth);
			writer.Write(data.m_parentProfilerId.ToString());
		}

		public static StartProfilingEvent Read(BinaryReader reader)
		{
			try
			{
				Guid profilerId = new Guid(reader.ReadString());
				string method = reader.ReadString();
				string category = reader.ReadString();
				string subCategory = reader.ReadString();
				string stackTrace = reader.ReadString();
				FunctionParameter[] funcParams = FunctionParameter.Read(reader);
				string appDomainName = reader.ReadString();
				int threadId = reader.ReadInt32();
				string processName = reader.ReadString();
				string userName = reader.ReadString();
				DateTime startTime = new DateTime(reader.ReadInt64());
				int stackDepth = reader.ReadInt32();
				Guid parentProfilerId = new Guid(reader.ReadString());
				return new StartProfilingEvent(profilerId, method, category, subCategory, stackTrace, funcParams,
					appDomainName, threadId, processName, userName, startTime, stackDepth, parentProfilerId);
			}
			catch
			{
				return null;
			}
		}
	}
}
