using System;

namespace Brareza.Database.DataAccessLayer.Batching
{
	/// <summary>
	/// Summary description for StringBatchCombiner.
	/// </summary>
	public abstract class StringBatchCombiner : BatchCombiner
	{
		/// <summary>
		/// Combine
		/// </summary>
		/// <param name="o1"></param>
		/// <param name="o2"></param>
		/// <returns></returns>
		public abstract string Combine(string o1, string o2);

		/// <summary>
		/// GetInitialValue
		/// </summary>
		/// <returns></returns>
		public override object GetInitialValue()
		{
			// Combining starts from an empty string, so the first batch is appended to nothing.
			return string.Empty;
		}

		/// <summary>
		/// Combine
		/// </summary>
		/// <param name="o1"></param>
		/// <param name="o2"></param>
		/// <returns></returns>
		public override sealed object Combine(object o1, object o2)
		{
			// Convert.ToString turns null into an empty string, so a batch with no result adds
			// nothing instead of failing.
			return Combine(Convert.ToString(o1), Convert.ToString(o2));
		}

	}
}
