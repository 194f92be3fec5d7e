using System;
using System.Data;
using System.Collections.Generic;

namespace Brareza.NS.StandardItems.SiteServer
{


	public class GridData
	{
		private DataTable _table;
		private Dictionary<string, string> _columnNames;
		private Dictionary<string, bool> _columnsVisible;
        private Dictionary<string, bool> _columnsSearchable;
		private bool _showBoolsAsCheckboxes = false;
		private string _dataKeyField = null;


        protected GridData()
		{
		}

		/// <summary>
		/// Wraps an existing table without copying it; later changes to the table show through this
		/// object.
		/// </summary>
		public GridData(DataTable table) 
		{
			_table = table;
		}


		public virtual DataTable GetGridData()
		{
			return _table;
		}

		/// <summary>
		/// Gets the DataTable backing this object. WARNING This is not a clone, so use care modifying values.
		/// </summary>
		public DataTable DataTable
		{
			get
			{
				// Lazy fill from the overridable GetGridData, so a subclass built with the
				// protected constructor supplies its table on first use. A null result is only
				// logged, and the next access calls GetGridData again.
				if (_table==null)
				{
					_table = GetGridData();
					if (_table == null)
						Brareza.NS.Logging.EventLog.ReportWarning("{0}.GetGridData() returned null DataTable", GetType().FullName);
				}
				return _table;
			}
		}


		/// <summary>
		/// Empty or null names map to "Data"; names with no localized entry come back unchanged.
		/// </summary>
		public virtual string GetLocalizedColumnName(string columnName)
		{
			//Gets the localized version of the column name
			if (string.IsNullOrEmpty(columnName))
				return "Data";
			else if (_columnNames == null)
				return columnName;
			else
			{
				string name;
				if (_columnNames.TryGetValue(columnName, out name))
					return name;
				else
					return columnName;
			}
		}

		public virtual void SetLocalizedColumnName(string columnName, string localizedColumnName)
		{
			if (columnName == null)
				throw new ArgumentNullException("columnName");
			if (localizedColumnName == null)
				throw new ArgumentNullException("localizedColumnName");

			if (_columnNames == null)
				_columnNames = new Dictionary<string, string>();

			_columnNames[columnName] = localizedColumnName;
		}

		/// <summary>
		/// Columns default to visible: a null or empty name, no settings, or an unset column all
		/// return true.
		/// </summary>
		public virtual bool GetColumnVisible(string columnName)
		{
			//Determines if a column is visible
			if (string.IsNullOrEmpty(columnName) || _columnsVisible == null)
				return true;
			else
			{
				bool vis;
				if (_columnsVisible.TryGetValue(columnName, out vis))
					return vis;
				else
					return true;
			}
		}

		/// <summary>
		/// A null columnName throws ArgumentNullException from the dictionary indexer.
		/// </summary>
		public virtual void SetColumnVisible(string columnName, bool visible)
		{
			//Determines if a column is visible

			if (_columnsVisible == null)
				_columnsVisible = new Dictionary<string, bool>();

			_columnsVisible[columnName] = visible;
		}

		public virtual bool ShowBoolsAsCheckboxes
		{
			get { return _showBoolsAsCheckboxes; }
			set { _showBoolsAsCheckboxes = value; }
		}

		public virtual string DataKeyField
		{
			get { return _dataKeyField; }
			set { _dataKeyField = value; }
		}

        /// <summary>
        /// An explicit setting wins. Otherwise a column is searchable only if it is visible,
        /// present in the table, and of a type IsSearchableByDefault accepts. A null or empty name
        /// is never searchable.
        /// </summary>
        public virtual bool GetColumnSearchable(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
                return false;
            else
            {
                if (_columnsSearchable != null)
                {
                    bool sear;
                    if (_columnsSearchable.TryGetValue(columnName, out sear))
                        return sear;
                }

                // If we don't know (no specific data was provided) then we go by visibility and datatype for reasonable defaults
                try
                {
                    // If this column is never visible, it won't be searchable
                    if (!GetColumnVisible(columnName))
                        return false;

                    // If can't find the table or the column then those columns obviously aren't searchable.
                    if (_table == null || !_table.Columns.Contains(columnName))
                        return false;

                    // This reads the _table field directly rather than the DataTable property, so
                    // a table not yet loaded through GetGridData counts as missing here.
                    Type dataType = _table.Columns[columnName].DataType;

                    return IsSearchableByDefault(dataType);
                }
                catch
                {
                    // If something went wrong just say it's not searchable
                    return false;
                }
            }
        }

        /// <summary>
        /// Determines if columns of the type given are searchable, unless overridden
        /// </summary>
        /// <param name="type">The Type to check</param>
        /// <returns>True if columns of this type should be seaarchable unless overridden</returns>
        private static bool IsSearchableByDefault(Type type)
        {
            return type == typeof(string);
        }


        /// <summary>
        /// The parameter called "visible" holds the searchable flag. A null columnName throws from
        /// the dictionary indexer.
        /// </summary>
        public virtual void SetColumnSearchable(string columnName, bool visible)
        {
            if (_columnsSearchable == null)
                _columnsSearchable = new Dictionary<string, bool>();

            _columnsSearchable[columnName] = visible;
        }
    }
}
