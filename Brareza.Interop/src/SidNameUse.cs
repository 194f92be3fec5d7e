namespace Brareza.Interop
{
	/// <summary>
	/// SID_NAME_USE: the kind of account a SID names.
	/// </summary>
	public enum SidNameUse
	{
		User = 1,
		Group,
		Domain,
		Alias,
		WellKnownGroup,
		DeletedAccount,
		Invalid,
		Unknown,
		Computer
	}
}
