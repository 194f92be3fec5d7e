using System;
using System.Collections;
using System.IO;
using System.Xml;
using Brareza.DotNetLib.Xml;
using System.Diagnostics;
using System.Threading;
using Brareza.DotNetLib.Threading;
using PerformanceCounter = Brareza.DotNetLib.Threading.PerformanceCounter;

namespace Brareza.DotNetLib.Profiling
{
	#region Function profile and profile entry classes
	public class FunctionProfile
	{
		/// <summary>
		///     Generates the report for this function profile
		/// </summary>
		/// <param name="profileEntries">Hash table of all profiled functions</param>
		/// <param name="totalProfiledTime">Sum of all profiled times</param>
		public void GenerateReport(Hashtable profileEntries, long totalProfiledTime)
		{
			if (profileEntries == null)
				throw new ArgumentNullException("profileEntries");

			m_report = new FunctionProfileReport();

			foreach (FunctionProfileEntry profileEntry in m_entries)
			{
				// Sums the wall time of every recorded call, so recursive or nested calls of this
				// same function are counted once per call and can overlap.
				m_report.TotalWithChildren += profileEntry.EndTime - profileEntry.StartTime;
			}

			if (totalProfiledTime != 0)
				m_report.PercentOfProfiledTime = (int)(100 * m_report.TotalWithChildren / totalProfiledTime);

			m_report.Called = m_entries.Count;
			long totalUsed = 0;

			// Caller links are stored as name hash codes, so two names with the same hash are
			// treated as one function here.
			int hashcode = this.m_name.GetHashCode();
			// Scans every profile's entries for calls whose parent is this function; cost grows
			// with the total number of entries across all functions.
			foreach(FunctionProfile prof in profileEntries.Values)
			{
				bool found = false;
				foreach(FunctionProfileEntry entry in prof.Entries)
				{
					if (entry.Parent == hashcode)
					{
						totalUsed += entry.EndTime - entry.StartTime;
						found = true;
					}
				}
				// A child is added once per profile, however many of its calls came from this
				// function.
				if (found)
					m_report.Children.Add(prof.m_name.GetHashCode());
			}

			// Self time is total time minus time spent in profiled children. Example: 100 ms total
			// with children taking 30 ms gives 70 ms.
			m_report.TotalTime = m_report.TotalWithChildren - totalUsed;

			if (m_report.Called != 0)
				m_report.AverageTime = m_report.TotalWithChildren / m_report.Called;

			m_report.Name = m_name;
		}

		public void ToXml(XmlTextWriter wr, string nodeName)
		{
			if (wr == null)
				throw new ArgumentNullException("wr");

			wr.WriteStartElement(nodeName);

			wr.WriteAttributeString("name", m_name);

			foreach (FunctionProfileEntry pe in m_entries)
				pe.ToXml(wr, "pe");

			wr.WriteEndElement();
		}

		public void FromXml(XmlTextReader r, string nodeName)
		{
			if (r == null)
				throw new ArgumentNullException("r");

			// The reader must already be on or before the named element; entries already held are
			// dropped only after that move.
			XmlTextReaderHelper.MoveToExpectedNode(r, nodeName);
	
			m_entries.Clear();

			m_name = r.GetAttribute("name");
			// Depth of the opening element; the loop ends at its matching end tag at this same
			// depth.
			int start = r.Depth;
			do 
			{
				// Each "pe" child is consumed by the entry constructor, which itself advances the
				// reader, so no extra Read is done on this branch.
				if (r.MoveToContent() == XmlNodeType.Element && r.LocalName == "pe")
				{
					m_entries.Add(new FunctionProfileEntry(r, "pe"));
				} 
				else 
				{
					if (!r.Read())
						return;

					// Meeting a sibling element at the starting depth means the element had no end
					// tag of its own (it was self-closing), so parsing stops there.
					if (r.NodeType == XmlNodeType.Element && r.Depth == start)
						return;
				}
			} while (r.Depth != start || r.NodeType != XmlNodeType.EndElement || String.Compare(r.LocalName, nodeName) != 0);
		}

