using System;
using System.IO;
using System.Collections;
using System.Threading;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Threading;
using Brareza.Common;
using Brareza.Common.Collections;
using Brareza.NS;
using Brareza.WebControls.DataProviders;
using Brareza.Profiling;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.DAL;

using System.Runtime.Serialization.Formatters.Binary;



namespace Brareza.TaskManagement.ServerTasks
{
	/// <summary>
	/// Server-side task instance state.
	/// </summary>
	public class ServerTaskInstanceState : IDisposable
	{
		/// <summary>
		/// Obsoleted in 8.0. Not in use anymore. Will be removed in a future release.
		/// </summary>
		[Obsolete("Obsoleted in 8.0. Not in use anymore. Will be removed in a future release.")] // 8.0
		protected DateTime				m_wakeupTime;

		/// <summary>
		/// Set this event to request a long-term task to finish.
		/// </summary>
		protected ManualResetEvent		m_eventStop		= new ManualResetEvent( false );

		/// <summary>
		/// The variables we persist across service restarts.
		/// </summary>
		protected Hashtable				m_state			= new Hashtable();

		/// <summary>
		/// The unique guid identifying this task instance.
		/// </summary>
		protected TaskInstanceGuid		m_taskInstanceGuid;

		/// <summary>
		/// Get the stop event object.
		/// </summary>
		public ManualResetEvent			EventStop
		{
			// Once set, the event stays signaled until Reset and releases every waiting thread. Do
			// not use it after Dispose.
			get { return m_eventStop; }
		}

		/// <summary>
		/// Get/set the state variables.
		/// </summary>
		public Hashtable				State
		{
			get { return m_state; }
			// This replaces the table reference. The next Insert or Update persists the new table,
			// not the old one.
			set { m_state = value; }
		}

		/// <summary>
		/// Obsoleted in 8.0. Not in use anymore. Will be removed in a future release.
		/// </summary>
		[Obsolete("Obsoleted in 8.0. Not in use anymore. Will be removed in a future release.")] // 8.0
		public DateTime					WakeupTime
		{
			// GetStateImage serializes only m_state, so this value is never saved to or restored
			// from the database.
			get { return m_wakeupTime; }
			set { m_wakeupTime = value; }
		}

		/// <summary>
		/// Get/set task instance guid
		/// </summary>
		public TaskInstanceGuid			TaskInstanceGuid
		{
			get { return m_taskInstanceGuid; }
			set { m_taskInstanceGuid = value; }
		}



//=============================================================================
		// Constructor
		//=============================================================================

		/// <summary>
		/// Create an empty task instance state.
		/// </summary>
		public ServerTaskInstanceState()
		{		
		}


		//=============================================================================
		// Constructor
		//=============================================================================

		/// <summary>
		/// Create a ServerTaskInstanceState.
		/// </summary>
		/// <param name="taskInstanceGuid">GUID of this task instance</param>
		/// <param name="state">The Task instance state</param>
		public ServerTaskInstanceState( TaskInstanceGuid taskInstanceGuid, Hashtable state )
		{		
			m_taskInstanceGuid = taskInstanceGuid;
			// The table is kept by reference, so later changes made through the caller's table
			// show up in this state and in the next saved image.
			m_state				= state;
		}

		/// <summary>
		/// Create a ServerTaskInstanceState.
		/// </summary>
		/// <param name="taskInstanceGuid">GUID of this task instance</param>
		/// <param name="state">The Task instance state</param>
		/// <param name="wakeupTime">Absolute time in UTC to wake up a sleeping task</param>
		/// <remarks>
		/// Obsoleted in 8.0. Not in use anymore. Will be removed in a future release.
		/// </remarks>
		[Obsolete("Obsoleted in 8.0. Please, use the constructor with 2 parameters.")] // 8.0
		public ServerTaskInstanceState( TaskInstanceGuid taskInstanceGuid, Hashtable state, DateTime wakeupTime ) : this( taskInstanceGuid, state )
		{		
		}

		//=============================================================================
		// Binary serialize state and get an image of it
		//=============================================================================

		/// <summary>
		/// Get the state of this task instance in serialized out form.
		/// </summary>
		protected byte[]				GetStateImage()
		{
			using( MemoryStream	stream = new MemoryStream() )
			{
				BinaryFormatter		formatter = new BinaryFormatter();

				// Every key and value in the table must be serializable, or this throws
				// SerializationException. A null State makes this throw ArgumentNullException,
				// which then fails Insert and Update.
				formatter.Serialize( stream, m_state );

				// ToArray copies the buffer, so the result stays valid after the stream is
				// disposed at the end of the using block.
				return stream.ToArray();
			}
		}

		//=============================================================================
		// Binary de-serialize state from an input state image
		//=============================================================================

