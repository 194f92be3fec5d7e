namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	public enum ConstraintsInstalledEnum
	{
		/// <summary>
		/// NotSet comes last, so a default-initialized value is False, not the "don't care" state.
		/// </summary>
		False,
		True,
        /// <summary>
        /// This is the "Don't Care" state
        /// </summary>
        NotSet
	}
}