		/// <summary>
		/// Initializes a new instance of the <see langword="FunctionProfile"/> class,
		/// deserializing the instance from an <see langword="XmlTextReader"/>
		/// </summary>
		/// <param name="r"><see langword="XmlTextReader"/> positioned at beginning of node to deserialize</param>
		/// <param name="nodeName">Name of node to deserialize</param>
		public FunctionProfile(XmlTextReader r, string nodeName)
		{
			FromXml(r, nodeName);
		}

		/// <summary>
		/// Initializes a new instance of the <see langword="FunctionProfile"/> class
		/// given the name of a function to profile
		/// </summary>
		public FunctionProfile(string function)
		{
			this.m_name = function;
		}

		/// <summary>
		///     Retrieves the contents of the private member previously set with the set accessor.
		/// </summary>
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		/// <summary>
		///    Retrieves the contents of the private member, <see cref="m_entries"/>.  
		///    No <see langword="set"/> accessor has been declared; therefore, the contents 
		///    of the entries member cannot be modified. 
		/// </summary>
		public ArrayList Entries
		{
			get { return m_entries;  }
		}

		/// <summary>
		/// Retrieves the contents of the private member, m_report.  The value of the private member can be modified by the Set accessor
		/// </summary>
		public FunctionProfileReport Report 
		{
			get
			{
				return m_report;
			}
			set
			{
				m_report = value;
			}
		}

		//Simple calculations based on the internal data.
		/// <summary>
		/// Retrieves the sum of the time spent in each call to a profiled function
		/// </summary>
		public long TotalProfiledTime
		{
			get
			{
				long result = 0;

				foreach (FunctionProfileEntry profileEntry in m_entries)
				{
					result += profileEntry.EndTime - profileEntry.StartTime;
				}
				return result;
			}
		}

		#region Private member variable declarations
		///<summary>report for this function</summary>
		protected FunctionProfileReport m_report;

		///<summary>name of the function being profiled</summary>
		protected string m_name;

		protected ArrayList m_entries = new ArrayList();
		#endregion
	}

	public class FunctionProfileReport
	{
		/// <summary>
		/// Retrieves the contents of the private member previously set with the set accessor
		/// </summary>
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		/// <summary>
		/// Retrieves the contents of the private member previously set with the set accessor
		/// </summary>
		public long AverageTime
		{
			get { return m_averageTime; }
			set { m_averageTime = value; }
		}

		/// <summary>
		/// Retrieves the contents of the private member previously set with the set accessor
		/// </summary>
		public int Called
		{
			get { return m_called; }
			set { m_called = value; }
		}

		/// <summary>
		/// Retrieves the contents of the private member previously set with the set accessor
		/// </summary>
		public long TotalTime
		{
			get { return m_totalTime; }
			set { m_totalTime = value; }
		}

		/// <summary>
		/// Retrieves the contents of the private member previously set with the set accessor
		/// </summary>
		public long TotalWithChildren
		{
			get { return m_totalWithChildren; }
			set { m_totalWithChildren = value; }
		}

		/// <summary>
		/// Retrieves the contents of the private member previously set with the set accessor
		/// </summary>
		public int PercentOfProfiledTime
		{
			get { return m_percentOfProfiledTime; }
			set { m_percentOfProfiledTime = value; }
		}

		/// <summary>
		/// Sets or retrieves the contents of the private member previously set with the set accessor
		/// </summary>
		public ArrayList Parents
		{
			get
			{
				return m_parents;
			}	
			set
			{
				m_parents = value;
			}
		}

		/// <summary>
		/// Sets or retrieves the contents of the private member previously set with the set accessor
		/// </summary>
		public ArrayList Children
		{
			get { return m_children; }
			set { m_children = value; }
		}

		#region Private member variables
		protected ArrayList m_children = new ArrayList();

		protected ArrayList m_parents = new ArrayList();

		///<summary>name of the function this profile is reporting on</summary>
		protected string m_name;

		///<summary>total time used by the function including time spent 
		/// in functions profiled it called</summary>
		protected long m_totalWithChildren;

