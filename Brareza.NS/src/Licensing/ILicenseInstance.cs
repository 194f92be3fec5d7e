/*
 * Declares the license instance kinds and the read-only record that each instance exposes, which
 * writes itself to an XmlTextWriter. ILicenseInstanceEx adds an instance id, a serial number and a
 * Version.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Brareza.NS.Licensing
{
	public enum LicenseInstanceType
	{
		/// <summary>
		/// Zero is Unknown, so a default-initialized value reads as Unknown.
		/// </summary>
		Unknown = 0,
		Legacy = 1,
		Base = 2,
		Additive = 3,
		Trial = 4,
		Slic = 5
	}

	public interface ILicenseInstance
	{
		DateTime AupDate { get; }
		int Count { get; }
		bool HasAupDate { get; }
		bool HasTerminationDate { get; }
		DateTime IssueDate { get; }
		Guid LicenseGuid { get; }
		string ProductName { get; }
		LicenseInstanceType InstanceType { get; }
		DateTime TerminationDate { get; }

		void ToXml( XmlTextWriter xmlTextWriter );
	}

	public interface ILicenseInstanceEx : ILicenseInstance
	{
		string InstanceId { get; }
		string SerialNumber { get; }
		Version Version { get; }
	}
}
