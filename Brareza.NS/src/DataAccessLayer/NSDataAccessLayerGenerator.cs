using System.IO;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.DataAccessLayer
{
	/// <summary>
	/// Builds the server's data access layers against AdminDatabaseContext, in the temp folder.
	/// </summary>
	public class NSDataAccessLayerGenerator : DataAccessLayerGenerator
	{
		public static readonly NSDataAccessLayerGenerator Default = new NSDataAccessLayerGenerator();

		protected override string ImplementationNamespace { get { return "Brareza.NS.DataAccessLayer.Generated"; } }

		protected override string GeneratedAssemblyPath
		{
			get
			{
				string path = Path.Combine(Path.GetTempPath(), "Brareza.Dal");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		protected override string DatabaseContextNamespace { get { return typeof(AdminDatabaseContext).Namespace; } }

		protected override string DatabaseContextObjectName { get { return typeof(AdminDatabaseContext).Name; } }

		protected override string DatabaseContextAssembly { get { return typeof(AdminDatabaseContext).Assembly.Location; } }

		protected override void LogError(string message) { EventLog.ReportError(message, "DataAccessLayer"); }
		protected override void LogWarning(string message) { EventLog.ReportWarning(message, "DataAccessLayer"); }
		protected override void LogInfo(string message) { EventLog.ReportInfo(message, "DataAccessLayer"); }
		protected override void LogTrace(string message) { EventLog.ReportVerbose(message, "DataAccessLayer"); }
	}
}
