using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
    /// <summary>
    /// The position of a procedure parameter in the call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class ParamNumberAttribute : Attribute
    {
        private int m_id;

        public int Id
        {
            get { return m_id; }
        }

        public ParamNumberAttribute(int id)
        {
            m_id = id;
        }
    }
}
