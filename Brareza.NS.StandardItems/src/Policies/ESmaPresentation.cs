namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	/// How the agent presents a policy to its user; Unspecified leaves it to the agent.
	/// </summary>
	public enum ESmaPresentation
	{
		Unspecified,
		Standard
	}
}
