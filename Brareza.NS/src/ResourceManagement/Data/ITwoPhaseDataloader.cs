/*
 * Loader that exposes a CommitHandler event of type CommitEventHandler, plus its settings and
 * constrainable context, both read-only.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.NS.ResourceManagement.Data.Constraints;

namespace Brareza.NS.ResourceManagement.Data
{
	[Guid("f35502e0-5bb1-4031-8a66-1afa32801476")]
	public interface ITwoPhaseDataloader
	{
		event CommitEventHandler CommitHandler;
		IEnumConfig Settings
		{
			get;
		}
        IConstrainableContext ConstrainableContext
        {
            get;
        }
	}
}
