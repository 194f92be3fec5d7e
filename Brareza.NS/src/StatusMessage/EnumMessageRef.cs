/*
 * Two byte-backed enums, both marked Obsolete, listing message kinds and message sources. Being
 * byte-backed, their values must stay between 0 and 255; the message kinds run 0 to 25 with no
 * gaps and the sources 0 to 3.
 */
using System;

namespace Brareza.NS.StatusMessage
{
	#region enum EnumMessageRef
   [Obsolete("Not used so it will be removed.")]
	public enum EnumMessageRef : byte
	{
		AddResourceType = 0,
		ModifyResourceType = 1,
		DeleteResourceType = 2,
		AddDataClass = 3,
		ModifyDataClass = 4,
		DeleteDataClass = 5,
		AddDataClassAttribute = 6,
		ModifyDataClassAttribute = 7,
		DeleteDataClassAttribute = 8,
		DomainDiscUsingBrowseList = 9,
		DomainDiscUsingDomain = 10,
		DomainDiscUsingBrowseListStart = 11,
		DomainDiscUsingDomainStart = 12,
		NewDiscoveredMachine = 13,
		RediscoveredComputerDataUpdated = 14,
		AddItem = 15,
		ModifyItem = 16,
		RemoveItem = 17,
		TestMessage = 18,
		TestMessage1 = 19,
		TestMessage2 = 20,
		TestMessage3 = 21,
		TestMessage4 = 22,
		TestMessage5 = 23,
		TestMessage6 = 24,
		/// <summary>
		/// The value is 25, not 100; the number in the name does not match the value.
		/// </summary>
		TestMessage100 = 25
		
	}
	#endregion
	
	#region enum EnumMessageSource
    [Obsolete("Not used so it will be removed.")]
	public enum EnumMessageSource : byte
	{
		ResourceDiscovery = 0,
		ResourceTypeManagement = 1,
		ItemManagement = 2,
		Test = 3
	}
	#endregion
}
