using System;
using Brareza.SoftwareManagement.Constants;

namespace Brareza.SoftwareManagement
{
	public interface ISoftwareProgram
	{
		Guid SoftwareInstallationFileGuid { get; set; }
		SoftwareInstallationOptions SoftwareInstallationOptions { get; set; }
	}
}
