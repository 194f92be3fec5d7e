/*
 * Base for task status messages. It carries a task type id and a task instance id, writes each as
 * a child element of the message XML and reads both back. Subclasses fill these in and raise the
 * message. The static helpers look up a task's type in the database.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.Diagnostics.Utility;
using Brareza.DotNetLib;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Messaging;
using Brareza.TaskManagement.Common;

namespace Brareza.TaskManagement.Message
{
	/// <summary>
	/// Base TaskMessage for task status (failure, completed, etc) tracking
	/// </summary>
	[Guid( "31e58680-9fb1-4723-8f1b-b0100865e0d7" )]
	public abstract class TaskMessage : NSMessage
	{
		#region public members
		private TaskTypeItemGuid _taskTypeGuid = new TaskTypeItemGuid();
		public virtual TaskTypeItemGuid TaskTypeGuid
		{
			get { return _taskTypeGuid; }
			set	{ _taskTypeGuid = value; }
		}

		private TaskInstanceGuid _taskInstanceGuid = TaskInstanceGuid.EmptyInstance;
		public virtual TaskInstanceGuid TaskInstanceGuid
		{
			get { return _taskInstanceGuid; }
			set	{ _taskInstanceGuid = value; }
		}
		#endregion

		#region NSMessage members
		protected override void OnToXml( XmlTextWriter xmlBuilder )
		{
			base.OnToXml( xmlBuilder );
			// The element names written here must match the ones OnFromXml reads, or the ids are
			// lost on the round trip.
			xmlBuilder.WriteElementString( "TaskTypeGuid", _taskTypeGuid.SafeGuid().ToString() );
			xmlBuilder.WriteElementString( "TaskInstanceGuid", _taskInstanceGuid.SafeGuid().ToString() );
		}

		protected override void OnFromXml( XmlElement msgNode )
		{
			base.OnFromXml( msgNode );
			_taskTypeGuid = new TaskTypeItemGuid( XmlHelper.GetChildGuid( msgNode, "TaskTypeGuid" ) );
			_taskInstanceGuid = new TaskInstanceGuid( XmlHelper.GetChildGuid( msgNode, "TaskInstanceGuid" ) );
		}
		#endregion

		#region static helpers
		/// <summary>
		/// The version takes precedence. A non-empty version guid is looked up directly in
		/// ItemVersions. Otherwise the instance's TaskVersionGuid is joined to ItemVersions. If
		/// both guids are empty, the method returns null. "top 1" keeps one row when several match.
		/// </summary>
		static internal TaskTypeItemGuid ResolveTaskTypeItemGuid<T>( T version, TaskInstanceGuid instance )
			where T:TaskVersionGuid
		{
			if ( version.SafeGuid() != Guid.Empty )
			{
				Guid typeGuid = DatabaseAbilities.ExecuteScalarGuid("select top 1 ItemGuid from ItemVersions where VersionGuid=@guid", "@guid", version.Guid);
				return new TaskTypeItemGuid( typeGuid );
			}
			else if ( instance.SafeGuid() != Guid.Empty )
			{
				Guid typeGuid = DatabaseAbilities.ExecuteScalarGuid("select top 1 iv.ItemGuid from ItemVersions iv join TaskInstances tis on tis.TaskVersionGuid = iv.VersionGuid where tis.TaskInstanceGuid=@guid", "@guid", instance.Guid);
				return new TaskTypeItemGuid( typeGuid );
			}
			return null;
		}

		static internal TaskTypeItemGuid ResolveTaskTypeItemGuid( TaskTypeItemGuid type, TaskInstanceGuid instance )
		{
			// An existing type is returned as it is. Only a missing type triggers a lookup, which
			// passes no version, so only the instance query can run.
			return type ?? ResolveTaskTypeItemGuid<TaskVersionGuid>( null, instance );
		}
		#endregion
	}
}
