/*
 * Tag item for a constraint whose only own member is the MessageOnFailure string.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;

namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	[Guid("d34fd03a-31a2-4773-9fd5-2c53a5a4a89f")]
	public interface IConstraintMarker : IItem // tag interface...inherits from IItem
	{
		string MessageOnFailure
		{
			get;
		}
	}

}
