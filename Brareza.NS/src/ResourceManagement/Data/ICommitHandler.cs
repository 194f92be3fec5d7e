/*
 * Commit handler item that ties together a two-phase data loader, a commit delegate, commit
 * settings and a constraint data source. Initialise takes either one data source, or a set of
 * source Guids with a hint. Its generic T appears in no parameter, so callers must name it
 * explicitly because it cannot be inferred. TwoPhaseDataloader, DataSource, ConstraintSettings and
 * ConstrainableContext expose the configured parts.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement.Data.Constraints;

namespace Brareza.NS.ResourceManagement.Data
{
	[Guid("51e00c81-e292-4546-934b-c9f6de877f93")]
	public interface ICommitHandler : IItem
	{
		ITwoPhaseDataloader TwoPhaseDataloader
		{
			get;
		}

		IConstrainableDataSource DataSource
		{
			get;
		}

        IEnumConfig ConstraintSettings
        {
            get;
        }
		
		/// <summary>
		/// successive calls will replace rather than accumulate
		/// </summary>
		/// <param name="twoPhaseLoader"></param>
		/// <param name="commitHandler"></param>
		void Initialise<T>(
			ITwoPhaseDataloader twoPhaseLoader,
			CommitEventHandler commitHandler,
			IEnumConfig commmitSettings,
            IConstrainableDataSource constrainableDataSource);
			
		void Initialise<T>(
			ITwoPhaseDataloader twoPhaseLoader,
			CommitEventHandler commitHandler,
			IEnumConfig commmitSettings,
			Set<Guid> constrainableDataSourceGuids,
			ConstraintHintsEnum constraintHint);
		
        IConstrainableContext ConstrainableContext
        {
            get;
        }
	}
}
