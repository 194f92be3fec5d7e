namespace Brareza.NS.Licensing
{
	/// <summary>
	/// Handles the licensing policy events of the server; a reinit event reloads the installed products and licences.
	/// </summary>
	public sealed class LicensingPolicyEventProcessor
	{
		public static readonly LicensingPolicyEventProcessor Instance = new LicensingPolicyEventProcessor();

		private LicensingPolicyEventProcessor()
		{
		}

		/// <summary>
		/// Reinitializes licensing at once instead of waiting for the next licensing event.
		/// </summary>
		public void SendReinitEventNow()
		{
			LicensingHelper.ReinitializeLicensing();
		}
	}
}
