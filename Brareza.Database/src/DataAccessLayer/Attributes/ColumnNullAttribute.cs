using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
    /// <summary>
    /// Gives the C# expression a field takes when its column is null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ColumnNullAttribute : Attribute
    {
        private string m_value;

        public string Value
        {
            get { return m_value; }
        }

        public ColumnNullAttribute(string value)
        {
            m_value = value;
        }
    }
}
