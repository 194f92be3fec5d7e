namespace Brareza.Database.DataAccessLayer.Batching
{
	/// <summary>
	/// CsvStringBatchCombiner.  Provides a batch combiner that combines
	/// all batch responses by simply adding a "," between concatenated values.
	/// </summary>
	public class CsvStringBatchCombiner : StringBatchCombiner
	{
		#region BatchCombiner<string> Overrides

		/// <summary>
		/// See <see cref="Brareza.Database.DataAccessLayer.Batching.BatchCombiner<string>">BatchCombiner&lt;&gt;</see>
		/// </summary>
		public override string Combine(string o1, string o2)
		{
			// No escaping or trimming is done, so values that contain commas can't be split apart
			// again. Null inputs become empty text, so "a" and null give "a,". An empty running
			// value, such as the initial one, gives o2 alone, so the result has no leading comma.
			return string.IsNullOrEmpty(o1) ? o2 : o1 + "," + o2;
		}

		#endregion
	}
}
