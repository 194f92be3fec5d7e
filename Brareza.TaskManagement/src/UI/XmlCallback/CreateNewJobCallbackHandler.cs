/*
 * Handles a callback that creates a new job and writes the new job's GUID as the response text. A
 * JobType query value of "server" picks the server job task type. Any other value, or none, picks
 * the client job type. The job gets its name from a resource string and its description from the
 * type's tooltip, is created, and is then moved to the type's default folder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Web.UI;

using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.ClientTask.Jobs;
using Brareza.TaskManagement.Common.XmlHttp;
using Brareza.TaskManagement.Constants;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.TaskTypes;

namespace Brareza.TaskManagement.UI.XmlCallback
{
	/// <summary>
	/// Creates a new client or server job and writes its guid to the response.
	/// </summary>
	[Guid( "8ca08fed-7c7e-41e9-a534-d9c3308f8789" )]
	public class CreateNewJobCallbackHandler : BaseTextXmlHttpCallback
	{
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof( CreateNewJobCallbackHandler ) );
		public  CreateNewJobCallbackHandler()
		{
		}

		protected override void WriteResponse(StringWriter sw)
		{
			IBaseJobTaskType jobTaskType;
			IBaseJob job;
			string newTaskName;
			string jobType = Request.QueryString["JobType"];

			// The comparison ignores case, so "Server" or "SERVER" also selects the server job
			// type.
			if( !string.IsNullOrEmpty( jobType ) && string.Compare( jobType, "server", true ) == 0 )
			{
				jobTaskType = (IBaseJobTaskType) Item.GetItem( ServerJobTaskType.TaskTypeItemGuid.Guid );
				newTaskName = _rm.GetString( "serverJobName" );
			}
			else
			{
				jobTaskType = (IBaseJobTaskType) Item.GetItem( ClientJobTaskType.TaskTypeItemGuid.Guid );
				newTaskName = _rm.GetString( "clientJobName" );
			}

            job = (IBaseJob)jobTaskType.CreateNew();

			job.Name = newTaskName;
			job.Description = jobTaskType.CreateNewToolTip;
			job.Create( Guids.Product );
			try
			{
				job.MoveToFolder( jobTaskType.DefaultFolderGuid );
				sw.Write( job.Guid.ToString() );
			}
			catch
			{
				job.Delete();
				throw;
			}
		}
	}
}
