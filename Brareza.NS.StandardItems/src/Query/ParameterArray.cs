/*
 * Keeps an ordered collection of Parameter objects: a local list plus an optional chained global
 * array. Indexing, Count, by-name lookup and enumeration cover locals first, then globals. Add,
 * Delete, RemoveAt and IndexOf act only on locals. Each change re-links dependencies between
 * parameters and copies the ContainedWithinCollection flag to QueryParameters.
 * AddParametersToCommand binds non-substituted parameters as @paramN SqlParameters and writes the
 * substituted ones straight into the command text.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Text;

namespace Brareza.NS.StandardItems.Query
{
	[Serializable]
    [Obsolete("6.0 reporting will be removed at some future date.")]
    public class ParameterArray : ICollection
	{
		protected ArrayList m_parameters;

		protected ParameterArray m_globalParameters;
		public ParameterArray GlobalParameters
		{
			get { return m_globalParameters; }
			// Rebuilds all dependency links and re-applies the flag, which also reaches
			// QueryParameters in the new globals.
			set 
			{
				m_globalParameters = value;
				UpdateParameterDependencies();
				UpdateContainedWithinCollection();
			}
		}

		private bool m_CollectionParameters=false;
		public bool ContainedWithinCollection
		{
			get
			{
				return m_CollectionParameters;
			}
			set
			{
				m_CollectionParameters=value;
				UpdateContainedWithinCollection();
			}
		}

		private void UpdateContainedWithinCollection()
		{
			// Enumerates locals and globals alike.
			foreach(Parameter p in this)
			{
				if (p is QueryParameter)
				{
					((QueryParameter)p).ContainedWithinCollection=m_CollectionParameters;
				}
			}
		}

		public ArrayList LocalParameters
		{
			get { return m_parameters; }
			// Rebuilds dependencies but does not push the collection flag to the new list.
			set 
			{
				m_parameters = value;
				UpdateParameterDependencies();
			}
		}

		public ParameterArray()
		{
			m_parameters = new ArrayList();
		}

		public ParameterArray(ICollection collection)
		{
			m_parameters = new ArrayList(collection);
		}

		public void SetServerVariables(NameValueCollection ServerVariables)
		{
			foreach (Parameter p in this)
			{
				if (p is HTTPVariableParameter)
				{
					((HTTPVariableParameter)p).SetServerVariables(ServerVariables);
				}	
			}
		}

		protected virtual void OnPreAdd(Parameter d)
		{
			// The lookup spans globals, but only a local duplicate is deleted. A new local then
			// shadows a same-named global in by-name lookups, since locals come first.
			Parameter p = this[d.Name];
			if (p != null)
			{
				if (m_parameters.IndexOf(p)!=-1)
					this.Delete(p.Name);
			}
		}

		public void Add(Parameter d)
		{
			OnPreAdd(d);
			m_parameters.Add(d);
			// Links the new parameter with every other local in both directions.
			UpdateParameterDependencies(d);

			if (d is QueryParameter)
			{
				((QueryParameter)d).ContainedWithinCollection=this.m_CollectionParameters;
			}
		}

		public void Delete(String name)
		{
			// For an unknown name IndexOf gives -1, and RemoveAt then throws.
			int i = this.IndexOf(name);
			this.RemoveAt(i);
		}

		public void RemoveAt(int index)
		{
			Parameter p = (Parameter)m_parameters[index];
			if (p != null)
				RemoveParameterDependencies(p);

			m_parameters.RemoveAt(index);
		}


		/// <summary>
		/// Dependency links held by the removed parameters are left as they are.
		/// </summary>
		public void Clear()
		{
			m_parameters.Clear();
		}

		public Parameter this[int index]
		{
			get
			{
				// Indexes past the locals map into globals, e.g. with 3 locals index 4 reads
				// global 1.
				if (index < m_parameters.Count)
					return (Parameter)m_parameters[index];

				return m_globalParameters[index - m_parameters.Count];
			}
			set
			{
				if (value == null)
					throw new ApplicationException("Attempt to store a null into ParameterArray.");

				if (value is QueryParameter)
				{
					((QueryParameter)value).ContainedWithinCollection=this.m_CollectionParameters;
				}

				if (index < m_parameters.Count)
				{
					Parameter p = (Parameter)m_parameters[index];
					// Dependencies are swapped only when replacing a non-null local; a global slot
					// is delegated to the global array.
					if (p != null)
					{
						RemoveParameterDependencies(p);
						UpdateParameterDependencies(value);
					}

					m_parameters[index] = value;
				}
				else
				{
					m_globalParameters[index - m_parameters.Count] = value;
				}
			}
		}

		public Parameter this[String index] 
		{
			// Returns the first match, locals first, or null when absent.
			get { return GetParametersByName(index); }
		}

		public int IndexOf(Parameter p)
		{
			for (int pos = 0; pos < this.m_parameters.Count; pos++)
				if ( m_parameters[pos] == p )
				{
					return pos;
				}
			return -1;
		}

		/// <summary>
		/// Only locals are searched, so a global parameter's name gives -1.
		/// </summary>
		public int IndexOf(String s)
		{
			for (int pos = 0; pos < this.m_parameters.Count; pos++)
				if ( ((Parameter)m_parameters[pos]).Name == s )
				{
					return pos;
				}
			return -1;
		}

		public Parameter GetParametersByName(String name)
		{
			foreach (Parameter p in this)
			{
				if (p.Name == name)
					return p;
			}
			return null;
		}


		public int Count 
		{ 
			get { return m_parameters.Count + ( m_globalParameters != null ? m_globalParameters.Count : 0); }
		}

		public IEnumerator GetEnumerator()
		{
			return new Enumerator(m_parameters, m_globalParameters);
		}
		
		/// <summary>
		/// Walks locals then globals, reading globals through their own indexer, which chains on to
		/// further globals. A shared empty array stands in when there are none.
		/// </summary>
		public class Enumerator: IEnumerator
		{
			public Enumerator(ArrayList locals, ParameterArray globals)
			{
				myLocals = locals;
				if (globals != null)
					myGlobals = globals;
				else
					myGlobals = emptyParameters;
				Reset();
			}
			
			public object Current 
			{
				get { return current; }
			}

			private void GetCurrent()
			{
				if (index < myLocals.Count)
					current = myLocals[index];
				else
					current = myGlobals[index - myLocals.Count];
			}
			
			public bool MoveNext()
			{
				index++;
				// The total is recomputed on each call, so items added during enumeration change
				// where it ends.
				if (index >= myLocals.Count + myGlobals.Count)
				{
					return false;
				}
				GetCurrent();
				return true;
			}
			
			public void Reset()
			{
				index = -1;
				current = null;
			}

			int index;
			ParameterArray myGlobals;
			ArrayList myLocals;
			object current;
			static ParameterArray emptyParameters = new ParameterArray();
		}

		public bool IsFilled
		{
			get
			{
				// True for an empty collection.
				foreach (Parameter p in this)
				{
					if (!p.IsFilled)
						return false;
				}
				return true;
			}
		}

		public bool IsValid
		{
			get
			{
				// True for an empty collection.
				foreach (Parameter p in this)
				{
					if (!p.IsValid)
						return false;
				}
				return true;
			}
		}

		public bool IsPromptable
		{
			get
			{
				// False for an empty collection; true as soon as any parameter asks to be
				// prompted.
				foreach (Parameter p in this)
				{
					IPromptableParameter pp = p as IPromptableParameter;
					if (pp != null && pp.Prompt)
						return true;
				}
				return false;
			}
		}

		public void RunQueries()
		{
			foreach (Parameter p in this)
			{
				if (p is QueryParameter)
				{
					((QueryParameter)p).ContainedWithinCollection=this.ContainedWithinCollection;
					// Only QueryParameters not yet filled are run, after the flag is applied.
					if (!((QueryParameter)p).IsFilled)
						((QueryParameter)p).Run();
				}
			}
		}

		public virtual void AddParametersToCommand(SqlCommand command)
		{
			// Names are numbered from 1 in enumeration order, giving @param1, @param2, and so on.
			int commandCounter = 1;

			ArrayList nonSubstitutedParams = new ArrayList();
			ArrayList substitutedParams = new ArrayList();
			
			// Splitting first means all binding is done before textual substitution alters the
			// command text.
			foreach (Parameter p in this)
			{
				if (p.IsSubstituted)
					substitutedParams.Add(p);
				else
					nonSubstitutedParams.Add(p);
			}

			foreach (Parameter p in nonSubstitutedParams)
			{
				this.AddParameterToCommand(p, command, ref commandCounter);
			}

			command.CommandText = this.SubstituteSelectedParams(substitutedParams, command.CommandText);
		}


		private void AddParameterToCommand(Parameter p, SqlCommand command, ref int commandCounter)
		{
			if (p is QueryParameter)
			{
				QueryParameter qp = (QueryParameter)p;
				if (qp.HaveRunQuery == false)
					qp.Run();
			}

			// Get the parameter name
			// Repalce the occurances of the parameter in the command text with the parameter name
			// Create a SQL Parameter object with the parameter name above.
			String proposedName = "@param" + commandCounter ++;
			// The quoted form is replaced next, so a placeholder written inside quotes becomes a
			// bare parameter reference instead of a string literal. E.g. 'X' with X as the
			// SubstituteName becomes '@param1' and then @param1.
			String proposedNameWithQuotes = String.Format("'{0}'", proposedName);
			command.CommandText = command.CommandText.Replace(p.SubstituteName,proposedName);
			command.CommandText = command.CommandText.Replace(proposedNameWithQuotes,proposedName);
			command.Parameters.AddWithValue(proposedName, p.ValueAsSqlObject);

		}

		public virtual string SubstituteValue(string input)
		{
			// Locals are substituted first, then globals, recursing through any chain.
			input = SubstituteSelectedParams(m_parameters, input);
			if (m_globalParameters != null)
				input = m_globalParameters.SubstituteValue(input);
			return input;
		}
		private string SubstituteSelectedParams(ArrayList selectedParams, string input)
		{
			foreach (Parameter p in selectedParams)
			{
				input = p.SubstituteValue(input);
			}
			return input;
		}

		/// <summary>
		/// Globals are not iterated here; a global is linked only when passed in as depParam.
		/// </summary>
		protected void UpdateParameterDependencies(Parameter depParam)
		{
			foreach (Parameter p in m_parameters)
			{
				if (p != depParam)
				{
					p.UpdateParameterDependencies(depParam);
					depParam.UpdateParameterDependencies(p);
				}
			}
		}

		protected void UpdateParameterDependencies()
		{
			// Only locals are cleared; the globals' own links stay and get extended below.
			foreach (Parameter p in m_parameters)
				p.ClearParameterDependencies();
		
			foreach (Parameter p in m_parameters)
				UpdateParameterDependencies(p);

			if (m_globalParameters != null)
				foreach (Parameter p in m_globalParameters)
					UpdateParameterDependencies(p);
		}

		protected void RemoveParameterDependencies(Parameter depParam)
		{
			// One-way: the others forget depParam, while depParam's own links remain.
			foreach (Parameter p in m_parameters)
			{
				if (p != depParam)
				{
					p.RemoveParameterDependencies(depParam);
				}
			}
		}

		#region ICollection Members

		public void CopyTo(Array array, int index)
		{
			// Copies only the local parameters.
			m_parameters.CopyTo(array,index);
		}

		public bool IsSynchronized
		{
			get
			{
				return m_parameters.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return m_parameters.SyncRoot;
			}
		}

		#endregion

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			string divider = string.Empty;
			string val;
			foreach (Parameter p in this)
			{
				// Parameters with empty text are skipped and the rest are joined with "; ".
				val = p.ToQueryString(false);
				if (!string.IsNullOrEmpty(val))
				{
					sb.Append(divider);
					sb.Append(val);
					divider = "; ";
				}
			}
			return sb.ToString();
		}


		public string ToString(int maxLength, int maxParamStringLength, StringCollection ignoreList)
		{
			StringBuilder sb = new StringBuilder();
			string divider = string.Empty;
			string val;
			foreach (Parameter p in this)
			{
				if (!ignoreList.Contains(p.Name))
				{
					val = p.ToQueryString(false);
					if (!string.IsNullOrEmpty(val))
					{
						sb.Append(divider);
						// Long values are cut so that the result, including "...", is exactly the
						// limit. E.g. a limit of 10 on a 15-character value keeps 7 characters
						// plus "...". The total is capped the same way. ignoreList must not be
						// null.
						sb.Append(val.Length > maxParamStringLength ? val.Substring(0, maxParamStringLength-3)+"...": val);
						divider = "; ";
					}
				}
			}
			return sb.Length > maxLength ? sb.ToString(0, maxLength-3)+"..." : sb.ToString();
		}
	}
}
