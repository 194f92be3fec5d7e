/*
 * Lets a parameter or return value name the type that merges its per-batch values, and reads that
 * type back from a reflected parameter.
 */
using System;
using System.Reflection;

namespace Brareza.Database.DataAccessLayer.Attributes
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = false)]
    public class BatchCombinerAttribute : Attribute
    {
        private readonly Type combinerType;

        public BatchCombinerAttribute(Type combinerType)
        {
            this.combinerType = combinerType;
        }

        public Type CombinerType
        {
            get
            {
                return combinerType;
            }
        }

        /// <summary>
        /// Returns the combiner type declared on the parameter, or null when none is declared; a
        /// null parameter throws ArgumentNullException.
        /// </summary>
        public static Type GetBatchCombinerType(ParameterInfo parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter", "Parameter must not be null.");

            object[] attributes = parameter.GetCustomAttributes(typeof(BatchCombinerAttribute), true);
            if (attributes != null && attributes.Length > 0)
            {
                // AllowMultiple is false, so at most one attribute can be found and the first one
                // is taken.
                BatchCombinerAttribute combiner = (BatchCombinerAttribute)attributes[0];
                return combiner.CombinerType;
            }
            else
                return null;
        }
    }
}
