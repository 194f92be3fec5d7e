/*
 * Declares the identifier, record and lookup types for linking task services to the servers and
 * resources that host them, and holds no logic beyond storing values. SiteServiceResourceGuid
 * specialises BrarezaResourceGuid and keeps one static read-only empty instance. Each assignment
 * and entry record has a twin holding plain Guid values. TaskServiceDictionary maps a
 * TaskServiceResourceGuid to a TaskServiceEntry, and TaskServiceAssignmentDictionary maps a
 * BrarezaResourceGuid to a TaskServiceAssignment. The static empty instance is the only shared
 * state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using Brareza.NS;
using Brareza.NS.StandardItems;

using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.ClientTask.SiteServer
{
	[Serializable]
	public class SiteServiceResourceGuid : BrarezaResourceGuid
	{
		/// <summary>
		/// Built once, from Guid.Empty, with IsReadOnly set to true, so every caller of
		/// EmptyService shares this one object.
		/// </summary>
		private static readonly SiteServiceResourceGuid _empty = new SiteServiceResourceGuid(Guid.Empty) {IsReadOnly = true};
		/// <summary>
		/// Returns the shared instance on each call instead of a new one, typed as the base
		/// BrarezaResourceGuid.
		/// </summary>
		public static BrarezaResourceGuid EmptyService { [MethodImpl(MethodImplOptions.AggressiveInlining)] [System.Runtime.TargetedPatchingOptOut("Performance critical")] get { return _empty; }}
		
		/// <summary>
		/// Adds nothing of its own and leaves setup to the base class's parameterless constructor.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public SiteServiceResourceGuid()
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public SiteServiceResourceGuid(Guid guid) : base(guid)
		{				
		} // ctor

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public SiteServiceResourceGuid(String g) : base(g)
		{
		} // ctor

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public SiteServiceResourceGuid(byte[] b) : base(b)
		{
		} // ctor

		/// <summary>
		/// Takes the same arguments as the System.Guid constructor (int, short, short, byte[]) and
		/// passes them straight to the base class.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public SiteServiceResourceGuid( int a, short b, short c, byte[] d) : base(a,b,c,d)
		{
		} // ctor

		/// <summary>
		/// Takes the eleven parts of the System.Guid constructor and passes them to the base class
		/// unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public SiteServiceResourceGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) : base(a,b,c,d,e,f,g,h,i,j,k)
		{
		} // ctor

	}; // SiteServiceResourceGuid
	
	///////////////////////////////////////////////////////////////////////////////////////////////

	internal class TaskServiceAssignment
	{
		/// <summary>
		/// The constructor sets all four fields together, and the setters let any of them change
		/// later without checks, so null resource guids are accepted.
		/// </summary>
		private BrarezaResourceGuid m_resourceGuid;
		internal BrarezaResourceGuid ResourceGuid
		{
			get { return m_resourceGuid; }
			set { m_resourceGuid = value; }
		}

		private Guid m_clientTaskServerGuid;
		internal Guid ClientTaskServerGuid
		{
			get { return m_clientTaskServerGuid; }
			set { m_clientTaskServerGuid = value; }
		}

		private BrarezaResourceGuid m_serverResourceGuid;
		internal BrarezaResourceGuid ServerResourceGuid
		{
			get { return m_serverResourceGuid; }
			set { m_serverResourceGuid = value; }
		}

		/// <summary>
		/// Stored and returned only; nothing in this class reads it to decide anything.
		/// </summary>
		private bool m_bIsManaged;
		internal bool IsManaged
		{
			get { return m_bIsManaged; }
			set { m_bIsManaged = value; }
		}


		// ctor
		internal TaskServiceAssignment( BrarezaResourceGuid resourceGuid, Guid clientTaskServerGuid, BrarezaResourceGuid serverResourceGuid, bool bIsManaged) 
		{
			m_resourceGuid = resourceGuid;
			m_clientTaskServerGuid = clientTaskServerGuid;
			m_serverResourceGuid = serverResourceGuid;
			m_bIsManaged = bIsManaged;
		} // ctor

	} // class

	/// <summary>
	/// Holds the same four values as TaskServiceAssignment but as public System.Guid fields, so
	/// none of them can be null.
	/// </summary>
	internal sealed class TaskServiceAssignmentLight
	{
		public Guid ResourceGuid;
		public Guid ClientTaskServerGuid;
		public Guid ServerResourceGuid;
		public bool IsManaged;


		// ctor
		internal TaskServiceAssignmentLight(Guid resourceGuid, Guid clientTaskServerGuid, Guid serverResourceGuid, bool isManaged) 
		{
			this.ResourceGuid = resourceGuid;
			this.ClientTaskServerGuid = clientTaskServerGuid;
			this.ServerResourceGuid = serverResourceGuid;
			this.IsManaged = isManaged;
		} // ctor

	} // class
	
	
	///////////////////////////////////////////////////////////////////////////////////////////////

	public class TaskServiceEntry
	{
		private BrarezaResourceGuid m_resourceGuid;
		public BrarezaResourceGuid ResourceGuid
		{
			get { return m_resourceGuid; }
			set { m_resourceGuid = value; }
		}

		/// <summary>
		/// Typed as TaskServiceResourceGuid, the same type TaskServiceDictionary uses as its key.
		/// </summary>
		private TaskServiceResourceGuid m_serviceResourceGuid;
		public TaskServiceResourceGuid ServiceResourceGuid
		{
			get { return m_serviceResourceGuid; }
			set { m_serviceResourceGuid = value; }
		}

		private Guid  m_clientTaskServerGuid;
		public Guid ClientTaskServerGuid
		{
			get { return m_clientTaskServerGuid; }
			set { m_clientTaskServerGuid = value; }
		}


		// ctor
		public TaskServiceEntry(BrarezaResourceGuid resourceGuid, TaskServiceResourceGuid serviceResourceGuid, Guid clientTaskServerGuid) 
		{
			m_resourceGuid = resourceGuid;
			m_serviceResourceGuid = serviceResourceGuid;
			m_clientTaskServerGuid = clientTaskServerGuid;

		} // ctor
	} // class
	///////////////////////////////////////////////////////////////////////////////////////////////

	internal sealed class TaskServiceEntryLight
	{
		/// <summary>
		/// Field and constructor order here is resource, service, then client server, unlike
		/// TaskServiceAssignmentLight, whose second argument is the client server guid. Swapping
		/// arguments between the two compiles silently because all are Guid.
		/// </summary>
		public Guid ResourceGuid;
		public Guid ServiceResourceGuid;
		public Guid ClientTaskServerGuid;

		// ctor
		public TaskServiceEntryLight( Guid resourceGuid, Guid serviceResourceGuid, Guid clientTaskServerGuid) 
		{
			this.ResourceGuid = resourceGuid;
			this.ServiceResourceGuid = serviceResourceGuid;
			this.ClientTaskServerGuid = clientTaskServerGuid;

		} // ctor
	} // class


	///////////////////////////////////////////////////////////////////////////////////////////////

	public class TaskServiceDictionary : Dictionary<TaskServiceResourceGuid, TaskServiceEntry>
	{
		/// <summary>
		/// Adds no members, so lookups rely on Dictionary's default comparer, that is, on the key
		/// type's Equals and GetHashCode.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public TaskServiceDictionary()
		{
		}

	} // TaskServiceDictionary

	///////////////////////////////////////////////////////////////////////////////////////////////

	internal class TaskServiceAssignmentDictionary : Dictionary<BrarezaResourceGuid, TaskServiceAssignment>
	{
		/// <summary>
		/// Adds no members and, unlike the public TaskServiceDictionary, is visible only inside
		/// this assembly.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		internal TaskServiceAssignmentDictionary()
		{
		}

		/// <summary>
		/// Presizes the table for the expected number of assignments. As with Dictionary, a
		/// negative capacity throws ArgumentOutOfRangeException.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		internal TaskServiceAssignmentDictionary( int capacity):base(capacity)
		{
		}

	} // TaskServiceAssignmentDictionary
	

} // namespace
