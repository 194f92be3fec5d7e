using System;

namespace Brareza.NS.Security
{
#region AccessControlEntryFlag
	/// <summary>
	/// AccessControlEntryFlag indicates that the ACE is inherited or used for
	/// auditing  (i.e. if
	/// AccessControlEntryType is True and Inherited is true)
	/// </summary>
	[Serializable, Flags]
	public enum AccessControlEntryFlag
	{
		/// <summary>
		/// Bit flags that combine with OR, for example Inherited | AuditFailure = 5.
		/// </summary>
		None = 0,
		Inherited = 1,							//AccessControlEntryFlag.Inherited
		AuditSuccess = 2,						//AccessControlEntryFlag.AuditSuccess
		AuditFailure = 4						//AccessControlEntryFlag.AuditFailure
	}
#endregion    
	
#region AccessControlEntryType
    /// <summary>
	/// Whether to allow or deny specified rights 
	/// to the associated identity.
    /// </summary>
	[Serializable]
	public enum AccessControlEntryType
	{
		/// <summary>
		/// Not marked Flags, so each entry has exactly one type.
		/// </summary>
		Allow = 0,
		Deny = 1,
		Audit = 2,
		Alarm = 3
	}
#endregion
	
#region AccessControlListType    
    /// <summary>
	/// AccessControlListType determines if the ACL is the Discretionary or System ACL
    /// </summary>
	[Serializable]
	public enum AccessControlListType
	{
		/// <summary>
		/// Discretionary is zero, so an unset list type is Discretionary.
		/// </summary>
		Discretionary = 0,  //AccessControlListType.Discretionary
		System = 1,
	}
#endregion

#region AccessControlListFlag   
    /// <summary>
	/// AccessControlListFlag is used to determine how the inherited 
	/// ACEs and rights are defined.  By default, ACEs are not automatically inherited
	/// and any inherited rights are empty.
    /// </summary>
	[Serializable, Flags]
	public enum AccessControlListFlag
	{
		/// <summary>
		/// Marked Flags, but None is its only member.
		/// </summary>
		None = 0,
	}
#endregion
}
