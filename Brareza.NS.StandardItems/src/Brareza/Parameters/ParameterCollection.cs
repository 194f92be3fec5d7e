using System;
using System.Collections;
using System.Collections.Generic;

namespace Brareza.Parameters
{
	/// <summary>
	/// The parameters of a data source, found by name (case-insensitive), in the order added.
	/// </summary>
	[Serializable]
	public class ParameterCollection : IEnumerable<Parameter>
	{
		private readonly List<Parameter> m_parameters = new List<Parameter>();

		public int Count
		{
			get { return m_parameters.Count; }
		}

		public Parameter this[string name]
		{
			get { return m_parameters.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}

		public bool Contains(string name)
		{
			return this[name] != null;
		}

		/// <summary>
		/// Adds the parameter; one of the same name is replaced.
		/// </summary>
		public void Add(Parameter parameter)
		{
			Parameter existing = this[parameter.Name];
			if (existing != null)
				m_parameters.Remove(existing);
			m_parameters.Add(parameter);
		}

		public IEnumerator<Parameter> GetEnumerator()
		{
			return m_parameters.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
