namespace Brareza.Database.DataAccessLayer.Batching
{
	/// <summary>
	/// Summary description for IntBatchCombiner.
	/// </summary>
	public abstract class Int32BatchCombiner : BatchCombiner
	{
		/// <summary>
		/// Combine
		/// </summary>
		/// <param name="o1"></param>
		/// <param name="o2"></param>
		/// <returns></returns>
		public abstract int Combine(int o1, int o2);

		/// <summary>
		/// GetInitialValue
		/// </summary>
		/// <returns></returns>
		public override object GetInitialValue()
		{
			return 0;
		}

		/// <summary>
		/// Combine
		/// </summary>
		/// <param name="o1"></param>
		/// <param name="o2"></param>
		/// <returns></returns>
		public sealed override object Combine(object o1, object o2)
		{
			// Both operands must be boxed Int32 values. A null or any other type throws on the
			// cast.
			return Combine((int) o1, (int) o2);
		}

	}
}
