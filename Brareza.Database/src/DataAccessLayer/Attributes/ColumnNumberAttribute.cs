/*
 * Marks a property or field with a numeric column identifier, fixed at construction and read
 * through Id.
 */
using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ColumnNumberAttribute : Attribute
    {
        private int m_id;

        public int Id
        {
            get { return m_id; }
        }

        public ColumnNumberAttribute(int id)
        {
            m_id = id;
        }
    }
}
