using System;
using System.Data.SqlClient;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.TaskManagement;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.Controls.ComboPicker
{
	/// <summary>
	/// Helper methods for creating and validating combo picker queries.
	/// </summary>
	[Guid("1be74ea0-5acc-3846-ac22-0b5dc9dcb7f0")]
	public sealed class ComboPickerQueryHelper
	{
		#region Fields and Constants
		/// <summary>
		/// Strings resource manager.
		/// </summary>
		private static ComboPickerQueryHelperStrings m_resMgr = new ComboPickerQueryHelperStrings();

		/// <summary>
		/// Name of the filter parameter.
		/// </summary>
		public static readonly string FILTER_PARAM_NAME = "@Filter";

		#endregion
		#region strings
		/// <summary>
		/// Strings resources class
		/// </summary>
		[Serializable]
		[Guid("bcea72b5-1a97-43da-a60f-e87274f9cfd3")]
		private class ComboPickerQueryHelperStrings : BrarezaResourceManager
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="ComboPickerQueryHelperStrings"/> class.
			/// </summary>
			public ComboPickerQueryHelperStrings() :
				base(typeof(ComboPickerQueryHelper))
			{}

			/// <summary>
			/// Gets the error message for a SQL query without the filter parameter.
			/// </summary>
			/// <value>The missing filter error message.</value>
			public string MSG_EXCEPTION_SQL_MUST_HAVE_FILTER
			{
				get
				{
					return GetString("MSG_EXCEPTION_SQL_MUST_HAVE_FILTER");
				}
			}

			/// <summary>
			/// Gets the initialisation timeout error message.
			/// </summary>
			/// <value>The initialisation timeout error message.</value>
			public string MSG_EXCEPTION_INIT_TIMEOUT
			{
				get
				{
					return GetString("MSG_EXCEPTION_INIT_TIMEOUT");
				}
			}
		}
		#endregion



		#region static methods

		/// <summary>
		/// Factory method for ComboPickerQuery server object.
		/// </summary>
		/// <param name="inputSql">The input SQL query.</param>
		/// <returns>Created ComboPickerQuery object, or null if it could not be created.</returns>
		public static IComboPickerQuery ComboPickerQueryServerObjectFactory(string inputSql)
		{
			// The task is started by type and assembly name, so renaming or moving
			// ComboPickerQuery changes what gets started.
			Type tm = typeof(ComboPickerQuery);
			ComboPickerQuery comboPickerQueryServerObject = null;
			string taskID = null;

			try
			{
				// The task runs InitDatabaseContext on a ComboPickerQuery, with the SQL as its
				// only argument.
				taskID = TaskManager.Start(
					string.Empty,
					tm.Name,
					tm.Assembly.FullName,
					tm.FullName,
					"InitDatabaseContext",
					new object[]	{	inputSql }
					);

				// The cast throws if the task object is not a ComboPickerQuery. Any exception ends
				// in the catch below.
				comboPickerQueryServerObject = GetComboPickerQueryServerObject(taskID);
				comboPickerQueryServerObject.ID = taskID;
			}
			catch
			{
				// Any failure returns null. An object that was already obtained is stopped first.
				if (comboPickerQueryServerObject != null)
					comboPickerQueryServerObject.Stop();
			}

			return comboPickerQueryServerObject;
		}

		/// <summary>
		/// Gets the combo picker query server object.
		/// </summary>
		/// <param name="TaskID">The task ID.</param>
		/// <returns></returns>
		public static ComboPickerQuery GetComboPickerQueryServerObject(string TaskID)
		{
			ComboPickerQuery comboPickerQuery = null;

			// Throws InvalidCastException if the task object is of another type.
			comboPickerQuery = (ComboPickerQuery) TaskManager.GetTaskObject(TaskID);

			return comboPickerQuery;
		}

		/// <summary>
		/// Validates the SQL query.
		/// </summary>
		/// <param name="inputSql">The input SQL query.</param>
		public static void ValidateSql(string inputSql)
		{
			// The SQL must contain "@Filter" as a literal substring. A null query is rejected with
			// the same error.
			if (inputSql == null || inputSql.IndexOf(FILTER_PARAM_NAME) < 0)
				throw new BrireRenException(m_resMgr.MSG_EXCEPTION_SQL_MUST_HAVE_FILTER);
		}

		#endregion

	}
}
