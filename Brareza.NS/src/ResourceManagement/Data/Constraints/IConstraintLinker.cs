/*
 * Links a constrainable context to a data-ready handler and to constraint data sources. The
 * sources are given either as one IConstrainableDataSource or as a set of source Guids plus a
 * hint. Both Initialise overloads take the handler by ref, so the implementation may assign to the
 * caller's delegate variable. Afterwards, Context, DataSource and Results expose what was linked.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement.Data.Constraints.Exceptions;

namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	/// <summary>
	/// Summary description for IConstraintLinker.
	/// </summary>
	[Guid("29fd8d58-22e0-4441-ab7d-70e7d1305f78")]
	public interface IConstraintLinker : IItem
	{
		void Initialise<T>(
			IConstrainableContext constrainableContext,
			ref DataReadyEventHandler<T> dataReadyDelegate,
			IConstrainableDataSource constrainableDataSource);

		void Initialise<T>(
			IConstrainableContext constrainableContext,
			ref DataReadyEventHandler<T> dataReadyDelegate,
			Set<Guid> constrainableDataSourceGuids,
			ConstraintHintsEnum constraintHint);
		
		IConstrainableContext Context
		{
			get;
		}
		
		IConstrainableDataSource DataSource
		{
			get;
		}
        
		IConstraintErrorInfo Results
		{
			get;
		}
    }
}
