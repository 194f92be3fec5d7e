namespace Brareza.NS.Licensing
{
	// Handles the licensing policy events of the server; a reinit event reloads the installed products and licences.
	public sealed class LicensingPolicyEventProcessor
	{
		public static readonly LicensingPolicyEventProcessor Instance = new LicensingPolicyEventProcessor();

		private LicensingPolicyEventProcessor()
		{
		}

		// Reinitializes licensing at once instead of waiting for the next licensing event.
		public void SendReinitEventNow()
		{
			LicensingHelper.ReinitializeLicensing();
		}
	}
}
