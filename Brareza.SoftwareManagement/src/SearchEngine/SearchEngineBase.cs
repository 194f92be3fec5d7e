/*
 * Builds and runs a parameterized SQL search over software resources, with subclasses supplying
 * the tables, select fields and searchable fields. SearchSoftwareResources runs a fixed pipeline:
 * LoadDefaults calls the subclass hooks, IntegrateUserSpecifiedData merges the caller's extra
 * tables and fields, ParseSearchXML turns SearchEntries XML into SearchEntry objects,
 * PrepareWhereList renders them into bracketed boolean fragments, and GetSearchQuery assembles the
 * full statement. Value placeholders go into a shared NameValueCollection while fragments are
 * rendered, and the collection is bound as string parameters just before execution. The other
 * overload builds the XML from three plain strings, and CreateInstance picks the engine class from
 * a resource type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;

using Brareza.Database;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;
using Brareza.Profiling.CodeProfiling;

using System.Data;
using System.Xml;
using Brareza.NS.ContextManagement;
using System.Globalization;

namespace Brareza.SoftwareManagement.SearchEngine
{
	/// <summary>
	/// Subclasses fill MainTable, FromTables, SelectFields and SearchFields in the Fill hooks; the
	/// base class owns query building and execution.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("3feaeacd-7cc5-4777-a657-bb2c861a5955")]
	public abstract class SearchEngineBase
	{
		/// <summary>
		/// Default select list, rebuilt by LoadDefaults on every search, then extended or replaced
		/// by UserSelectFields.
		/// </summary>
		private List<DBField> m_lstSelectFields; 
		/// <summary>
		/// Set by the subclass in FillDataTables; its name and alias start the FROM clause, and
		/// CheckAndAppendSelectList validates field prefixes against it.
		/// </summary>
		protected DBTable MainTable;
		private List<DBTable> m_lstFromTables;

		/// <summary>
		/// Rendered fragments from PrepareWhereList, cleared at the start of each search and
		/// emitted together inside one "AND ( ... ))" block.
		/// </summary>
		private List<string> m_lstGeneratedWhereConditions;
		/// <summary>
		/// Raw SQL conditions from the subclass, each ANDed in its own group; the search methods
		/// never clear this list.
		/// </summary>
		private List<string> m_lstDerivedClassWhereConditions;

		private List<DBField> m_lstSearchFields; 
		/// <summary>
		/// Filled by ParseSearchXML and cleared per search; protected so subclasses can inspect the
		/// entries in FillDerivedClassWhereCondition.
		/// </summary>
		protected List<SearchEntry> m_lstParsedSearchEntries;
		/// <summary>
		/// Raw SQL fragments ANDed into the WHERE clause exactly as given; they are not
		/// parameterized.
		/// </summary>
		private List<string> m_lstUserWhereConditions;
		
		private List<string> m_lstOrderByFields;
		/// <summary>
		/// A value of 0 or less leaves out TOP, so all matching rows come back.
		/// </summary>
		private int m_iResultRowsCount;
		private NameValueCollection m_nvcParameters;
		/// <summary>
		/// Never reset, so placeholder numbers keep rising across searches on the same instance;
		/// that is harmless, since names only need to be unique within one query.
		/// </summary>
		private int m_iCommandParameterIndex;
		
		/// <summary>
		/// Caller-supplied additions, merged after the defaults on every search; they persist
		/// between searches until the caller changes them.
		/// </summary>
		private List<DBTable> m_lstUserDatabaseTables;
		private List<DBField> m_lstUserSearchFields;
		private List<DBField> m_lstUserSelectFields;
		private bool m_bMatchAll;
		/// <summary>
		/// When true, each entry's Value is split on ValueSeparatorChar and each piece becomes its
		/// own parameter (see GetConditionString).
		/// </summary>
		private bool m_bEnableValueSeparation;
		private string m_strValueSeparatorChar = ",";
		/// <summary>
		/// When true, the subclass's default select fields are dropped and only UserSelectFields
		/// are selected.
		/// </summary>
		private bool m_bUseOnlyUserSelectFields;


		#region Factory

		/// <summary>
		/// Creates a resource of the given type and, if it implements ISearchable, activates the
		/// engine class named by its SearchEngineClassGuid; returns null if the resource is not
		/// searchable or the activated object is not a SearchEngineBase.
		/// </summary>
		public static SearchEngineBase CreateInstance(Guid guidResourceType)
		{
			ISearchable tmpSearchable = Brareza.NS.ResourceManagement.Resource.CreateInstance(guidResourceType, Guid.Empty) as ISearchable;
			if(tmpSearchable!=null)
			{
				return ClassActivator.CreateInstance(tmpSearchable.SearchEngineClassGuid) as SearchEngineBase;
			}
			return null;
		}
		
		#endregion
		
		protected List<DBField> SelectFields
		{
			set{m_lstSelectFields = value;}
			get{return m_lstSelectFields;}
		}
		protected List<DBTable> FromTables
		{
			set{m_lstFromTables = value;}
			get{return m_lstFromTables;}
		}

		protected List<string> DerivedClassWhereConditions
		{
			set{m_lstDerivedClassWhereConditions = value;}
			get{return m_lstDerivedClassWhereConditions;}
		}

		protected List<DBField> SearchFields
		{
			set{m_lstSearchFields = value;}
			get{return m_lstSearchFields;}
		}
		
		public int ResultRowsCount
		{
			set{m_iResultRowsCount = value;}
			get{return m_iResultRowsCount;}
		}
		
		public List<string> OrderByFields
		{
			set{m_lstOrderByFields = value;}
			get{return m_lstOrderByFields;}
		}

		public List<string> UserWhereConditions
		{
			set{m_lstUserWhereConditions = value;}
			get{return m_lstUserWhereConditions;}
		}

		public List<DBTable> UserDatabaseTables
		{
			set{m_lstUserDatabaseTables = value;}
			get{return m_lstUserDatabaseTables;}
		}
		public List<DBField> UserSearchFields
		{
			set{m_lstUserSearchFields = value;}
			get{return m_lstUserSearchFields;}
		}
		public List<DBField> UserSelectFields
		{
			set{m_lstUserSelectFields = value;}
			get{return m_lstUserSelectFields;}
		}

		public bool MatchAll
		{
			set{m_bMatchAll = value;}
			get{return m_bMatchAll;}
		}
		
		public bool EnableValueSeparation
		{
			set{m_bEnableValueSeparation = value;}
			get{return m_bEnableValueSeparation;}
		}
		
		public string ValueSeparatorChar
		{
			set{m_strValueSeparatorChar = value;}
			get{return m_strValueSeparatorChar;}
		}
		
		public bool UseOnlyUserSelectFields
		{
			set{m_bUseOnlyUserSelectFields = value;}
			get{return m_bUseOnlyUserSelectFields;}
		}

		#region Class interface
		/// <summary>
		/// Every list starts empty so the search methods can call Add and Clear without null
		/// checks; MatchAll starts true.
		/// </summary>
		protected SearchEngineBase()
		{
			//Init
			m_lstSelectFields = new List<DBField>();
			m_lstFromTables = new List<DBTable>();
			m_lstGeneratedWhereConditions = new List<string>();
			m_lstOrderByFields = new List<string>();
			m_lstSearchFields = new List<DBField>();
			m_lstParsedSearchEntries = new List<SearchEntry>();
			m_nvcParameters = new NameValueCollection();
			m_bMatchAll = true;
			
			m_lstUserDatabaseTables = new List<DBTable>();
			m_lstUserSelectFields = new List<DBField>();
			m_lstUserSearchFields = new List<DBField>();
			m_lstUserWhereConditions = new List<string>();

			m_lstDerivedClassWhereConditions = new List<string>();

		}

		/// <summary>
		/// Runs one complete search from a SearchEntries document; a null or empty document adds no
		/// generated conditions, so only the scope, derived and user conditions filter the rows.
		/// </summary>
		public DataSet SearchSoftwareResources(XmlDocument xd)
		{
			#region profiling
			using(CodeProfiler prof = CodeProfiler.StartProfiling("SoftwareManagementSearchEngine", "SearchSoftwareResources"))
			{
				#endregion
				DataSet tmpDataSet = new DataSet();
				tmpDataSet.Locale = System.Globalization.CultureInfo.InvariantCulture;
				try
				{
					// Add the softwareResourceType to the profiling data...
					if(prof != null)
					{
						CodeProfiler.Attach(prof, "SoftwareResourceType", GetType());
					}
					
					// Only per-search state is reset here; the User* lists and
					// DerivedClassWhereConditions carry over to the next call.
					m_lstParsedSearchEntries.Clear();
					m_lstGeneratedWhereConditions.Clear();
					m_nvcParameters.Clear();
					//Load Defaults
					if (EventLog.IsVerbose)
					{
						EventLog.ReportVerbose("Calling LoadDefaults() method.", "Brareza.SoftwareManagement.SearchEngine.SearchEngineBase::SearchSoftwareResources()");
					}
					
					// Must run before IntegrateUserSpecifiedData, because LoadDefaults replaces
					// the table, select and search lists that the user data is appended to.
					LoadDefaults();
					
					//Overwrite defualts with user specified data
					if (EventLog.IsVerbose)
					{
						EventLog.ReportVerbose("Calling IntegrateUserSpecifiedData() method.", "Brareza.SoftwareManagement.SearchEngine.SearchEngineBase::SearchSoftwareResources()");
					}
					IntegrateUserSpecifiedData();
					// parse the user desired xml
					if (EventLog.IsVerbose)
					{
						EventLog.ReportVerbose("Calling ParseSearchXML() method.", "Brareza.SoftwareManagement.SearchEngine.SearchEngineBase::SearchSoftwareResources()");
					}
					
					// Must come after the search fields are loaded, since resolving entries later
					// looks up SearchOn among them.
					ParseSearchXML(xd);
					//Prepare search render list
					if (EventLog.IsVerbose)
					{
						EventLog.ReportVerbose("Calling PrepareWhereList() method.", "Brareza.SoftwareManagement.SearchEngine.SearchEngineBase::SearchSoftwareResources()");
					}
					
					// Rendering consumes placeholder numbers and fills m_nvcParameters, so it has
					// to finish before the query is built and bound.
					PrepareWhereList();
					
					//Execute search query				
					string strSearchQuery = this.GetSearchQuery();
					if (EventLog.IsVerbose)
					{
						EventLog.ReportVerbose("Executing search query " + strSearchQuery, "SearchEngineBase::SearchSoftwareResources()");
					}
					 
					// GetSearchQuery has already added @TrusteeMemberships to m_nvcParameters, so
					// the loop below binds it together with the value placeholders.
					using (AdminDatabaseContext dbc = DatabaseContext<AdminDatabaseContext>.GetContext())
					{
						using(IDbCommand cmd = dbc.CreateCommand(strSearchQuery))
						{

							for (int index = 0; index < m_nvcParameters.Count; index++)
							{
								// Keys are unique in practice, because each placeholder gets a new
								// counter value, so the first value per key is the only one.
								dbc.AddParameter(cmd, m_nvcParameters.Keys[index], DbType.String).Value = m_nvcParameters.GetValues(index)[0];
								if (EventLog.IsVerbose)
								{
									EventLog.ReportVerbose("Parameter: " + m_nvcParameters.Keys[index] + "=" + m_nvcParameters.GetValues(index)[0], "SearchEngineBase::SearchSoftwareResources()");
								}
							}
							
							IDbDataAdapter da = dbc.CreateDataAdapter(cmd);
							da.Fill(tmpDataSet);
						}
					}
				}
				catch (Exception ex)
				{
					// Any failure along the pipeline, such as an unknown criteria, field or XML
					// element, is logged and the caller receives null instead of a DataSet.
					tmpDataSet = null;
					EventLog.ReportException("Error occured while executing search engine.", ex);
				}
				return tmpDataSet; 
				#region profiling
			}
			#endregion
		}
		
		/// <summary>
		/// Not virtual, so subclasses cannot change the order: tables first, then select fields,
		/// then search fields, then ConfigureDefaults.
		/// </summary>
		private void LoadDefaults()
		{
			//Defautls must be loaded before Engine Runtime-Dependent things can be added. (virtual is not appropriate!)

			// Data Tables are loaded.
			if (EventLog.IsVerbose)
			{
				EventLog.ReportVerbose("Calling FillDataTables() method.", "Brareza.SoftwareManagement.SearchEngine.SearchEngineBase::LoadDefaults()");
			}
			// Fresh lists on each search keep repeated calls from accumulating entries, and they
			// let hooks such as SearchItem.FillDataTables call FromTables.Add directly.
			m_lstFromTables = new List<DBTable>();
			FillDataTables();
			// Select Fields are loaded.
			if (EventLog.IsVerbose)
			{
				EventLog.ReportVerbose("Calling FillSelectFields() method.", "Brareza.SoftwareManagement.SearchEngine.SearchEngineBase::LoadDefaults()");
			}
			m_lstSelectFields =new List<DBField>();
			// Runs after FillDataTables because CheckAndAppendSelectList checks each field's table
			// prefix against MainTable and FromTables.
			FillSelectFields();
			//Default Search fields are loaded
			if (EventLog.IsVerbose)
			{
				EventLog.ReportVerbose("Calling FillDefinedSearchFields() method.", "Brareza.SoftwareManagement.SearchEngine.SearchEngineBase::LoadDefaults()");
			}
			m_lstSearchFields  = new List<DBField>();
			FillDefinedSearchFields();

			// Last hook, so a subclass can adjust any of the lists just loaded before the user
			// data is merged in.
			ConfigureDefaults();
		}
		#region virtual method

		/// <summary>
		/// Optional hook called after all defaults are loaded; the base version does nothing.
		/// </summary>
		protected virtual void ConfigureDefaults()
		{
			
		}

		protected virtual void FillDefinedSearchFields()
		{

		}

		protected virtual void FillSelectFields()
		{

		}

		protected virtual void FillDataTables()
		{

		}

		/// <summary>
		/// A non-empty return replaces the default rendering of the entry; an empty one falls back
		/// to ResolveSearchEntry.
		/// </summary>
		protected virtual string FillDerivedClassWhereCondition(SearchEntry se)
		{
			return string.Empty;
		}

		/// <summary>
		/// Text placed verbatim before SELECT, for example a CTE or a variable declaration.
		/// </summary>
		protected virtual string FillPreSelectSQL()
		{
			return string.Empty;
		}
		
		/// <summary>
		/// Text appended verbatim after ORDER BY, at the very end of the statement.
		/// </summary>
		protected virtual string FillPostSelectSQL()
		{
			return string.Empty;
		}
		#endregion
		
		/// <summary>
		/// User tables go after the subclass tables, so GetSearchQuery emits their joins after the
		/// default ones.
		/// </summary>
		private void IntegrateUserSpecifiedData()
		{
			for(int i = 0; i< m_lstUserDatabaseTables.Count;i++)
			{
				m_lstFromTables.Add(m_lstUserDatabaseTables[i]);
			}
			
			// Without this flag, user select fields are appended after the defaults instead of
			// replacing them.
			if (m_bUseOnlyUserSelectFields)
				m_lstSelectFields.Clear();
			for(int i = 0; i< m_lstUserSelectFields.Count;i++)
			{
				
				m_lstSelectFields.Add(m_lstUserSelectFields[i]);
			}
			
			for(int i = 0; i< m_lstUserSearchFields.Count;i++)
			{
				m_lstSearchFields.Add(m_lstUserSearchFields[i]);
			}
		}
		
		
		/// <summary>
		/// Expects
		/// &lt;SearchEntries&gt;&lt;SearchEntry&gt;...&lt;/SearchEntry&gt;&lt;/SearchEntries&gt;; a
		/// null or childless document leaves the entry list empty.
		/// </summary>
		private void ParseSearchXML(XmlDocument xd)
		{
			if (xd == null || !xd.HasChildNodes)
				return;
			
			// Only the document's first child is checked, so the SearchEntries element must come
			// first; a leading declaration or comment causes every entry to be skipped.
			XmlNode xn = xd.FirstChild;			
			if ("SearchEntries" == xn.Name.Trim())
			{
				if (xn.HasChildNodes)
				{
					XmlNodeList tmpList = xn.ChildNodes;
					foreach (XmlNode xn1 in tmpList)
					{
						if ("SearchEntry" == xn1.Name.Trim())
						{
							SearchEntry tmpSearchEntry = new SearchEntry();							
							
							foreach (XmlNode node in xn1)
							{
								if (node.Name == "SearchOn")
								{
									tmpSearchEntry.SearchOn = node.InnerText.Trim();
								}
								else if (node.Name == "Criteria")
								{
									tmpSearchEntry.Criteria = node.InnerText.Trim();
								}
								else if (node.Name == "Value")
								{
									tmpSearchEntry.Value = node.InnerText.Trim();
								}
								else if (node.Name == "Condition")
								{
									tmpSearchEntry.Condition = node.InnerText.Trim();
								}
								else if (node.Name == "Level")
								{
									string strValue = node.InnerText.Trim();
									// A Level element that is present but blank means 1, so the
									// entry joins the current group.
									tmpSearchEntry.Level = 1;
									if (!string.IsNullOrEmpty(strValue.Trim()))
										tmpSearchEntry.Level = Convert.ToInt16(strValue);
								}
								else if (node.Name == "CaseSensitive")
								{
									string strValue = node.InnerText.Trim();
									// A blank value means 0; only 1 turns on the UPPER()
									// comparison in GetConditionString.
									tmpSearchEntry.CaseSensitive = 0;
									if (!string.IsNullOrEmpty(strValue))
										tmpSearchEntry.CaseSensitive = Convert.ToInt16(strValue);
								}
								else
								{
									// Any other child element aborts parsing;
									// SearchSoftwareResources catches the exception and returns
									// null.
									throw new BrireRenException(string.Format("Could not recognize the tree node '{0}'", node.Name));
								}
							
							}
							
							m_lstParsedSearchEntries.Add(tmpSearchEntry); 
						}						
					}
				}
			}
		}
		
		
		
		/// <summary>
		/// Turns entries into one bracketed boolean chain. The first entry that renders opens a
		/// group. Level 0 closes the current group and opens a new one joined by its condition.
		/// Level 1 joins inside the current group. For example, A, then B (level 1, AND), then C
		/// (level 0, OR) renders as "(A AND(B ) OR ( (C", and GetSearchQuery closes it with " ))".
		/// </summary>
		private void PrepareWhereList()
		{
			for (int i = 0; i < m_lstParsedSearchEntries.Count; i++)
			{
				SearchEntry tmpSearchEntry  = m_lstParsedSearchEntries[i];

				// try to derive where condition from class
				string renderText = FillDerivedClassWhereCondition(tmpSearchEntry);
				
				// if no render condition returned, try resolve with default logic
				if (string.IsNullOrEmpty(renderText))
				{
					// Association and Custom fields return empty here, so they render only if the
					// subclass handles them.
					renderText = ResolveSearchEntry(tmpSearchEntry);
				}

				// still no render condition, skip it
				if (string.IsNullOrEmpty(renderText))
				{
					// The entry is dropped with only a warning; the remaining entries still
					// render.
					EventLog.ReportWarning("PrepareWhereList: Invalid search condition!");
					continue;
				}
				
				//Fix the condition expression
				if (m_lstGeneratedWhereConditions.Count == 0)
				{
					// The first fragment that renders always opens the group, whatever its Level;
					// a NOT condition on it negates the group.
					if (string.Equals(tmpSearchEntry.Condition, "NOT", StringComparison.OrdinalIgnoreCase))
						renderText = " NOT (" + renderText;
					else
						renderText = " (" + renderText;
				}
				else if (tmpSearchEntry.Level == 0)
				{
					// NOT cannot stand alone between groups, so it becomes "AND NOT": for example,
					// "... ) AND NOT ( C".
					string strCondition = GetConditionOperator(tmpSearchEntry.Condition);
					if (!string.Equals(strCondition, "NOT", StringComparison.OrdinalIgnoreCase))
						renderText = " ) " + strCondition + " ( " + renderText;
					else
						renderText = " ) AND " + strCondition + " ( " + renderText;
				}
				else if (tmpSearchEntry.Level == 1)
				{
					// Inside a group, NOT likewise becomes " AND NOT" before the fragment.
					string strCondition = GetConditionOperator(tmpSearchEntry.Condition);
					if (string.Equals(strCondition, "NOT", StringComparison.OrdinalIgnoreCase))
						strCondition = " AND " + strCondition;
					renderText = strCondition + renderText;
				}


				//render semi sql clause ("WHERE" statement body)
				if (!string.IsNullOrEmpty(renderText) && !string.IsNullOrEmpty(renderText.Trim()))
				{
					m_lstGeneratedWhereConditions.Add(renderText);
				}
			}
		}
		
		/// <summary>
		/// Validates only; it returns the original casing unchanged, and null or empty input passes
		/// through as is.
		/// </summary>
		private static string GetConditionOperator(string strCondition)
		{
			if (string.IsNullOrEmpty(strCondition))
				return strCondition;
			switch (strCondition.ToUpperInvariant())
			{
				case "AND":
				case "OR":
				case "NOT":
					return strCondition;
				default:
					throw new BrireRenException(string.Format("Can not recognize condition '{0}'", strCondition));
			}
		}

		/// <summary>
		/// GetDefinedSearchField throws for an unknown SearchOn, so an unknown name fails the whole
		/// search.
		/// </summary>
		private string ResolveSearchEntry(SearchEntry se)
		{
			DBField dbf = GetDefinedSearchField(se.SearchOn);
			if (dbf.FieldDataType == FieldType.Association || dbf.FieldDataType == FieldType.Custom)
			{
				//relationship and custom fields must be handled on inherited class
				return string.Empty;
			}
			return PrepareWhereConditionString(se, dbf);
		}

		/// <summary>
		/// Maps criteria text, in any case, to an SQL operator plus wildcard prefix and suffix;
		/// negated criteria join split values with AND, and the others join them with OR.
		/// </summary>
		protected string PrepareWhereConditionString(SearchEntry se,DBField df)
		{
			string strConditionString = "";
			switch (se.Criteria.ToLower())
			{		
				case "like":
					strConditionString = GetConditionString(se,df,"LIKE","","","OR");
					break;
					
				case "not like":
					strConditionString = GetConditionString(se,df,"NOT LIKE","","","AND");
					break;

				case "contains":
					strConditionString = GetConditionString(se,df,"LIKE","%","%","OR");
					break;

				case "does not contain":
					strConditionString = GetConditionString(se,df,"NOT LIKE","%","%","AND");
					break;

				case "starts with":
					strConditionString = GetConditionString(se,df,"LIKE","","%","OR");
					break;

				case "ends with":
					strConditionString = GetConditionString(se,df,"LIKE","%","","OR");
					break;

				case "equals":
					strConditionString = GetConditionString(se,df,"=","","","OR");
					break;

				case "not equal to":
					strConditionString = GetConditionString(se,df,"<>","","","AND");
					break;

				case "greater than":
					strConditionString = GetConditionString(se,df,">","","","OR");
					break;

				case "less than":
					strConditionString = GetConditionString(se,df,"<","","","OR");
					break;

				case "is null":
					// The null checks ignore Value entirely and add no parameter.
					strConditionString = "(" + df.DatabaseFieldName + "  is null)" ;
					break;

				case "not null":
					strConditionString = "(" + df.DatabaseFieldName + "  is not null)" ;
					break;

				default:
					throw new BrireRenException(string.Format("Can not recognize criteria '{0}'", se.Criteria)); 
			}
			return strConditionString;
		}

		protected string GetConditionString(SearchEntry se,DBField df, string strCriteria, string strValuePrefix, string strValuePostfix, string strValueSeparationJoinType)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("(");

			if (strCriteria == null)
				throw new BrireRenNullReferenceException("Search criteria was null");
			if (se == null)
				throw new BrireRenNullReferenceException();
			strCriteria = strCriteria.ToUpper();
			if (m_bEnableValueSeparation)
			{
				// Example: Value "a, b" with separator "," and "contains" gives parameters "%a%"
				// and "%b%" and "( f LIKE @P0  OR  f LIKE @P1 )"; values keep their case on this
				// path.
				string[] strValues = se.Value.Split(m_strValueSeparatorChar.ToCharArray());
				for (int index = 0; index < strValues.Length; index++)
				{
					string strSearchValue = string.Format("{0}{1}{2}",strValuePrefix,strValues[index].Trim(),strValuePostfix);
					// The post-increment gives each placeholder a number no other placeholder in
					// this query uses.
					string strCommandParameter = string.Format("@CommandParameter{0}",Convert.ToString(m_iCommandParameterIndex++));
					m_nvcParameters.Add(strCommandParameter,strSearchValue);
					sb.AppendFormat(" {0} {1} {2} ",df.DatabaseFieldName,strCriteria,strCommandParameter);
					
					if(index!=strValues.Length-1)
					{
						sb.AppendFormat(" {0} ",strValueSeparationJoinType);
					}
				}
			}
			else
			{
				string strSearchValue = se.Value;
				string strDatabaseFieldName = df.DatabaseFieldName;
				
				// Also matches "NOT LIKE"; both sides are lower-cased so LIKE matching ignores
				// case.
				if (strCriteria.Contains("LIKE"))
				{
					strSearchValue = se.Value.ToLower(); 
					strDatabaseFieldName = string.Format("LOWER({0})", df.DatabaseFieldName);
				}

				string strSearchParameterValue = string.Format("{0}{1}{2}",strValuePrefix,strSearchValue,strValuePostfix);
				string strCommandParameter = string.Format("@CommandParameter{0}",Convert.ToString(m_iCommandParameterIndex++));
				m_nvcParameters.Add(strCommandParameter,strSearchParameterValue);

				// With CaseSensitive 1 both sides are wrapped in UPPER(), on top of any LOWER()
				// added above.
				if (se.CaseSensitive == 1)
				{
					sb.AppendFormat(" UPPER({0}) {1} UPPER({2}) ", strDatabaseFieldName, strCriteria, strCommandParameter);
				}
				else
				{
					sb.AppendFormat(" {0} {1} {2} ",strDatabaseFieldName,strCriteria,strCommandParameter);
				}
			}
			sb.Append(")");
			return sb.ToString();
		}

		/// <summary>
		/// Assembles pre-SQL, SELECT DISTINCT [TOP n], FROM with joins, the WHERE chain, ORDER BY
		/// and post-SQL, in that order.
		/// </summary>
		private string GetSearchQuery()
		{
			StringBuilder sb = new StringBuilder();
            // Memberships are joined with commas into one @TrusteeMemberships parameter and handed
            // to the scope function in the WHERE clause.
            string[] currentMemberships = SecurityTrusteeManager.GetCurrentUserMemberships(false);
            sb.Append(this.FillPreSelectSQL());
            
			//SELECT clause
			sb.AppendFormat(
				@" 
                                       SELECT DISTINCT ");
			
			if(m_iResultRowsCount>0)
			{
				sb.AppendFormat(" TOP {0} ", m_iResultRowsCount.ToString());
			}
			for (int i = 0; i < m_lstSelectFields.Count; i++)
			{
				DBField dbf  = m_lstSelectFields[i];
				sb.AppendFormat(" {0} ",dbf.DatabaseFieldName);

				// A non-blank DisplayName becomes a quoted column alias, which is the column name
				// in the returned DataTable.
				if (!string.IsNullOrEmpty(dbf.DisplayName) && !string.IsNullOrEmpty(dbf.DisplayName.Trim()))
				{
					sb.AppendFormat(" AS \"{0}\" ",dbf.DisplayName);
				}
				if (i != m_lstSelectFields.Count-1)
				{
					sb.Append(",");
				}
			}
			
			//FROM clause
			sb.Append(" FROM ");
			sb.AppendFormat(" {0} ",MainTable.DatabaseTableName);
			if(!string.IsNullOrEmpty(MainTable.AliasName) && !string.IsNullOrEmpty(MainTable.AliasName.Trim()))
			{
				sb.AppendFormat(" AS \"{0}\" ", MainTable.AliasName);
			}
			
			// The first pass emits tables that have a join condition as "JoinType table AS alias
			// ON condition", directly after the main table.
			for (int i = 0; i < m_lstFromTables.Count; i++)
			{
				DBTable fromTable = m_lstFromTables[i];
				if (!string.IsNullOrEmpty(fromTable.JoinCondition) && !string.IsNullOrEmpty(fromTable.JoinCondition.Trim()))
				{
					sb.AppendFormat(" {0} {1}", fromTable.JoinType, fromTable.DatabaseTableName);
					if(!string.IsNullOrEmpty(fromTable.AliasName) && !string.IsNullOrEmpty(fromTable.AliasName.Trim()))
					{
						sb.AppendFormat(" AS \"{0}\" ", fromTable.AliasName);
					}	
					sb.AppendFormat(" ON {0} ", fromTable.JoinCondition);
				}
			}
			// The second pass appends tables without a join condition as comma-separated FROM
			// entries after all joins.
			for (int i = 0; i < m_lstFromTables.Count; i++)
			{
				DBTable fromTable = m_lstFromTables[i];
				if (string.IsNullOrEmpty(fromTable.JoinCondition) || string.IsNullOrEmpty(fromTable.JoinCondition.Trim()))
				{
					sb.AppendFormat(" , {0} ", fromTable.DatabaseTableName);
					if(!string.IsNullOrEmpty(fromTable.AliasName) && !string.IsNullOrEmpty(fromTable.AliasName.Trim()))
					{
						sb.AppendFormat(" AS \"{0}\" ", fromTable.AliasName);
					}
				}
			}
			
			//WHERE caluse
			sb.Append(" WHERE ");
            // The scope filter references alias "sm", so every engine must include a table with
            // that alias; both subclasses here join ScopeMembership as sm.
            m_nvcParameters.Add("@TrusteeMemberships", string.Join(",", currentMemberships));
            sb.Append("sm.ScopeCollectionGuid IN (SELECT ScopeCollectionGuid FROM dbo.fnGetTrusteeScopeCollections(@TrusteeMemberships)) AND");


            // Derived class conditions

			sb.Append(" ( 1=1 ");
			
			//The main Where Clause
			for (int i = 0; i < m_lstDerivedClassWhereConditions.Count; i++)
			{
				// The leading "1=1" lets each condition be prefixed with AND, and an empty list
				// still leaves a valid "( 1=1 )" group.
				string strCondition = m_lstDerivedClassWhereConditions[i];
				sb.AppendFormat(" AND {0} ", strCondition);
			}
						
			sb.Append(" ) ");
			
			sb.Append(" AND ");
			
			// User defined conditions

			sb.Append(" ( 1=1 ");
			
			//The user defined whereclause attachments
			for (int i = 0; i < m_lstUserWhereConditions.Count; i++)
			{
				string strCondition = m_lstUserWhereConditions[i];
				sb.AppendFormat(" AND {0} ", strCondition);
			}
						
			sb.Append(" ) ");
			
			
			
			// Generated conditions
			
			if (m_lstGeneratedWhereConditions.Count > 0)
			{
				// This outer "(" plus the group opened by the first fragment are both closed by
				// the " ))" below.
				sb.Append(" AND (");
				//The main Where Clause
				for (int i = 0; i < m_lstGeneratedWhereConditions.Count; i++)
				{
					string strCondition = m_lstGeneratedWhereConditions[i];
					sb.AppendFormat(" {0} ", strCondition);
				}
				sb.Append(" )) ");
			}

			//ORDERBY clause
			if (m_lstOrderByFields.Count > 0)
			{
				// Entries are written verbatim, so each may carry its own ASC or DESC.
				sb.Append(" ORDER BY ");
				for (int i = 0; i < m_lstOrderByFields.Count; i++)
				{
					string strOrderField  = m_lstOrderByFields[i];
					sb.AppendFormat(" {0} ",strOrderField);
					if (i != m_lstOrderByFields.Count-1)
					{
						sb.Append(",");
					}
				}
			}
			sb.Append(this.FillPostSelectSQL());
			return sb.ToString();
		}
		
		
		/// <summary>
		/// Matches on DisplayName, ignoring case, and returns a copy holding only the name,
		/// database field and type; it throws if no field matches.
		/// </summary>
		protected DBField GetDefinedSearchField(string strFieldDisplayName)
		{
			//Find the searchfield
			bool bSearchFieldExists = false;
			DBField dbf;
			dbf = new DBField();
			for (int i = 0; i < m_lstSearchFields.Count; i++)
			{
				if (m_lstSearchFields[i].DisplayName.ToLower() == strFieldDisplayName.ToLower())
				{
					dbf.DisplayName= m_lstSearchFields[i].DisplayName;
					dbf.DatabaseFieldName = m_lstSearchFields[i].DatabaseFieldName;
					dbf.FieldDataType = m_lstSearchFields[i].FieldDataType;
					bSearchFieldExists = true;
					break;
				}
			}
			
			if (!bSearchFieldExists)
			{
				throw new BrireRenException(string.Format("Invalid search field '{0}'", strFieldDisplayName));
			}
			return dbf;
		}
		
		protected void CheckAndAppendSelectList(DBField oDBField)
		{
			bool isTableNameCorrect = false;
			// SubQuery fields and fields with no "table." prefix are accepted without checking.
			if(oDBField.FieldDataType!= FieldType.SubQuery &&
			   oDBField.DatabaseFieldName.IndexOf(".", StringComparison.Ordinal) > 0 )
			{
				string tableName = oDBField.DatabaseFieldName.Substring(0, oDBField.DatabaseFieldName.IndexOf(".", StringComparison.Ordinal));
				string tableAlias = tableName.Trim(new char[]{'[',']'});
				// The main table matches by name or by alias with brackets stripped; joined tables
				// match by name or alias as written.
				if( MainTable.DatabaseTableName.ToLower() == tableName.ToLower() ||
				   (MainTable.AliasName != null && MainTable.AliasName.ToLower() == tableAlias.ToLower())
				  )
				{
					isTableNameCorrect = true;
				}
				else
				{
					for(int i=0;i<m_lstFromTables.Count;i++)
					{
						DBTable fromTable = m_lstFromTables[i];
						if(fromTable.DatabaseTableName.ToLower() == tableName.ToLower() ||
						   (fromTable.AliasName != null && fromTable.AliasName.ToLower() == tableName.ToLower()) )
						{
							isTableNameCorrect = true;
							break;
						}
					}
				}
			}
			else
			{
				isTableNameCorrect = true;
			}
			if(isTableNameCorrect)
			{
				m_lstSelectFields.Add(oDBField);
			}else
			{
				// An unknown prefix throws, so a subclass whose field names a table it never added
				// fails during LoadDefaults.
				throw new BrireRenException(string.Format("Invalid field name '{0}'", oDBField.DisplayName));
			}
		}

		/// <summary>
		/// This function searches for software resources using default fields.
		/// </summary>
		/// <param name="strGuid">Guid value</param>
		/// <param name="strName">Name value</param>
		/// <param name="strDescription">Description value</param>
		/// <returns>Returns search results as a dataset</returns>
		public DataSet SearchSoftwareResources(string strGuid, string strName, string strDescription)
		{
			//Validate parameters
			if (string.IsNullOrEmpty(strGuid))
			{
				strGuid = string.Empty;
			}

			if (string.IsNullOrEmpty(strName))
			{
				strName = string.Empty;
			}

			if (string.IsNullOrEmpty(strDescription))
			{
				strDescription = string.Empty;
			}

			EventLog.ReportInfo(string.Format("Calling Software Resource Search engine. strGuid={0} strName={1} strDescription={2}", strGuid, strName, strDescription), "Brareza.SoftwareManagement.SearchEngine::SearchSoftwareResources()");

			//Create XMLDocument
			XmlDocument tmpDocument = null;
			// When all three strings are blank the document stays null, so no generated conditions
			// are added.
			if (!(string.IsNullOrEmpty(strGuid.Trim()) && string.IsNullOrEmpty(strName.Trim()) && string.IsNullOrEmpty(strDescription.Trim())))
			{
				SearchEngineXmlUtil tmpXml = new SearchEngineXmlUtil();
				if (!string.IsNullOrEmpty(strGuid.Trim()))
				{
					// Each entry uses plain LIKE with no added wildcards, condition AND and level
					// 1, so the entries chain inside a single group.
					tmpXml.AddSearchEntryToXml("Guid","LIKE",strGuid);
				}
				if (!string.IsNullOrEmpty(strName.Trim()))
				{
					tmpXml.AddSearchEntryToXml("Name","LIKE",strName);	
				}
				
				if (!string.IsNullOrEmpty(strDescription.Trim()))
				{
					tmpXml.AddSearchEntryToXml("Description","LIKE",strDescription);	
				}

				tmpDocument = tmpXml.GetXmlDocument();
			}
			return this.SearchSoftwareResources(tmpDocument);
		}	
		#endregion
	}	
}