		///<summary>total time spent in just this function over all calls</summary>
		protected long m_totalTime;

		///<summary>number of times this function was called</summary>
		protected int m_called;

		///<summary>average time per call for this function</summary>
		protected long m_averageTime;

		///<summary>percent that this function profile took of the profiled portion of the application</summary>
		protected int m_percentOfProfiledTime;
		#endregion
	}	
	
	/// <summary>
	/// Indivdual entry record for a profiled call
	/// </summary>
	public class FunctionProfileEntry
	{
		/// <summary>
		/// Initializes a new instance of the <see langword="FunctionProfileEntry"/>
		/// class given a start time,stop time, and parent function to assign to this entry
		/// </summary>
		/// <param name="startTime">Time when the function call started</param>
		/// <param name="endTime">Time when the function call ended</param>
		/// <param name="parent">Hash code name of the function that called this function</param>
		public FunctionProfileEntry(long startTime,long endTime, int parent)
		{
			m_startTime = startTime;
			m_endTime = endTime;
			m_parent = parent;	
		}

		/// <summary>
		/// Initializes a new instance of the <see langword="FunctionProfileEntry"/>
		/// class, deserializing it from an XML node
		/// </summary>
		/// <param name="r">TextReader at the node to deserialize from</param>
		/// <param name="nodeName">Name of node to deserialize</param>
		public FunctionProfileEntry(XmlTextReader r, string nodeName)
		{
			FromXml(r, nodeName);
		}

		/// <summary>
		/// Deserializes an insatnce of <see langword="FunctionProfileEntry"/> from an XML node
		/// </summary>
		/// <param name="r">TextReader at the node to deserialize from</param>
		/// <param name="nodeName">Name of node to deserialize</param>
		public void FromXml(XmlTextReader r, string nodeName)
		{
			XmlTextReaderHelper.MoveToExpectedNode(r, nodeName);

			// Missing or non-numeric attributes make Parse throw, so an entry is all or nothing.
			m_startTime = long.Parse(r.GetAttribute("start"));
			m_endTime = long.Parse(r.GetAttribute("end"));
			m_parent = int.Parse(r.GetAttribute("parent"));

			// Steps past this element so the caller's loop sees the next node.
			r.Read();
		}

		/// <summary>
		/// Serialized this instance of <see langword="FunctionProfileEntry"/> in XML
		/// </summary>
		/// <param name="wr">Text writer serlized to</param>
		/// <param name="nodeName">Name of element to use</param>
		public void ToXml(XmlTextWriter wr, string nodeName)
		{
			wr.WriteStartElement(nodeName);
			wr.WriteAttributeString("start", m_startTime.ToString());
			wr.WriteAttributeString("end", m_endTime.ToString());
			wr.WriteAttributeString("parent", m_parent.ToString());
			wr.WriteEndElement();
		}

		/// <summary>
		/// Retrieves the contents of the private data member previously set 
		/// with the set accessor.
		/// </summary>
		public long StartTime
		{
			get { return m_startTime; }
			set { m_startTime = value; }
		}

		/// <summary>
		/// Retrieves the contents of the private data member previously set 
		/// with the set accessor.
		/// </summary>
		public long EndTime
		{
			get { return m_endTime; }
			set { m_endTime = value; }
		}

		/// <summary>
		/// Retrieves the contents of the private data member previously set 
		/// with the set accessor.
		/// </summary>
		public int Parent
		{
			get { return m_parent; }
			set { m_parent = value; }
		}

		#region Private member variables
		///<summary>
		/// Hash code of the function that called this function
		/// </summary>
		protected int m_parent;
	
		///<summary>Time this call ended</summary>
		protected long m_endTime;

		///<summary>Time this call started</summary>
		protected long m_startTime;
		#endregion
	}
	#endregion

	#region AppProfiler classes
	public class AppProfiler
	{

		/// <summary>
		/// Starts as the no-op profiler, so ProfileFunction costs almost nothing until
		/// BeginProfiling swaps in a recording instance.
		/// </summary>
		protected static AppProfiler g_appProfilerInstance = new AppProfilerNull();
		public static AppProfiler GlobalProfilerInstance
		{
			get { return g_appProfilerInstance; }
			set { g_appProfilerInstance = value; }
		}

