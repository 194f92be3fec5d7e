using System;
using System.Collections;
using System.Collections.Generic;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	/// <summary>
	/// Programs of a package being edited, found by their guid, in the order added.
	/// </summary>
	[Serializable]
	public class ProgramItemCollection : IEnumerable<ProgramItem>
	{
		private readonly List<ProgramItem> m_programs = new List<ProgramItem>();

		public int Count
		{
			get { return m_programs.Count; }
		}

		/// <summary>
		/// The program with this guid, or null; setting replaces it, or adds it when absent.
		/// </summary>
		public ProgramItem this[Guid programGuid]
		{
			get { return m_programs.Find(p => p.Guid == programGuid); }
			set
			{
				int index = m_programs.FindIndex(p => p.Guid == programGuid);
				if (index < 0)
					m_programs.Add(value);
				else
					m_programs[index] = value;
			}
		}

		public bool Contains(Guid programGuid)
		{
			return m_programs.Exists(p => p.Guid == programGuid);
		}

		public void Add(ProgramItem program)
		{
			m_programs.Add(program);
		}

		public void Remove(Guid programGuid)
		{
			m_programs.RemoveAll(p => p.Guid == programGuid);
		}

		public void Clear()
		{
			m_programs.Clear();
		}

		public ICollection<ProgramItem> Values
		{
			get { return m_programs.ToArray(); }
		}

		public IEnumerator<ProgramItem> GetEnumerator()
		{
			return m_programs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
