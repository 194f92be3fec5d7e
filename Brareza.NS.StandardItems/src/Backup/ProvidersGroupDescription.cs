using System;
using System.Collections.Generic;

namespace Brareza.NS.StandardItems.Backup
{
	/// <summary>
	/// One backup in a repository (a folder named after its group guid): when it was made and what each
	/// provider put in it.
	/// </summary>
	internal class ProvidersGroupDescription
	{
		private readonly List<ProviderDataDescription> _providerDataDescriptions = new List<ProviderDataDescription>();

		public Guid GroupGuid { get; set; }

		public DateTime CreationTime { get; set; }

		public List<ProviderDataDescription> ProviderDataDescriptions
		{
			get { return _providerDataDescriptions; }
		}
	}
}
