using System;
using System.Collections.Generic;
using System.Data;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;

#pragma warning disable 1591

namespace Brareza.NS.UI.Calendar.Importing
{
	/// <summary>
	/// A class to handle getting the classname from the NS database, which would not be feasible each time a class is read into the memory cache.
	/// </summary>
	class ClassStore
	{
		private Dictionary<string, Guid> _dict = new Dictionary<string, Guid>();
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ClassStore"/> class.
		/// </summary>
		public ClassStore()
		{
			//Get all of the class-guids from the NS.
			using(DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				IDbCommand cmd = dbContext.CreateCommand(@"SELECT Type, Guid FROM Class");
				using(IDataReader reader = cmd.ExecuteReader())
				{
					// Every row is read in one pass at construction, so later lookups never touch
					// the database and rows added afterwards are not seen until a new store is
					// built.
					while(reader.Read())
					{
						try
						{
							//If the class is already in the dictionary we want to write a warning to the log, but continue execution.
							_dict.Add((string)reader["Type"], (Guid)reader["Guid"]);
						}
						catch(ArgumentException)
						{
							// The first Guid read for a type stays in the dictionary; later rows
							// with the same type are only logged, not stored.
							EventLog.ReportWarning(string.Format("The class: {0} has been registered in the NS twice.", (string)reader["Type"]));
						}
					}
					reader.Close();
				}
			}
            }

		/// <summary>
		/// Gets the guid of the specified class.
		/// </summary>
		/// <param name="className">Name of the class.</param>
		/// <returns>The guid of the class</returns>
		/// <exception cref="ArgumentException">If the class is not registered.</exception>
		public Guid GetClassGuid(string className)
		{
			try
			{
				return _dict[className];
			}
			catch(KeyNotFoundException ex)
			{
				// The KeyNotFoundException is wrapped so callers see an ArgumentException naming
				// the parameter, with the original kept as the inner exception.
				throw new ArgumentException(
					string.Format("The class: {0} was not found. It can not have been registered in the NS.",
					className),
					"className",
					ex);
			}
		}
	}
}
