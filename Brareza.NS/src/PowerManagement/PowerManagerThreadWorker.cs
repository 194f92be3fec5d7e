using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Threading;

using Brareza.Common;
using Brareza.Database;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.PowerManagement
{
	// One power management run: resolves the targets (computers, or the members of collections)
	// and carries out the commands on them on its own thread, reporting each status change.
	// A MarshalByRefObject, as the hosted PowerManager is reached, and its runs handed back, through remoting.
	public class PowerManagerThreadWorker : MarshalByRefObject
	{
		public enum Status
		{
			eThreadStarting,
			eThreadRunning,
			eThreadExiting
		}

		protected Thread m_thread;

		private readonly Guid m_guid = Guid.NewGuid();
		private readonly GuidCollection m_targetGuidCollection;
		private readonly Commands m_eCommands;
		private Status m_status = Status.eThreadStarting;

		public event EventHandler StatusChanged;

		protected PowerManagerThreadWorker()
			: this(new GuidCollection(), Commands.None)
		{
		}

		protected PowerManagerThreadWorker(GuidCollection targetGuidCollection, Commands eCommands)
		{
			m_targetGuidCollection = targetGuidCollection ?? new GuidCollection();
			m_eCommands = eCommands;
		}

		public Guid Guid
		{
			get { return m_guid; }
		}

		public Status PMStatus
		{
			get { return m_status; }
		}

		public Commands PMCommands
		{
			get { return m_eCommands; }
		}

		// The thread body: always ends with eThreadExiting, whatever the commands did.
		public void RunCommands()
		{
			try
			{
				SetStatus(Status.eThreadRunning);
				// Only agents act on configuration and inventory requests: those go to managed
				// computers alone.
				bool agentCommands = (m_eCommands & (Commands.GetClientConfig | Commands.SendBasicInventory)) != 0;
				DataTable targets = GetTargetResources(m_targetGuidCollection, agentCommands);
				foreach (Commands command in Enum.GetValues(typeof(Commands)))
				{
					if (command != Commands.None && (m_eCommands & command) == command)
						RunCommand(command, targets);
				}
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Power management run " + m_guid + " failed.", "PowerManager", ex);
			}
			finally
			{
				SetStatus(Status.eThreadExiting);
			}
		}

		// No sender for wake-up packets or agent requests is configured on this server; the
		// command is logged with its target count.
		protected virtual void RunCommand(Commands command, DataTable targets)
		{
			EventLog.ReportWarning("Power management command " + command + " for " + targets.Rows.Count +
				" computer(s) was not sent: no sender is configured on this server.", "PowerManager");
		}

		private void SetStatus(Status status)
		{
			m_status = status;
			EventHandler handler = StatusChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		// The computers among the targets plus the members of the target collections, one row
		// (column Guid) each; managedOnly keeps the managed computers only.
		public static DataTable GetTargetResources(GuidCollection targetGuidCollection, bool managedOnly)
		{
			var table = new DataTable("Targets");
			table.Columns.Add("Guid", typeof(Guid));
			if (targetGuidCollection == null || targetGuidCollection.Count == 0)
				return table;

			using (AdminDatabaseContext context = DatabaseContext<AdminDatabaseContext>.GetContext())
			using (var command = (SqlCommand)context.CreateCommand())
			{
				var names = new StringBuilder();
				int i = 0;
				foreach (Guid guid in targetGuidCollection)
				{
					string name = "@g" + i++;
					names.Append(names.Length == 0 ? "" : ",").Append(name);
					command.Parameters.Add(name, SqlDbType.UniqueIdentifier).Value = guid;
				}
				command.CommandText = "select distinct r.Guid from vComputerResource r where (r.Guid in (" + names +
					") or r.Guid in (select ResourceGuid from CollectionMembership where CollectionGuid in (" + names + ")))" +
					(managedOnly ? " and r.IsManaged = 1" : "");
				using (SqlDataReader reader = command.ExecuteReader())
					table.Load(reader);
			}
			return table;
		}
	}
}
