/*
 * Carries a guid collection of duplicates and a hashtable of named parameters as one argument
 * object; both start empty and non-null, but the setters accept any replacement, including null.
 */
using System.Collections;
using Brareza.Common;

namespace Brareza.NS.ItemManagement
{
    public class DuplicateItemArgs
    {
        private GuidCollection m_duplicates;
        private Hashtable m_parameters;

        public DuplicateItemArgs()
        {
            m_duplicates = new GuidCollection();
            m_parameters = new Hashtable();
        }

        public GuidCollection Duplicates
        {
            get { return m_duplicates; }
            set { m_duplicates = value; }
        }

        public Hashtable Parameters
        {
            get { return m_parameters; }
            set { m_parameters = value; }
        }
    }
}