		/// <summary>
		/// Create a new state from a binary serialized image
		/// </summary>
		protected static Hashtable		GetStateFromImage( byte[] state )
		{
			// A null image makes the MemoryStream constructor throw ArgumentNullException before
			// any deserialization happens.
			using( MemoryStream	stream = new MemoryStream( state ) )
			{
				BinaryFormatter		formatter = new BinaryFormatter();

				Hashtable			returnValue;

				// The cast throws InvalidCastException if the stored image's root object is not a
				// Hashtable. Every type stored in the table must still be loadable when the image
				// is read.
				returnValue = (Hashtable) formatter.Deserialize( stream );

				return returnValue;
			}
		}

		/// <summary>
		/// Not using since 7.5.SP1. Not in use anymore. Will be removed in a future release.
		/// </summary>
		[Obsolete("Not using since 7.5.SP1. Not in use anymore. Will be removed in a future release.")] // 7.5.SP1
		protected object GetDBWakeupTime()
		{
			// This always throws, so any call fails at run time.
			throw new NotSupportedException( "Not using since 7.5.SP1. Not in use anymore. Will be removed in a future release." );
		}

		/// <summary>
		/// Obsoleted in 8.0. Not in use anymore. Will be removed in a future release.
		/// </summary>
		[Obsolete("Obsoleted in 8.0. Not in use anymore. Will be removed in a future release.")] // 8.0
		protected DateTime?				GetDbWakeupTime()
		{
			// This always throws, so any call fails at run time.
			throw new NotSupportedException( "Obsoleted in 8.0. Not in use anymore. Will be removed in a future release." );
		}

		/// <summary>
		/// Obsoleted in 8.0. Not in use anymore. Will be removed in a future release.
		/// </summary>
		[Obsolete("Obsoleted in 8.0. Not in use anymore. Will be removed in a future release.")] // 8.0
		protected static DateTime GetWakeupFromDBTime( object dbtime )
		{
			// This always throws, so any call fails at run time.
			throw new NotSupportedException( "Obsoleted in 8.0. Not in use anymore. Will be removed in a future release." );
		}

		//=============================================================================
		// Insert this state into the database
		//=============================================================================

		/// <summary>
		/// Insert the entire ServerTaskInstanceState object into the db
		/// </summary>
		/// <param name="ctx">current context</param>
		public void	Insert( DatabaseContext ctx )
		{
			// This writes a snapshot of the table at call time. Use Update for later saves of the
			// same task instance.
			TaskInstance.Instance.InsertServerTaskInstanceState( m_taskInstanceGuid.Guid, GetStateImage() );
		}

		//=============================================================================
		// Update this state to the database
		//=============================================================================

		/// <summary>
		/// Update the entire ServerTaskInstanceState object into the db
		/// </summary>
		/// <param name="ctx">current context</param>
		public void	Update( DatabaseContext ctx )
		{
			// This saves the whole table as it stands now. Changes made to State later are not
			// persisted until Update is called again.
			TaskInstance.Instance.UpdateServerTaskInstanceState( m_taskInstanceGuid.Guid, GetStateImage() );
		}

		//=============================================================================
		// Delete this state from the database
		//=============================================================================

		/// <summary>
		/// Delete the ServerTaskInstanceState object from the db
		/// </summary>
		/// <param name="ctx">current context</param>
		public void	Delete( DatabaseContext ctx )
		{
			TaskInstance.Instance.DeleteServerTaskInstanceState( m_taskInstanceGuid.Guid );
		}

		//=============================================================================
		// Load a state from the database
		//=============================================================================

		/// <summary>
		/// Retrieve the previously persisted state
		/// </summary>
		public static ServerTaskInstanceState Load(TaskInstanceGuid taskInstanceGuid)
		{
			ServerTaskInstanceStateRow row = TaskInstance.Instance.SelectServerTaskInstanceState( taskInstanceGuid.Guid );

			if (row != null)
			{
				// Load never returns null. A guid with no saved row gets an empty table, so a new
				// task and a resumed one differ only by what State holds.
				return new ServerTaskInstanceState(taskInstanceGuid, ServerTaskInstanceState.GetStateFromImage( row.State ));
			}
			else
			{
				return new ServerTaskInstanceState(taskInstanceGuid, new Hashtable());
			}
		}

		/// <summary>
		/// Implement the protected Dispose
		/// </summary>
		protected virtual	void	Dispose( bool disposing )
		{
			SafeOps.Close( ref m_eventStop );
		}

		/// <summary>
		/// Implement IDispose.Dispose
		/// </summary>
		public void	Dispose()
		{
			Dispose( true );

			// Derived classes that add a finalizer skip it once this object is disposed.
			GC.SuppressFinalize( this );
		}
	}
}
