/*
 * Boolean OR combiners; the fast variant marks itself completed as soon as any combined result is
 * true.
 */
namespace Brareza.Database.DataAccessLayer.Batching
{
    public class OrBooleanBatchCombiner : BooleanBatchCombiner
    {
        public override object GetInitialValue()
        {
            return false;
        }

        public override bool Combine(bool o1, bool o2)
        {
            return o1 || o2;
        }
    }

    public class FastOrBooleanBatchCombiner : OrBooleanBatchCombiner
    {
        public override bool Combine(bool o1, bool o2)
        {
            bool result = base.Combine(o1, o2);
            // Once the result is true, OR can never become false again, so later values cannot
            // change the outcome.
            if (result)
                SetCompleted(true);
            return result;
        }
    }
}
