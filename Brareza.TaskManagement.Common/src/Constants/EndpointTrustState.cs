namespace Brareza.TaskManagement.Common.Constants
{
	/// <summary>
	/// How an endpoint's registration is trusted; sent as int in trust info messages.
	/// </summary>
	public enum EndpointTrustState
	{
		ManagedRegistration = 0,
		LegacyRegistration = 1,
		RevokedRegistration = 2
	}
}
