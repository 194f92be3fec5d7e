using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
    /// <summary>
    /// Applies to a method and is not inherited by overrides.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class CallingConventionByParamsAttribute : Attribute
    {
        // Max number of params allowed to pass to the underlying method.  Value of -1 is default and represets infinite number of allowable params.
        private int m_maxParams;

        public int MaxParams
        {
            get { return m_maxParams; }
        }

        /// <summary>
        /// Unreachable from outside the class, so every use of the attribute must state a limit
        /// explicitly.
        /// </summary>
        private CallingConventionByParamsAttribute()        // Made private because you need to supply a value for MaxParams
            : this(-1)      // set default to be unlimited params.
        { }

        public CallingConventionByParamsAttribute(int maxParams)
        {
            m_maxParams = maxParams;
        }

    }
}
