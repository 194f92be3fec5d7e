namespace Brareza.Database.DataAccessLayer.Batching
{
	/// <summary>
	/// Short summary of AppendStringBatchCombiner.
	/// </summary>
	public class AppendStringBatchCombiner : StringBatchCombiner
	{
		/// <summary>
		/// Combine
		/// </summary>
		/// <param name="o1"></param>
		/// <param name="o2"></param>
		/// <returns></returns>
		public override string Combine(string o1, string o2)
		{
			// Results are joined in the order they are given, with no separator between them.
			return o1 + o2;
		}	
	}
}
