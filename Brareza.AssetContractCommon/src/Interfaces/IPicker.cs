using System;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Interfaces
{
	/// <summary>
	/// A picker control whose picked items can be read.
	/// </summary>
	public interface IPicker
	{
		GuidCollection SelectedItems { get; }
	}
}
