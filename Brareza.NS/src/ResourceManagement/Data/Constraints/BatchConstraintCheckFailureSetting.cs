namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	/// <summary>
	/// Represents the various actions that a client of the CommitHandler can
	/// take upon a constraint failed event.  Ie do we bail out, do we commit any
	/// data that has succeded, and do we log any errors.
	/// </summary>
	/// <remarks>
	/// The value Abort indicates to bail out immediately and not commit
	/// any results / changes.
	/// 
	/// The value CommitGoodData indicates to commit / make changes using data
	/// that has not resulted in any contraint errors.
	/// 
	/// The values LogError indicates to log a visible error to the endpoints
	/// logs and the brareza logs
	/// 
	/// The value LogWarning indicates to log a visible warning to the endpoints
	/// logs and the brareza logs
	/// 
	/// The value LogInfo indicates to log a visible logging message to the endpoints
	/// logs and the brareza logs
	/// </remarks>
	public enum BatchConstraintCheckFailureSetting
    {
      /// <summary>
      /// No explicit values are given, so these are 0 to 4; inserting a member renumbers those
      /// after it.
      /// </summary>
      Abort,
      CommitGoodData,
      LogError,
      LogWarning,
      LogInfo
    }
}
