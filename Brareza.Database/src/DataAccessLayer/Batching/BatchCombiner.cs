/*
 * Merges results from several batches into one value. A combiner supplies a starting value and
 * folds pairs of values together. It can report Completed to signal that further values need not
 * be combined. Typed subclasses unbox the object values and delegate to a strongly typed Combine.
 * GetDefaultBatchCombiner picks a combiner type for a given parameter type.
 */
using System;
using System.Collections.Generic;

namespace Brareza.Database.DataAccessLayer.Batching
{
    public abstract class BatchCombiner : IBatchCombiner
    {
        /// <summary>
        /// Stays false until a subclass calls SetCompleted.
        /// </summary>
        private bool completed;

        public abstract object GetInitialValue();
        public abstract object Combine(object o1, object o2);
        protected virtual void SetCompleted(bool value) { completed = value; }
        public virtual bool Completed { get { return completed; } }

        public static Type GetDefaultBatchCombiner(Type parameterType)
        {
            if (parameterType == null)
                throw new ArgumentNullException("parameterType", "Parameter type must not be null.");
            if (parameterType == typeof(bool))
                return typeof(AndBooleanBatchCombiner);
            else if (parameterType == typeof(int))
                return typeof(AdditionInt32BatchCombiner);
            else if (parameterType == typeof(string))
                return typeof(CsvStringBatchCombiner);
            else if (parameterType.IsGenericType && parameterType.GetGenericTypeDefinition() == typeof(List<>))
                return typeof(ListBatchCombiner<>).MakeGenericType(parameterType.GetGenericArguments()[0]);

            // Any other type, including nullable and enum types, has no default and yields null.
            return null;
        }
    }

    public abstract class Int32BatchCombiner : BatchCombiner
    {
        public abstract int Combine(int o1, int o2);

        public override object GetInitialValue()
        {
            return 0;
        }

        /// <summary>
        /// Sealed, so the object overload always unboxes to int; a null or non-int argument throws
        /// at the cast.
        /// </summary>
        public sealed override object Combine(object o1, object o2)
        {
            return Combine((int) o1, (int) o2);
        }
    }

    public class AdditionInt32BatchCombiner : Int32BatchCombiner
    {
        public override int Combine(int o1, int o2)
        {
            return o1 + o2;
        }
    }

    public abstract class BooleanBatchCombiner : BatchCombiner
    {
        public abstract bool Combine(bool o1, bool o2);

        public override object GetInitialValue()
        {
            return false;
        }

        public sealed override object Combine(object o1, object o2)
        {
            return Combine((bool) o1, (bool) o2);
        }
    }
}
