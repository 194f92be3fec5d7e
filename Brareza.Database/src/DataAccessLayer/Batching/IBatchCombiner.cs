namespace Brareza.Database.DataAccessLayer.Batching
{
	/// <summary>
	/// Folds the results of several batches into one value. GetInitialValue gives the starting
	/// value, and each later result is passed to Combine along with the running total. For a row
	/// count, the start could be 0, and combining 0 with 5 and then with 3 gives 8.
	/// </summary>
	public interface IBatchCombiner
	{
		/// <summary>
		/// Gets the initial value that is to be passed to the first call to Combine().
		/// </summary>
		/// <returns></returns>
		object GetInitialValue();

		/// <summary>
		/// Combines the o1 and o2 values and returns the result of the combination.
		/// </summary>
		/// <param name="o1"></param>
		/// <param name="o2"></param>
		object Combine( object o1, object o2 );

		/// <summary>
		/// Indicates when the combiner has received a complete batch and therefore should be considered
		/// completed and read to use.
		/// </summary>
		bool Completed { get; }
	}
}