		public Hashtable ProfileEntries
		{
			get { return m_profileEntries; }
		}

		public FunctionProfileReport RootReport
		{
			get { return m_report; }
		}

		[ Obsolete( "Not in use since 7.5. Please use the lock object \"Locker\" instead." ) ]
		protected Mutex m_access;

		public AppProfiler()
		{ 
			Locker = new Object();
		}

		public AppProfiler(XmlTextReader r, string nodeName)
		{
			Locker = new Object();
			FromXml(r, nodeName);
		}

		public void Save(string fileName)
		{
			Object obj = Locker;
			lock ( obj )
			{
				using ( FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write) )
				using ( StreamWriter wfs = new StreamWriter(fs, System.Text.Encoding.UTF8) )
				{
					// The writer is not disposed itself; disposing the stream writer flushes
					// whatever it wrote.
					XmlTextWriter wr = new XmlTextWriter(wfs);
					ToXml(wr, "profile");
				}
			}
		}

		public void Load(string fileName)
		{
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read) )
			{
				XmlTextReader r = new XmlTextReader(new StreamReader(fs, System.Text.Encoding.UTF8) );
				// No resolver, so external entities or DTDs named in the file are never fetched.
				r.XmlResolver = null;
				FromXml(r, "profile");
			}
		}

		public void AddProfileLocal(string function, string parent, long startTime, long endTime)
		{
			// Entries are keyed by name hash code, so two names that collide share one profile,
			// named after whichever was added first.
			int functionHash = function.GetHashCode();
			int parentHash = parent.GetHashCode();

			Object obj = Locker;
			lock ( obj )
			{
				// Same pattern as the else branch; the lock keeps check and insert atomic across
				// threads.
				if (m_profileEntries.Contains(functionHash))
				{
					((FunctionProfile)m_profileEntries[functionHash]).Entries.Add(new FunctionProfileEntry(startTime, endTime, parentHash));
				} 
				else
				{
					FunctionProfile prof = new FunctionProfile(function);
					prof.Entries.Add(new FunctionProfileEntry(startTime, endTime, parentHash));
					m_profileEntries.Add(functionHash, prof);
				}

				//Create an entry for this parent? (By profiling them it will be added)
				if (!m_profileEntries.Contains(parentHash))
					m_profileEntries.Add(parentHash, new FunctionProfile(parent));
			}
		}
		#region Virtual functions
		public virtual IDisposable ProfileFunction()
		{
			return new FunctionProfiler();
		}

		public virtual IDisposable ProfileFunction(string interName)
		{
			return new FunctionProfiler(interName);
		}
		#endregion

		#region Begin/Generate/ToXml/FromXml
		/// <summary>
		/// Replaces the global instance, so data recorded by the earlier instance is no longer
		/// reached through it.
		/// </summary>
		public static void BeginProfiling()
		{
			GlobalProfilerInstance = new AppProfiler();
		}

		/// <summary>
		/// Runs without taking the lock, so it should only be called once recording has stopped.
		/// </summary>
		public void GenerateReports()
		{
			m_report = new FunctionProfileReport();
			m_report.Name = "Root";

			long sum = 0;
			// The grand total used for percentages; nested calls count in both parent and child,
			// so percentages can add up to more than 100.
			foreach(FunctionProfile profile in m_profileEntries.Values)
			{
				sum += profile.TotalProfiledTime;
			}

			foreach(FunctionProfile profile in m_profileEntries.Values)
			{
				profile.GenerateReport(m_profileEntries, sum);

				// A profile with no entries was only ever seen as a caller, so it is treated as a
				// top-level node.
				if (profile.Entries.Count == 0)
				{
					m_report.Children.Add(profile.Name.GetHashCode());
				}
			}
		}
		
		public void ToXml(XmlTextWriter wr, string nodeName)
		{
			wr.WriteStartElement(nodeName);

			foreach (FunctionProfile prof in m_profileEntries.Values)
				prof.ToXml(wr, "function");

			wr.WriteEndElement();
		}

		public void FromXml(XmlTextReader r, string nodeName)
		{
			m_profileEntries.Clear();
			XmlTextReaderHelper.MoveToExpectedNode(r, nodeName);

			int start = r.Depth;
			do
			{
				if (r.MoveToContent() == XmlNodeType.Element && r.LocalName == "function")
				{
					FunctionProfile prof = new FunctionProfile(r, "function");
					// Add throws on a duplicate hash, so a file with two functions of the same
					// name or hash fails to load.
					m_profileEntries.Add(prof.Name.GetHashCode(), prof);
				} 
				else 
				{
					if (!r.Read())
						return;

					if (r.NodeType == XmlNodeType.Element && r.Depth == start)
						return;
				}
			} while (r.Depth != start || r.NodeType != XmlNodeType.EndElement || String.Compare(r.LocalName, nodeName) != 0);
		}
		#endregion
		#region Member variables
		protected Hashtable m_profileEntries = new Hashtable();
		protected FunctionProfileReport m_report;

		// Obsolete. Kept for binary compatibility
		[ Obsolete( "Not used since 7.5.SP1, use static helpers of PerformanceCounter class" ) ]
		public static PerformanceCounter m_counter = new PerformanceCounter();  
		#endregion
		#region Holding lock object
		protected object Locker;
		#endregion
	}

	public class AppProfilerNull : AppProfiler
	{
		public AppProfilerNull() 
		{ 
		}

		public override IDisposable ProfileFunction()
		{
			return new FunctionProfilerNull();
		}

		public override IDisposable ProfileFunction(string interName)
		{
			return new FunctionProfilerNull();
		}
	}

	public class FunctionProfilerNull : IDisposable
	{
		public FunctionProfilerNull()
		{
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public class FunctionProfiler : IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see langword="FunctionProfile"/> class
		/// </summary>
		public FunctionProfiler()
		{
			StackTrace trace = new StackTrace ();

			// Frame 0 is this constructor, 1 is ProfileFunction, 2 the function that called it and
			// 3 its caller. This only holds when created through ProfileFunction; inlining or a
			// shallow stack shifts or breaks it.
			this.m_functionName = trace.GetFrame (2).GetMethod ().ReflectedType + "." + trace.GetFrame (2).GetMethod ().Name;
			m_parentName = trace.GetFrame (3).GetMethod ().ReflectedType + "." + trace.GetFrame (3).GetMethod ().Name;

			m_startTime = PerformanceCounter.GetMilliseconds();
		}

		/// <summary>
		/// Initializes a new instance of the <see langword="FunctionProfile"/> class
		/// given an name to append to the function name. This allows for
		/// obtaining reports at sections of code inside a function.
		/// </summary>
		/// <param name="subPartName">name to append to function name</param>
		public FunctionProfiler(string subPartName)
		{
			StackTrace trace = new StackTrace ();

			// The section is named after the enclosing function plus the suffix, and that function
			// itself is recorded as its parent.
			this.m_functionName = trace.GetFrame (2).GetMethod ().ReflectedType + "." + trace.GetFrame (2).GetMethod ().Name + "_" + subPartName;
			m_parentName = trace.GetFrame (2).GetMethod ().ReflectedType + "." + trace.GetFrame (2).GetMethod ().Name;

			m_startTime = PerformanceCounter.GetMilliseconds();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see langword="FunctionProfile"/> and optionally releases the managed resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><code>true</code> to release both unmanaged and managed resources; <code>false</code> to release only unmanaged resources</param>
		protected virtual void Dispose(bool disposing)
		{
			// Timing ends at Dispose, so the measured span is the body of the using block that
			// holds this object.
			m_endTime = PerformanceCounter.GetMilliseconds();

			AppProfiler.GlobalProfilerInstance.AddProfileLocal(m_functionName, m_parentName, m_startTime, m_endTime);
		}

		#region Private member variables
		protected long m_startTime;
		
		protected long m_endTime;

		protected string m_functionName;
		
		protected string m_parentName;
		#endregion
	}
	#endregion
}
