using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

using Brareza.DataSource;
using Brareza.DataSource.Exceptions;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.Parameters;

namespace Brareza.Reporting.DataSource
{
	/// <summary>
	/// Base of the report data sources: derived sources fill m_data in Run and RunSchema and
	/// read their inputs through GetCurrentParameterValue.
	/// </summary>
	[Serializable]
	public abstract class DataSource : IDataSource, IContainingItem
	{
		protected DataSet m_data;
		protected ParameterCollection m_parameters;
		protected bool m_hasData;
		protected bool m_isRunning;

		private readonly Hashtable m_parameterValues = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private List<string> m_scopingFields = new List<string>();
		private DateTime m_lastRunDateTime = DateTime.MinValue;

		[NonSerialized]
		private IItem m_containingItem;

		/// <summary>
		/// The item holding this data source.
		/// </summary>
		public IItem ContainingItem
		{
			get { return m_containingItem; }
			set { m_containingItem = value; }
		}

		public IDataSourceManagementItem ManagementItem
		{
			get { return m_containingItem as IDataSourceManagementItem; }
			set { m_containingItem = value as IItem; }
		}

		public virtual ParameterCollection Parameters
		{
			get
			{
				if (m_parameters == null)
					m_parameters = new ParameterCollection();
				return m_parameters;
			}
		}

		public IDictionary ParameterValues
		{
			get { return m_parameterValues; }
		}

		/// <summary>
		/// The result columns that hold the resource guids scoping filters the rows by.
		/// </summary>
		public virtual List<string> ScopingFields
		{
			get { return m_scopingFields; }
			set { m_scopingFields = value ?? new List<string>(); }
		}

		/// <summary>
		/// False when a required parameter has neither a given value nor a default.
		/// </summary>
		public virtual bool CanRun
		{
			get
			{
				foreach (Parameter parameter in Parameters)
					if (parameter.Required && !m_parameterValues.Contains(parameter.Name) && parameter.Value == null && parameter.DefaultValue == null)
						return false;
				return true;
			}
		}

		/// <summary>
		/// A test run uses each parameter's TestValue.
		/// </summary>
		public bool TestMode { get; set; }

		public bool LimitRowCount { get; set; }

		public DateTime LastRunDateTime
		{
			get { return m_lastRunDateTime; }
			protected set { m_lastRunDateTime = value; }
		}

		public bool HasResults
		{
			get { return m_data != null && m_data.Tables.Count > 0; }
		}

		public DataSet Results
		{
			get { return m_data; }
		}

		public abstract void Run();

		/// <summary>
		/// Fills the results with the result tables' columns only.
		/// </summary>
		public abstract void RunSchema();

		public abstract void ToXml(XmlTextWriter xmlBuilder, string nodeName);

		/// <summary>
		/// Reads what ToXml wrote; the base has nothing to read.
		/// </summary>
		public virtual void FromXml(XmlNode node)
		{
		}

		public virtual void Clear()
		{
			m_data = null;
			m_hasData = false;
			m_isRunning = false;
		}

		// Runs the SQL (or reads only its schema) into m_data; a failure ends in the data source's own exceptions.
		protected void Fill(string sql, bool schemaOnly, string what)
		{
			try
			{
				DataSet data = new DataSet();
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlDataAdapter adapter = new SqlDataAdapter((SqlCommand)context.CreateCommand(sql));
					if (schemaOnly)
						adapter.FillSchema(data, SchemaType.Source);
					else
						adapter.Fill(data);
				}
				m_data = data;
				m_hasData = !schemaOnly && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0;
			}
			catch (DataSourceException)
			{
				throw;
			}
			catch (Exception e)
			{
				if (schemaOnly)
					throw new DataSourceSchemaException("Failed to retrieve schema information of the " + what + ".", e);
				throw new DataSourceRunException("An error occurred attempting to run the " + what + ".", e);
			}
		}

		protected object GetCurrentParameterValue(string name)
		{
			return GetCurrentParameterValue(Parameters, ParameterValues, name, TestMode);
		}

		/// <summary>
		/// The value a parameter has for a run: the value given for the run, else its test value
		/// in a test run, else its own value, else its default.
		/// </summary>
		protected static object GetCurrentParameterValue(ParameterCollection parameters, IDictionary values, string name, bool testMode)
		{
			if (values != null && values.Contains(name))
				return values[name];
			Parameter parameter = parameters == null ? null : parameters[name];
			if (parameter == null)
				throw new DataSourceRunException("The data source has no parameter named '" + name + "'.");
			if (testMode)
				return parameter.TestValue;
			return parameter.Value ?? parameter.DefaultValue;
		}
	}
}
