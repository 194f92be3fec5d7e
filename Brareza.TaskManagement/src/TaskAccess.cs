/*
 * Static helpers that turn database and item data into XML strings or data sets, and start task
 * runs from string inputs. GetTaskTree and GetTaskInfo each write their XML through
 * StringBuilderCache.ToXml. The tree comes from spGetTree rows, and the info comes from a task's
 * parameter metadata. StartTask loads the task, converts its string inputs with
 * BuildParamValueCollection against the task's declared input types, and runs it under the current
 * user's name and memberships. The count and modification queries each open their own database
 * context and command, and dispose them before returning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.Security;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using System.Globalization;
using Brareza.Database;
using System.Collections.Specialized;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Brareza.DotNetLib.Threading;

namespace Brareza.TaskManagement
{
	public class TaskAccess
	{
		public TaskAccess()
		{ }

		//This is a little different than the TreeView functionallity because we need to provide for a list of
        //items at the root level and we are filtering by class.
        public static string GetTaskTree(Guid rootFolderGuid, Guid baseClass, bool specificClass)
		{
			var tree = StringBuilderCache.ToXml (wr => {
				wr.WriteStartElement("itemTree");
				
				using (AdminDatabaseContext context = AdminDatabaseContext.GetContext()) {
					SqlCommand cmd = (SqlCommand) context.CreateCommand();
				
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "spGetTree";

					// The current user's memberships are joined with commas into one string and
					// passed as @Trustees.
					string trusteeParams = String.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships());
					string culture = CultureInfo.CurrentCulture.Name;
					
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "spGetTree";
					// The root query is a one-row select that returns the root folder's guid as
					// its Guid column.
					cmd.Parameters.Add("@RootQuery", SqlDbType.NVarChar).Value = String.Format ("select '{0}' as Guid", rootFolderGuid);
					cmd.Parameters.Add("@ExcludeResources", SqlDbType.Bit).Value = true;
					cmd.Parameters.Add("@Culture", SqlDbType.VarChar).Value = culture;
					cmd.Parameters.Add("@SortBranchChildren", SqlDbType.Bit).Value = true;
					cmd.Parameters.Add("@DownLevelBrowser", SqlDbType.Bit).Value = false;
					cmd.Parameters.Add("@Trustees", SqlDbType.NVarChar).Value = trusteeParams;
					cmd.Parameters.Add("@AlwaysHideEmptyFolders", SqlDbType.Bit).Value = 1;

					
					string sql;
					// With specificClass, only items whose class is exactly baseClass are
					// included. Otherwise, items whose class lists baseClass as a base class in
					// ClassBaseClass also match.
					if (specificClass)
					{
						sql = String.Format("select i.[Guid] from [dbo].[ItemClass] i where i.[ClassGuid] = '{0}'", baseClass);
					}
					else
					{
						sql = String.Format("select i.[Guid] from [dbo].[ItemClass] i join [dbo].[ClassBaseClass] c on c.[ClassGuid] = i.[ClassGuid] where c.[BaseClassGuid] = '{0}' or i.[ClassGuid] = '{0}' ", baseClass);
					}
					
					cmd.Parameters.Add("@IncludeSql", SqlDbType.NVarChar).Value = sql;

					// Each row is read as guid (0), name (1), image URL (2) and depth (3). Nesting
					// is rebuilt from the depth alone, so rows must arrive in tree order, each
					// parent before its children.
					using( SqlDataReader reader = cmd.ExecuteReader () ) 
					{
						int prevlevel = 0;

						while (reader.Read()) 
						{
							int curlevel = reader.GetInt32(3);

							// Closes open items until the open depth falls below the new row's
							// depth. Example: depths 1, 2, 2, 1 open an item and then a child. The
							// third row closes that child and opens a sibling. The fourth closes
							// two items and opens the next top-level item.
							for (; prevlevel >= curlevel && prevlevel > 0; prevlevel--)
							{
								wr.WriteEndElement();
							}

							if (curlevel >= prevlevel) 
							{
								wr.WriteStartElement("item");
								wr.WriteAttributeString("guid", reader.GetGuid(0).ToString());
								wr.WriteAttributeString("name", reader.GetString(1));
								wr.WriteAttributeString("imgUrl", reader.GetString(2));									
							}

							// prevlevel holds the depth of the last opened item, and the closing
							// loops count down from it.
							prevlevel = curlevel;
						}

						// Closes whatever items are still open, so the itemTree element can be
						// ended by the writer's outer WriteEndElement.
						for (; prevlevel > 0; prevlevel--)
						{
							wr.WriteEndElement();
						}
					}
				}

				wr.WriteEndElement();
			});
				
			
			return tree;
		}

		
		public static int GetTaskModificationCount (Guid taskGuid)
		{
			int count = 0;
			using (var context = DatabaseContext.GetContext())
			using (var command = (SqlCommand) context.CreateCommand()) {
				command.CommandText = "tmGetTaskModificationCount";
				command.CommandType = CommandType.StoredProcedure;
				command.Parameters.Add("@ItemGuid", SqlDbType.UniqueIdentifier).Value = taskGuid;

				// Convert.ToInt32 turns a null scalar into 0. Any other result must be convertible
				// to an int.
				count = Convert.ToInt32 (command.ExecuteScalar ());
			}
			return count;
		}

		public static DataSet GetModifications (Guid taskGuid)
		{
			DataSet ds = new DataSet();
			using (var context = DatabaseContext.GetContext())
			using (var cmd = (SqlCommand) context.CreateCommand()) {
				cmd.CommandText = "tmGetTaskModifications";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add ("@ItemGuid", SqlDbType.UniqueIdentifier).Value = taskGuid;
				using (SqlDataAdapter adapter = new SqlDataAdapter ())
				{
					adapter.SelectCommand = cmd;
					// Fill adds one table to the data set for each result set the procedure
					// returns.
					adapter.Fill (ds);
				}
			}
			return ds;
		}

		public static String GetVersion ()
		{
			return "<version>1.0</version>";
		}

		public static string GetTaskInfo(Guid taskGuid)
		{
			// The cast throws InvalidCastException if the guid names an item that is not a
			// BaseTask.
			BaseTask task = (BaseTask) Item.GetItem(taskGuid);

			var result = StringBuilderCache.ToXml (wr => {
				wr.WriteStartElement("result");
				wr.WriteStartElement("taskProperties");
				wr.WriteAttributeString("name", task.Name);
				wr.WriteAttributeString("description", task.Description);
				wr.WriteEndElement();

				wr.WriteStartElement("inputParameters");
				// Only inputs returned by GetFilteredInputParameters are listed; it gets an empty
				// first type list and IrrelevantStandaloneAttribute in the second. Outputs below
				// are listed unfiltered.
				TaskPropertyInfoCollection inputProperties = task.GetFilteredInputParameters(Type.EmptyTypes, new Type[] { typeof(Brareza.TaskManagement.TaskAttributes.IrrelevantStandaloneAttribute) });

				foreach (TaskPropertyInfo p in inputProperties.Values)
				{
					wr.WriteStartElement("input");
					wr.WriteAttributeString("name", p.Name);
					wr.WriteAttributeString("description", "");
					// Both the type's full name and its assembly's full name are written. The
					// description attribute is always empty.
					wr.WriteAttributeString("type", p.Type.FullName);
					wr.WriteAttributeString("typeAssembly", p.Type.Assembly.FullName);
					wr.WriteEndElement();
				}
				wr.WriteEndElement();

				wr.WriteStartElement("outputProperties");
				foreach (TaskPropertyInfo p in task.OutputProperties.Values)
				{
					wr.WriteStartElement("output");
					wr.WriteAttributeString("name", p.Name);
					wr.WriteAttributeString("description", "");
					wr.WriteAttributeString("type", p.Type.FullName);
					wr.WriteAttributeString("typeAssembly", p.Type.Assembly.FullName);
					wr.WriteEndElement();
				}
				wr.WriteEndElement();

				wr.WriteEndElement();
			});
				
			return result;
		}

		public static string StartTask(Guid taskGuid, string name, NameValueCollection inputParams)
		{
			BaseTask task = (BaseTask) Item.GetItem(taskGuid);
			ParameterValueCollection paramVals = BuildParamValueCollection(task, inputParams);
			string scheduler = SecurityContextManager.GetAuthenticationNameFromContext();
			// The scheduler is the authenticated name taken from the security context. Guid.Empty
			// and JobNodeGuid.EmptyNode are passed for the remaining ids, and the user's
			// memberships are copied into a new list.
			ITaskExecutionInstance instance = BaseTask.ExecuteTask(new TaskVersionGuid(taskGuid), name, scheduler, Guid.Empty, JobNodeGuid.EmptyNode, paramVals, new List<string>(SecurityTrusteeManager.GetCurrentUserMemberships()));
			
			// Returns the new instance's guid in the default hyphenated format.
			return instance.TaskInstanceGuid.ToString();
		}

		#region helpers
		/// <summary>
		/// Builds a query that, for each StringRef and BaseGuid pair, keeps the string whose
		/// culture has the longest name within the current UI culture's fallback chain. Example:
		/// for en-US the list is 'en-US', 'en' and then the invariant culture's name, so an en-US
		/// row wins over an en row.
		/// </summary>
		protected static string GetStringLocalizationSql ()
		{
			string sql;

			CultureInfo ci = System.Globalization.CultureInfo.CurrentUICulture;

			StringBuilder sb = new StringBuilder ();
			
			sb.Append("'" + ci.Name + "'");
			
			// Walks up the parent chain until it reaches the invariant culture, whose Parent is
			// itself, which ends the loop.
			while (ci.Parent != null && ci.Parent != ci)
			{
				ci = ci.Parent;
				sb.Append(", '" + ci.Name + "'");
			}

			// The table alias is a fresh guid without hyphens, prefixed with 'a' so it starts with
			// a letter. It is different on each call.
			string s = "a" + System.Guid.NewGuid().ToString("N").ToLower();

			sql = string.Format (@"select [StringRef], [BaseGuid], [Culture], [String]
				from [String] {1}
				where [Culture] = 
					(select top 1 [Culture]
					from [String]
					where [StringRef] = {1}.[StringRef]
					and [BaseGuid] = {1}.[BaseGuid]
					and [Culture] in ( {0} )
					order by len([Culture]) desc)", sb.ToString(), s);

			return sql;
		}

		/// <summary>
		/// Only the task's declared inputs are read: declared names missing from inputParams are
		/// skipped, and extra names in inputParams are ignored. Parse and deserialization failures
		/// are not caught and leave this method as exceptions.
		/// </summary>
		protected static ParameterValueCollection BuildParamValueCollection(BaseTask task, NameValueCollection inputParams)
		{
			ICollection<TaskPropertyInfo> inputPropInfos = task.InputParameters.Values;
			ParameterValueCollection paramVals = new ParameterValueCollection (inputPropInfos.Count);
			foreach (TaskPropertyInfo propInfo in inputPropInfos)
			{
				string propName = propInfo.Name;
				Type propType = propInfo.Type;
				string strVal = inputParams[propName];
				if (strVal == null)
					continue;

				// If we're dealing with a guid collection, parse it differently.
				if (typeof(GuidCollection) == propType)
				{
					string guidList = strVal;
					// Example: "g1, g2" splits on the comma and the space, and because empty
					// pieces are dropped it yields two entries. Each entry must be a valid guid
					// string.
					string[] guidStrArray = guidList.Split(CommaSpaceSplits, StringSplitOptions.RemoveEmptyEntries);
					GuidCollection guidVals = new GuidCollection (guidStrArray.Length);
					foreach (string guidStr in guidStrArray)
						guidVals.Add(new Guid(guidStr));
					paramVals.Add(propName, guidVals);
				}
				else if (typeof(string) == propType)
				{
					string strValue = strVal;
					paramVals.Add(propName, strValue);
				}
				else if (typeof(int) == propType)
				{
					int intVal = int.Parse(strVal);
					paramVals.Add(propName, intVal);
				}
				else if (typeof(DateTime) == propType)
				{
					// DateTime.Parse reads the text using the current culture's date formats.
					DateTime dateVal = DateTime.Parse(strVal);
					paramVals.Add(propName, dateVal);
				}
				else if (typeof(Guid) == propType)
				{
					Guid guidVal = new Guid(strVal);
					paramVals.Add(propName, guidVal);
				}
				else if (typeof(bool) == propType)
				{
					bool boolVal = bool.Parse(strVal);
					paramVals.Add(propName, boolVal);
				}
				else
				{
					// Any other type is read as XML with a cached XmlSerializer for that type.
					// XmlResolver is set to null so external resources referenced in the XML are
					// not resolved.
					XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(inputParams[propName]));
					reader.XmlResolver = null;
					XmlSerializer ser = XmlSerializerCache.Take(propType);
					paramVals.Add(propName, ser.Deserialize(reader));
				}
			}
			return paramVals;
		}

		/// <summary>
		/// Separators used to split guid-list inputs: comma and space.
		/// </summary>
		private static readonly char[] CommaSpaceSplits = new char[] {',', ' '};

		#endregion
	}
}
