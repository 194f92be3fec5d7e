namespace Alvovio.NSAgent
{
	/// <summary>
	/// Information classes of the agent storage DLL's SetInformation call.
	/// </summary>
	internal enum SSAClasses : uint
	{
		RecoveryClearPassword = 1
	}
}
