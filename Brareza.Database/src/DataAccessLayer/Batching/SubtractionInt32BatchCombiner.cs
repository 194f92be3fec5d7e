namespace Brareza.Database.DataAccessLayer.Batching
{
	/// <summary>
	/// Short summary of SubtractionInt32BatchCombiner.
	/// </summary>
	public class SubtractionInt32BatchCombiner : Int32BatchCombiner
	{
		/// <summary>
		/// Combine
		/// </summary>
		/// <param name="o1"></param>
		/// <param name="o2"></param>
		/// <returns></returns>
		public override int Combine(int o1, int o2)
		{
			// The order matters. For example, Combine(10, 3) gives 7 but Combine(3, 10) gives -7.
			// Starting from 0, each batch subtracts its value.
			return o1 - o2;
		}
	}
}
