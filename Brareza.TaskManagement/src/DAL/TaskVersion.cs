/*
 * Declares one stored-procedure call that returns every version of an item as a DataTable.
 */
using System;
using System.Data;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.TaskManagement.DAL
{
	public abstract class TaskVersion : DataAccessLayer<TaskVersion>
    {
		[ProcedureName("spGetAllItemVersions")]
		public abstract DataTable GetAllVersions(Guid ItemGuid);

	}
}
