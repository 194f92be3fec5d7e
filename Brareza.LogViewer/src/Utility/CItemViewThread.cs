/*
 * Finds display details for item or class GUIDs in the database and caches them for tooltips.
 * GetItem answers from the cache, resolves at once, or queues the GUID. Enqueue marks new entries
 * with the Loading placeholder and signals one background thread. That thread drains the queue,
 * runs one batched query, stores views or Empty/Failed markers, and asks the main form to refresh
 * its tooltips. The cache and the queue each serve as their own lock, and code that holds both
 * takes the cache first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.UI.Forms;
using Brareza.Profiling.Threading;
using Brareza.Diagnostics.Utility;
using Brareza.Common.Threading;

namespace Brareza.LogViewer.Utility
{
	public static class CItemViewThread
	{
		/// <summary>
		/// Guards starting and clearing _thread so that at most one resolver thread exists at a
		/// time.
		/// </summary>
		private static readonly object ThreadSyncRoot = new object();
		private static Thread _thread;
		private static readonly List<Guid> ResolveQueue = new List<Guid>( 16 );
		private static readonly AutoResetEvent ResolveEvent = new AutoResetEvent( false );

		/// <summary>
		/// A lookup returns null for a GUID never seen. Each entry holds a real view or one of the
		/// shared Empty, Loading or Failed markers.
		/// </summary>
		private static readonly NullableDictionary< Guid, TimePair< CItemView > > ToolTipCache =
			new NullableDictionary< Guid, TimePair< CItemView > >( 100 );

		public static int BrarezaAssemblies { get; private set; }

		public static string ToolTip
		{
			get
			{
				return "Items: " + ToolTipCache.Count.ToString( "N00" )
					+ ( ResolveQueue.Count > 0 ? ", Queue:" + ResolveQueue.Count.ToString( "N00" ) : string.Empty )
					+ ", Strings: " + LogViewerInterns.Count.ToString( "N00" )
					+ ( BrarezaAssemblies > 0 ? ", NS assemblies: " + BrarezaAssemblies : string.Empty );
			}
		}

		/// <summary>
		/// Lookups happen only when a remote database is configured or SmpAPI.IsNs7 is set;
		/// otherwise GetItem returns null.
		/// </summary>
		public static bool HaveItemStorageAround()
		{
			if ( !string.IsNullOrEmpty( DBSupport.RemoteDB ) )
				return true;
			if ( SmpAPI.IsNs7 )
				return true;
			return false;
		}

		public static CItemView GetItem( Guid guid, bool async )
		{
			lock ( ToolTipCache )
			{
				TimePair< CItemView > tuple = ToolTipCache[ guid ];
				if ( tuple != null )
				{
					// Only real views get a fresh stamp, because the Empty, Loading and Failed
					// markers are single shared instances.
					if ( !tuple.Value.IsEmpty )
						tuple.Value.ResolveTime = DateTime.UtcNow;
					// A cached marker is returned as is, so a GUID that was not found or that
					// failed is not looked up again while its entry stays in the cache.
					return tuple.Value;
				}
			}
			if ( !HaveItemStorageAround() )
				return null;
			if ( !async )
				return Resolve( guid );
			Enqueue( guid );
			return null;
		}

		private static CItemView Resolve( Guid guid )
		{
			CItemView value = null;
			try
			{
				// One query covers both kinds of GUID. The first branch finds an item with its
				// class and product, and the second treats the GUID as a class with IsClass = 1.
				value = DatabaseAbilities.ExecuteScalar( @"select top 1 
	vi.Name, 
	vi.Description, 
	vi.Guid, 
	vp.Name as [Product], 
    vi.ClassGuid, 
	ic.Type, 
	ic.Assembly, 
	0 as [IsClass]
from vItem vi 
join Class ic on ic.Guid = vi.ClassGuid 
join vProduct vp on vp.Guid = vi.ProductGuid 
where vi.Guid=@guid
union
select top 1 vc.Type as [Name], NULL as [Description], vc.Guid, NULL as [Product],
	vc.Guid as [ClassGuid], vc.Type, vc.Assembly, 1 as [IsClass]
from Class vc
where vc.Guid = @guid", SingleViewLoadProc, "@guid", guid );
				// A miss is cached as Empty to keep repeat lookups off the database. A query error
				// is swallowed, caches nothing and returns null.
				if ( value != null )
				{
					lock ( ToolTipCache )
					{
						ToolTipCache[ guid ] = new TimePair< CItemView >( value );
					}
				}
				else
				{
					lock ( ToolTipCache )
					{
						ToolTipCache[ guid ] = new TimePair< CItemView >( CItemView.Empty );
					}
				}
			}
			catch
			{
			}
			return value;
		}

		private static CItemView SingleViewLoadProc( SqlDataReader reader )
		{
			return new CItemView( reader );
		}

		public static string GetToolTip( Guid guid, bool async )
		{
			CItemView view = GetItem( guid, async );
			if ( view == null )
				return guid.ToString();
			return view.FormatTooltip( guid );
		}

		/// <summary>
		/// Returns a cached real view at once. Otherwise the GUID is queued and Loading is
		/// returned, even when the GUID is already Loading or Empty, so the queue can hold
		/// duplicates. Guid.Empty returns Empty without queueing anything.
		/// </summary>
		public static CItemView Enqueue( Guid guid )
		{
			if ( guid == Guid.Empty )
				return CItemView.Empty;
			EnsureThread();
			lock ( ToolTipCache )
			{
				lock ( ResolveQueue )
				{
					TimePair< CItemView > tuple = ToolTipCache[ guid ];
					if ( tuple != null )
					{
						if ( !tuple.Value.IsEmpty )
						{
							tuple.Value.ResolveTime = DateTime.UtcNow;
							return tuple.Value;
						}
					}
					else
					{
						ToolTipCache[ guid ] = new TimePair< CItemView >( CItemView.Loading );
					}
					ResolveQueue.Add( guid );
					ResolveEvent.Set();
				}
			}
			return CItemView.Loading;
		}

		/// <summary>
		/// Batch form of Enqueue: every cached real view gets the same stamp, the other GUIDs are
		/// queued, and the event is set once at the end.
		/// </summary>
		public static void Enqueue( IList< Guid > li )
		{
			if ( li == null || li.Count == 0 )
				return;
			lock ( ToolTipCache )
			{
				lock ( ResolveQueue )
				{
					DateTime now = DateTime.UtcNow;
					foreach ( Guid guid in li )
					{
						TimePair< CItemView > tuple = ToolTipCache[ guid ];
						if ( tuple != null )
						{
							if ( !tuple.Value.IsEmpty )
							{
								tuple.Value.ResolveTime = now;
								continue;
							}
						}
						else
						{
							ToolTipCache[ guid ] = new TimePair< CItemView >( CItemView.Loading );
						}
						ResolveQueue.Add( guid );
					}
					if ( ResolveQueue.Count > 0 )
						ResolveEvent.Set();
					EnsureThread();
				}
			}
		}

		/// <summary>
		/// Double-checked start. The unlocked test skips the lock once a thread exists, and the
		/// test under the lock keeps two callers from each starting a thread.
		/// </summary>
		private static void EnsureThread()
		{
			if ( _thread != null )
				return;
			lock ( ThreadSyncRoot )
			{
				if ( _thread != null )
					return;
				Thread nt = new Thread( ResolveThreadProc );
				nt.IsBackground = true;
				nt.Name = "ItemViewResolve";
				// Orders the setup of the new thread object before it is published in _thread,
				// which is read outside the lock.
				Thread.MemoryBarrier();
				_thread = nt;
				nt.Start();
			}
		}

		/// <summary>
		/// A single GUID takes the parameterized path. Larger sets are glued into IN lists, and
		/// MultiViewLoader removes each GUID it finds from li, so any GUID left afterwards was not
		/// found and is cached as Empty.
		/// </summary>
		private static void Resolve( ICollection< Guid > li, bool doThrow )
		{
			if ( li == null || li.Count <= 0 )
				return;
			if ( li.Count == 1 )
			{
				Resolve( li.First() );
				return;
			}
			string liGlued = GuidOps.GlueSingleQuoted( li, ',' );
			string query = @"select 
	vi.Name, 
	vi.Description, 
	vi.Guid, 
	vp.Name as [Product], 
    vi.ClassGuid, 
	ic.Type, 
	ic.Assembly, 
0 as [IsClass]
from vItem vi 
join Class ic on ic.Guid = vi.ClassGuid 
join vProduct vp on vp.Guid = vi.ProductGuid 
where vi.Guid in (" + liGlued + ')'
						 + "\r\nunion\r\nselect vc.Type as [Name], NULL as [Description], vc.Guid, NULL as [Product],"
						 + "\r\n\tvc.Guid as [ClassGuid], vc.Type, vc.Assembly, 1 as [IsClass]\r\nfrom Class vc"
						 + "\r\nwhere vc.Guid in (" + liGlued + ')';
			try
			{
				DatabaseAbilities.ExecuteContainer( query, li, MultiViewLoader );
				if ( li.Count > 0 )
				{
					lock ( ToolTipCache )
					{
						foreach ( Guid guid in li )
							ToolTipCache[ guid ] = new TimePair< CItemView >( CItemView.Empty );
					}
				}
			}
			catch
			{
				if ( doThrow )
					throw;
			}
		}

		/// <summary>
		/// Skips rows whose Guid column, index 2 in the select list, is null. The found GUID leaves
		/// the pending collection before its view is cached.
		/// </summary>
		private static void MultiViewLoader( SqlDataReader reader, ICollection< Guid > collection )
		{
			if ( reader.IsDBNull( 2 ) )
				return;
			CItemView view = new CItemView( reader );
			if ( view.IsEmpty )
				return;
			collection.Remove( view.Guid );
			lock ( ToolTipCache )
			{
				ToolTipCache[ view.Guid ] = new TimePair< CItemView >( view );
			}
		}

		/// <summary>
		/// Removes entries whose TimePair stamp is at least five minutes old and reports the count,
		/// then refreshes the assembly count shown in ToolTip.
		/// </summary>
		public static void DoHouseKeeping()
		{
			List< Guid > dead = new List< Guid >( Math.Min( ToolTipCache.Count, 256 ) );
			lock ( ToolTipCache )
			{
				DateTime now = DateTime.UtcNow;
				dead.AddRange( ToolTipCache.Where( pair => ( now - pair.Value.ResolveTime ).TotalMinutes >= 5.0 ).Select( pair => pair.Key ) );
				if ( dead.Count > 0 )
				{
					foreach ( Guid guid in dead )
						ToolTipCache.Remove( guid );
					DialogBase.ShowExternal( "ItemView cache removed " + dead.Count + " dead/old items. " + ToolTipCache.Count + " are still in cache." );
				}
				CountBrarezaAssemblies();
			}
		}

		private static void CountBrarezaAssemblies()
		{
			int count = 0;
			foreach ( System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				string name = assembly.FullName;
				if ( name.StartsWith( "Brareza.", StringComparison.InvariantCultureIgnoreCase ) || name.StartsWith( "Alvovio.", StringComparison.InvariantCultureIgnoreCase ) )
					count++;
			}
			BrarezaAssemblies = count;
		}

		/// <summary>
		/// Runs until shutdown. Each pass copies and clears the queue under its lock, resolves the
		/// copy in one batch and marks the whole batch Failed if that throws. It then notifies the
		/// form and removes the batch's GUIDs from the queue again, which also drops copies queued
		/// while the batch ran, and waits up to five seconds on the shutdown or resolve event.
		/// </summary>
		private static void ResolveThreadProc( object state )
		{
			List< Guid > li = new List< Guid >( 16 );
			TimeoutCheck deathFlood = new TimeoutCheck( 5 * TimeSpan.TicksPerMinute, false );
			WaitHandle[] waits = { ProfilingPerformance.ShutdownEvent, ResolveEvent };
			try
			{
				while ( !ProfilingPerformance.IsShuttingDown )
				{
					try
					{
						// The unlocked count is only a quick test; the copy itself is taken under
						// the lock.
						if ( ResolveQueue.Count > 0 )
						{
							lock ( ResolveQueue )
							{
								li.AddRange( ResolveQueue );
								ResolveQueue.Clear();
							}
							if ( li.Count > 0 )
							{
								try
								{
									// A copy is passed because the resolver removes the GUIDs it
									// finds, and li must keep the full batch for the Failed
									// marking, the form update and the queue cleanup.
									Resolve( new List< Guid >( li ), true );
								}
								catch
								{
									lock ( ToolTipCache )
									{
										foreach ( Guid guid in li )
											ToolTipCache[ guid ] = new TimePair< CItemView >( CItemView.Failed );
									}
								}
								finally
								{
									MainForm.Instance.UpdatePreviewTooltip( li );
									lock ( ResolveQueue )
									{
										foreach ( Guid guid in li )
											ResolveQueue.Remove( guid );
									}
									li.Clear();
								}
							}
						}
						if ( deathFlood.IsReady() )
							DoHouseKeeping();
						WaitHandle.WaitAny( waits, 5000, false );
					}
					catch ( ThreadAbortException )
					{
						throw;
					}
					catch
					{
					}
				}
			}
			catch ( ThreadAbortException )
			{
				Thread.ResetAbort(); // we dont care about it
			}
			catch ( Exception exc )
			{
				DialogBase.ShowExternal( exc );
			}
			finally
			{
				// Clears _thread only while it still names this thread, so a later EnsureThread
				// can start a new one.
				lock ( ThreadSyncRoot )
				{
					if ( _thread != null && _thread.ManagedThreadId == Thread.CurrentThread.ManagedThreadId )
						_thread = null;
				}
			}
		}

		internal static void Clear()
		{
			lock ( ToolTipCache )
			{
				ToolTipCache.Clear();
				lock ( ResolveQueue )
				{
					ResolveQueue.Clear();
				}
			}
		}

		internal static bool Contains( Guid guid )
		{
			lock ( ToolTipCache )
			{
				return ToolTipCache.ContainsKey( guid );
			}
		}

		/// <summary>
		/// Housekeeping ages entries by this stamp, which is set when the pair is created, not by
		/// the view's own ResolveTime.
		/// </summary>
		internal class TimePair< T > where T : class
		{
			public T Value;
			public DateTime ResolveTime = DateTime.UtcNow;

			public TimePair( T v )
			{
				Value = v;
			}
		}

		/// <summary>
		/// A view whose Guid is empty counts as empty. The Loading and Failed markers carry only a
		/// text Name, so IsLoading is true for both of them and false for Empty.
		/// </summary>
		public class CItemView
		{
			public static readonly CItemView Empty = new CItemView( ( DataRow ) null );
			public static readonly CItemView Loading = new CItemView( " (loading...)" );
			public static readonly CItemView Failed = new CItemView( " (failed)" );
			public string Assembly;
			public Guid ClassGuid;

			public string Description;
			public Guid Guid;
			public string Name;
			public string Product;
			public DateTime ResolveTime = DateTime.UtcNow;
			public string Type;

			public CItemView( string marker )
			{
				Name = marker;
			}

			public CItemView( IDataRecord row )
			{
				if ( row == null )
					return;
				Guid = GuidOps.Obj2Guid( row[ "Guid" ] );
				Name = StringOps.ToString( row[ "Name" ] );
				string dsc = StringOps.ToString( row[ "Description" ] );
				// Descriptions are cut to 128 characters, and product, type and assembly strings
				// go through LogViewerInterns.Intern.
				Description = dsc.Length > 128 ? dsc.Substring( 0, 128 ) : dsc;
				Product = LogViewerInterns.Intern( StringOps.ToString( row[ "Product" ] ) );
				ClassGuid = GuidOps.Obj2Guid( row[ "ClassGuid" ] );
				Type = LogViewerInterns.Intern( StringOps.ToString( row[ "Type" ] ) );
				Assembly = LogViewerInterns.Intern( StringOps.ToString( row[ "Assembly" ] ) );
			}

			/// <summary>
			/// Same mapping for a DataRow. The Empty marker is built through this overload with
			/// null, which leaves every field unset.
			/// </summary>
			public CItemView( DataRow row )
			{
				if ( row == null )
					return;
				Guid = GuidOps.Obj2Guid( row[ "Guid" ] );
				Name = StringOps.ToString( row[ "Name" ] );
				string dsc = StringOps.ToString( row[ "Description" ] );
				Description = dsc.Length > 128 ? dsc.Substring( 0, 128 ) : dsc;
				Product = LogViewerInterns.Intern( StringOps.ToString( row[ "Product" ] ) );
				ClassGuid = GuidOps.Obj2Guid( row[ "ClassGuid" ] );
				Type = LogViewerInterns.Intern( StringOps.ToString( row[ "Type" ] ) );
				Assembly = LogViewerInterns.Intern( StringOps.ToString( row[ "Assembly" ] ) );
			}

			public bool IsEmpty => Guid == Guid.Empty;
			public bool IsLoading => IsEmpty && Name != null;

			/// <summary>
			/// Empty views and markers show the requested GUID followed by the marker text. A class
			/// row, where Guid equals ClassGuid, shows only class details, and an item row leaves
			/// out a name, description or product that is empty.
			/// </summary>
			public string FormatTooltip( Guid guid )
			{
				if ( IsEmpty )
					return ( guid != Guid.Empty ? guid.ToString() : string.Empty ) + ( Name ?? string.Empty );
				if ( Guid == ClassGuid )
					return "Class Guid: " + ClassGuid + "\nType: " + Type + "\nAssembly: " + Assembly;
				return ( string.IsNullOrEmpty( Name ) ? string.Empty : "Name: " + Name + '\n' )
						 + ( string.IsNullOrEmpty( Description ) ? string.Empty : "Description: " + Description + '\n' )
						 + "Guid: " + Guid + "\n"
						 + ( string.IsNullOrEmpty( Product ) ? string.Empty : "Product: " + Product + '\n' )
						 + "Class Guid: " + ClassGuid + "\nType: " + Type + "\nAssembly: " + Assembly;
			}
		}
	}
}
