/*
 * Runner item set up by Initialise with a set of data source Guids and a hint, optionally with an
 * IEnumConfig of settings. RunConstraints takes no parameters, so what it runs against comes from
 * the state it already holds.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	/// <summary>
	/// Summary description for IConstraintRunner.
	/// </summary>
	[Guid("e869c390-9e8d-4bea-b068-5360d2bd723c")]
	public interface IConstraintRunner : IItem
	{
		void Initialise(
			Set<Guid> dataSourceGuids,
			ConstraintHintsEnum constraintHint);
		
		void Initialise(
			Set<Guid> dataSourceGuids,
			ConstraintHintsEnum constraintHint,
			IEnumConfig constraintSettings);
		
		void RunConstraints();
    }
}
