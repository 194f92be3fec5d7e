using System;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.ResourceManagement
{
	// Base of the resource items (computers, users, assets...) held in resource lists and targets.
	[Serializable]
	public class Resource : Item
	{
	}
}
