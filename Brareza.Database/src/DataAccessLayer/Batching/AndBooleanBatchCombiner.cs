namespace Brareza.Database.DataAccessLayer.Batching
{
	/// <summary>
	/// AndBooleanBatchCombiner.  A batch combiner to do an and'ing of boolean values.
	/// </summary>
	public class AndBooleanBatchCombiner : BooleanBatchCombiner
	{
		#region IBatchCombiner<bool> Overrides

		/// <summary>
		/// See <see cref="Brareza.Database.DataAccessLayer.Batching.BatchCombiner<bool>">BatchCombiner&lt;&gt;</see>
		/// </summary>
		public override object GetInitialValue()
		{
			// True is the identity for AND, so an empty batch set combines to true.
			return true;
		}

		/// <summary>
		/// See <see cref="Brareza.Database.DataAccessLayer.Batching.BatchCombiner<bool>">BatchCombiner&lt;&gt;</see>
		/// </summary>
		public override bool Combine(bool o1, bool o2)
		{
			// Once a false is seen it stays false whatever the later values are.
			if (o1 == false)
				return false;
			return o2;
		}

		#endregion
	}

	/// <summary>
	/// FastAndBooleanBatchCombiner.  A subclass of <see cref="AndBooleanBatchCombiner"/>,
	/// but is able to immediately and break as soon as one of the and'ed values returns false.
	/// </summary>
	public class FastAndBooleanBatchCombiner : AndBooleanBatchCombiner
	{
		#region BatchCombiner<bool> Overrides

		/// <summary>
		/// See <see cref="Brareza.Database.DataAccessLayer.Batching.BatchCombiner<bool>">BatchCombiner&lt;&gt;</see>
		/// </summary>
		public override bool Combine(bool o1, bool o2)
		{
			// A false result is final for AND, so marking the combiner completed lets later
			// batches be skipped without changing the answer.
			bool result = base.Combine(o1, o2);
			if (!result)
				SetCompleted(true);

			return result;
		}

		#endregion
	}
}
