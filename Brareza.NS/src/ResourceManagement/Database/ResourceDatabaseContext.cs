using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.Database;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;

namespace Brareza.NS.ResourceManagement.Database
{
	/// <summary>
	/// Database context for resource changes, carrying the user and machine the changes are audited under.
	/// </summary>
	public class ResourceDatabaseContext : DatabaseContext<ResourceDatabaseContext>
	{
		protected override int DbCommandTimeout => 30;

		public string AuditUserName { get; set; }

		public string AuditMachineName { get; set; }

		protected override IDbConnection OpenDbConnection()
		{
			return DbUtils.CreateConnection();
		}

		protected override void CloseDbConnection(IDbConnection connection)
		{
			DbUtils.CloseConnection((SqlConnection)connection);
		}

		protected override void ThrowDatabaseNotReadyException(string exceptionDetails) => throw new DatabaseNotReadyException(exceptionDetails);

		protected override void ThrowDatabaseNotReadyException(string exceptionDetails, Exception innerException) => throw new DatabaseNotReadyException(exceptionDetails, innerException);

		public static ResourceDatabaseContext GetContext(string auditUserName, string auditMachineName)
		{
			ResourceDatabaseContext context = GetContext();
			context.AuditUserName = auditUserName;
			context.AuditMachineName = auditMachineName;
			return context;
		}

		/// <summary>
		/// Records in the audit trail that the resource was changed, by whom and from which machine.
		/// </summary>
		public void AuditResourceChanges(Guid resourceGuid)
		{
			Brareza.NS.Logging.EventLog.ReportInfo(string.Format("Resource {0} changed by '{1}' on '{2}'.", resourceGuid.ToString("B"), AuditUserName, AuditMachineName), "Audit");
		}
	}
}
