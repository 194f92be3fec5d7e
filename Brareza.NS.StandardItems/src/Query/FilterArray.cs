/*
 * Specialises ParameterArray for filters that are written into the SQL text instead of being bound
 * as SqlParameters. Several FilterParameters may share a name. For each name, the enabled ones are
 * applied in order, joined by Connector, and then the placeholder is stripped.
 * GenerateCollectionBuilderSql appends a marker and a clause of %name% placeholders.
 * IsResourceTypeQuery recognises one fixed resource-type query, with or without such an appended
 * clause.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;

namespace Brareza.NS.StandardItems.Query
{
	[Serializable]
    [Obsolete("6.0 reporting will be removed at some future date.")]
    public class FilterArray : ParameterArray
	{
		public static readonly string CollectionMarker="/*collection builder filters*/";
		/// <summary>
		/// Index at which IsResourceTypeQuery expects the marker.
		/// </summary>
		public static readonly int CollectionMarkerPosition=172;

		protected string m_connector;

		public string Connector
		{
			get 
			{
				if (m_connector == null)
				{
					m_connector = " and ";
				}
				return m_connector;
			}
			set
			{
				if (value != null)
				{
					// Any value containing "or" in any case becomes " or  "; anything else becomes
					// " and ". E.g. "OR" gives or, "AND" gives and.
					m_connector = value.ToLower().IndexOf("or") == -1? " and ":" or  ";
				}
			}
		}

		StringDictionary m_filterOperators;
		public StringDictionary FilterOperators
		{
			get { return m_filterOperators;}
		}

		public FilterArray()
		{
			m_filterOperators = new StringDictionary();
		}

		public FilterArray(ICollection collection)
			: this()
		{
			m_parameters = new ArrayList(collection);
		}

		public override void AddParametersToCommand(SqlCommand command)
		{
			// Only substitutes into the text; no SqlParameters are added.
			command.CommandText = this.SubstituteValue(command.CommandText);
		}

		public string GenerateCollectionBuilderSql(string sql)
		{
			string retVal = sql;

			string CollBuilderConnector = " and ";
			if (this.Count > 0) 
			{
				StringBuilder filtersClause = new StringBuilder();
				bool first = true;
				foreach (FilterParameter fp in this)
				{
					if (!first) 
					{
						filtersClause.Append(this.Connector);
					}
					first = false;
					string filterString = String.Format(" %{0}% ",fp.Name);
					filtersClause.Append(filterString);
				}
				retVal = String.Format("{0} {1} {2} ( {3} )",retVal, CollectionMarker, CollBuilderConnector,filtersClause.ToString());
			}
			return retVal;

		}

		public static bool IsResourceTypeQuery(string customQuery)
		{
			bool IsResourceTypeQuery = false;
			if (customQuery != null && customQuery.Length > 0)
			{
				// Keeps the first 171 characters, which also drops the space that
				// GenerateCollectionBuilderSql puts before the marker.
				if (customQuery.IndexOf(CollectionMarker) == CollectionMarkerPosition)
				{
					customQuery = customQuery.Substring(0, CollectionMarkerPosition-1);
				}
				// The pattern must match the whole text; \S{36} takes any 36 non-space characters,
				// the length of a hyphenated Guid.
				string pattern = @"^select Guid from vResource where ResourceTypeGuid in \(select ResourceTypeGuid from ResourceTypeHierarchy where BaseResourceTypeGuid='\S{36}'\)$";
				Regex pat = new Regex(pattern);
				IsResourceTypeQuery = pat.IsMatch(customQuery);
			}
			return IsResourceTypeQuery;
		}

		/// <summary>
		/// Empty on purpose relative to the base, which would remove a same-named parameter; here
		/// duplicates are kept.
		/// </summary>
		protected override void OnPreAdd(Parameter d)
		{

		}


		public override string SubstituteValue(string input)
		{
			// Names are collected once each in first-seen order, so each name is processed by
			// SubstituteFilter only once.
			StringCollection filterNames = new StringCollection();
			// Add a string collection with all the unique filter names
			foreach (FilterParameter fp in this)
			{
				if (!filterNames.Contains(fp.Name))
				{
					filterNames.Add(fp.Name);
				}
			}
			// Substitute in the filter values
			foreach (string s in filterNames)
			{
				input = this.SubstituteFilter(input, s);
			}
			return input;
		}
		private string SubstituteFilter(string input, string filterName)
		{
			bool first = true;
			string connector = this.Connector;
			foreach (FilterParameter p in this)
			{
				// Disabled filters and other names are skipped. The first match substitutes
				// plainly, and later ones are joined with the connector.
				if (p.Name != filterName || !p.Enabled)
					continue;

				if (first)
				{
					input = p.SubstituteValue(input);
					first = false;
				}
				else
				{
					input = p.SubstituteValue(input, connector);
				}
			}
			// The lookup returns the first parameter with this name, even a disabled one, and its
			// Strip runs once after all substitutions.
			input = ((FilterParameter)this[filterName]).Strip(input);

			return input;
		}
	}
}
