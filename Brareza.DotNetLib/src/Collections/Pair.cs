using System;

namespace Brareza.DotNetLib.Collections
{
	/// <summary>
	/// An object containing 2 items all type-safe
	/// </summary>
	[Serializable]
	public class Pair<Type1, Type2>
	{
		protected Type1 m_first;
        protected Type2 m_second;

        /// <summary>
		/// Very simple property for Type1 (first)
		/// </summary>
		public Type1 First
		{
			get { return m_first; }
			set { m_first = value; }
		}

		/// <summary>
		/// Very simple property for Type2 (second)
		/// </summary>
        public Type2 Second
		{
			get { return m_second; }
			set { m_second = value; }
		}
		
        /// <summary>
        /// The values are held as given; reference types are not copied.
        /// </summary>
        public Pair(Type1 first, Type2 second)
		{
			m_first = first;
			m_second = second;
		}

		public Pair()
		{
		}
    }
}
