/*
 * Read-mostly view of a license: its identity, product, status, type, counts, trial and date
 * limits, the instance records it holds, and an XML rendering through ToXml. The two trial
 * allowance properties are the only ones with setters.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace Brareza.NS.Licensing
{
	[ Guid("E89AE5A9-1BA1-4c6a-8A36-9897E32A73C0") ]
	public interface ILicense
	{
		Guid Guid {get;}
		String ProductName {get;}
		LicenseStatus Status {get;}
		LicenseType LicenseType {get;}
		int Count {get;}
		bool Trial {get;}
		int AllowedTrialDays { get; set; }
		int AllowedTrialLicenses { get; set; }

		bool Expired { get; }
		bool AllowUpgrade { get; }
		DateTime NotBefore { get; }
		DateTime NotAfter { get; }
		ILicenseInstance[] LicenseInstances { get; }
		string ToXml( );
		DateTime AupDate {get;}
		DateTime TerminationDate {get;}
	}
}
