namespace Brareza.Profiling.CodeProfiling {
	public partial class CodeProfiler {
		/// <summary>
		/// Starts profiling under the category of the owner's type (its full name).
		/// </summary>
		public static CodeProfiler StartProfiling(object owner, string subCategory) {
			return StartProfiling(owner.GetType().FullName, subCategory);
		}
	}
}
