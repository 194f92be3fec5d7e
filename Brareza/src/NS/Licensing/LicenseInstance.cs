using System;
using System.IO;
using System.Linq;
using System.Xml;
using License = Brareza.NS.Licensing.License;

namespace Brareza.NS.Licensing
{
	/// <summary>
	/// This class encapsulates a license instance on the client computer.
	/// For compatibility with old licensing api based on now obsolete raw xml parser, IDs are not always
	/// guid strings, so do _NOT_ try to parse or interpret them in any other way then just their string content.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("E695A836-1767-44f7-9519-AA65868A4DE7")]
	[Serializable]
	public sealed class LicenseInstance : ILicenseInstanceEx, IComparable<LicenseInstance>
	{
		/// <summary>
		/// Cached result of LicenseUtil.GetInstalledLicenseInstances; volatile so the unlocked read
		/// in InstalledLicenses sees a fully published array. Null means not loaded yet.
		/// </summary>
		private static volatile LicenseInstance[] _installedLicenses;
		private static readonly object _installedLicensesLock = new object();
		private readonly DateTime _aupDate;
		private readonly int _count;
		private readonly LicenseInstanceType _instanceType;
		private readonly DateTime _issueDate;
		private readonly Guid _licenseGuid;
		private readonly string _productName;
		private readonly DateTime _terminationDate;
		private int? _hashCode;

		/// <summary>
		/// Constructor to be used when slic backend is up and available
		/// </summary>
		/// <param name="lic"></param>
		public LicenseInstance(slic_net.ILicenseInfo lic)
			: this(lic.GetNamedOption("product_name"), new Guid(lic.FeatureName), (int)lic.MeterCount, lic.IsTrialware ? LicenseInstanceType.Trial : LicenseInstanceType.Slic,
			GetSlicDate(lic.StartDate), lic.IsTrialware ? License.NoAupDate : GetSlicDate(lic.EndDate), lic.IsTrialware ? GetSlicDate(lic.EndDate) : License.NoTerminationDate,
			lic.GetNamedOption("serial_number"), lic.GetNamedOption("fulfillment_id"), lic.Version, lic.GetNamedOption("divisor"))
		{
		}

		/// <summary>
		/// use this constructor when the license is backed by the XML license file or if a license is being built manually
		/// </summary>
		/// <param name="productName"></param>
		/// <param name="licenseGuid"></param>
		/// <param name="count"></param>
		/// <param name="instanceType"></param>
		/// <param name="issueDate"></param>
		/// <param name="aupDate"></param>
		/// <param name="terminationDate"></param>
		public LicenseInstance(string productName, Guid licenseGuid, int count, LicenseInstanceType instanceType, DateTime issueDate, DateTime aupDate, DateTime terminationDate)
			: this(productName, licenseGuid, count, instanceType, issueDate, aupDate, terminationDate, null, null, null, null)
		{
		}

		/// <summary>
		/// Seat count is divided by the parsed divisor; a missing, unparsable, zero or negative
		/// divisor counts as 1. For example, count 10 with divisor "4" gives 2 seats, and count 3
		/// with divisor "4" gives 0, which is raised to 1.
		/// </summary>
		public LicenseInstance(string productName, Guid licenseGuid, int count, LicenseInstanceType instanceType,
			DateTime issueDate, DateTime aupDate, DateTime terminationDate, string serialNumber, string instanceId, string version, string divisor = null)
		{
			int divisorInt;
			int.TryParse(divisor, out divisorInt);
			divisorInt = (divisorInt > 0) ? divisorInt : 1;
			_count = count / divisorInt;
			// if count is more than zero, but number of seats would be less, round it to one
			_count = (_count > 0) ? _count : (count > 0) ? 1 : count;
			_aupDate = aupDate;
			_issueDate = issueDate;
			_licenseGuid = licenseGuid;
			_productName = productName;
			_instanceType = instanceType;
			_terminationDate = terminationDate;
			// Empty serial number or instance id is replaced by a fresh braced GUID, so Equals and
			// CalcHashCode can call these without null checks, and two such instances never
			// compare equal.
			SerialNumber = string.IsNullOrEmpty(serialNumber) ? Guid.NewGuid().ToString("B") : serialNumber; // non-empty SN
			InstanceId = string.IsNullOrEmpty(instanceId) ? Guid.NewGuid().ToString("B") : instanceId;
			Version version1;
			// An unparsable or null version string becomes 1.0, so Version is never null.
			Version = System.Version.TryParse(version, out version1) ? version1 : new System.Version(1, 0);

			// The negative-count check uses the raw count, before division; only Legacy instances
			// may carry a negative count.
			if (LicenseInstanceType.Legacy != instanceType && count < 0)
				throw new LicenseInvalidException("License count cannot be negative");

			// Type rules are checked after all fields are set, because HasAupDate and
			// HasTerminationDate read the stored dates.
			switch (instanceType)
			{
				case LicenseInstanceType.Unknown:
					throw new LicenseInvalidException("Explicit creation of a license instance type 'Unknown' is invalid");
				case LicenseInstanceType.Base:
					if (!HasAupDate)
						throw new LicenseInvalidException("AUP date omitted in base license");
					break;
				case LicenseInstanceType.Trial:
					if (!HasTerminationDate)
						throw new LicenseInvalidException("Termination date omitted in trial license");
					if (HasAupDate)
						throw new LicenseInvalidException("AUP date not permitted in trial license");
					break;
				case LicenseInstanceType.Legacy:
				case LicenseInstanceType.Additive:
				case LicenseInstanceType.Slic:
					break;
				default:
					throw new LicenseInvalidException("Unknown or invalid license type");
			}
		}

		/// <summary>
		/// Returns all installed license instances, regardless of their product.
		/// </summary>
		public static LicenseInstance[] InstalledLicenses => _installedLicenses ?? GetInstalledLicenseInstancesLocked();

		/// <summary>
		/// Double-checked load: the field is read again under the lock so concurrent first callers
		/// load the list only once.
		/// </summary>
		private static LicenseInstance[] GetInstalledLicenseInstancesLocked()
		{
			lock (_installedLicensesLock)
				return _installedLicenses ?? (_installedLicenses = LicenseUtil.GetInstalledLicenseInstances());
		}

		/// <summary>Compares the current object with another object of the same type.</summary>
		/// <returns>A 32-bit signed integer that indicates the relative order of the objects being compared. The return value has the following meanings: Value Meaning Less than zero This object is less than the <paramref name="other" /> parameter.Zero This object is equal to <paramref name="other" />. Greater than zero This object is greater than <paramref name="other" />. </returns>
		/// <param name="licenseInstance">An object to compare with this object.</param>
		public int CompareTo(LicenseInstance licenseInstance)
		{
			// Orders by issue date only, so instances with equal issue dates compare as equal even
			// when Equals is false.
			return IssueDate.CompareTo(licenseInstance.IssueDate);
		}

		/// <summary>
		/// GUID of the license instance.
		/// </summary>
		public string InstanceId { get; private set; }

		/// <summary>
		/// Serial number
		/// </summary>
		public string SerialNumber { get; private set; }

		/// <summary>
		/// License format version
		/// </summary>
		public Version Version { get; private set; }

		/// <summary>
		/// If known AUP date
		/// </summary>
		public DateTime AupDate => _aupDate;

		/// <summary>
		/// Seat count
		/// </summary>
		public int Count => _count;

		/// <summary>
		/// Returns whether the licence instance has AUP date or not .
		/// </summary>
		public Boolean HasAupDate => _aupDate != License.NoAupDate;

		/// <summary>
		/// Returns whether the licence instance has termination date defined.
		/// </summary>
		public Boolean HasTerminationDate => _terminationDate != License.NoTerminationDate;

		/// <summary>
		/// Issue date. Can be used to check if license is live yet, or to disable it if supersed.
		/// </summary>
		public DateTime IssueDate => _issueDate;

		/// <summary>
		/// GUID of the license.
		/// </summary>
		public Guid LicenseGuid => _licenseGuid;

		/// <summary>
		/// The product name.
		/// </summary>
		public string ProductName => _productName;

		/// <summary>
		/// To differentiate between base license and additive.
		/// </summary>
		public LicenseInstanceType InstanceType => _instanceType;

		/// <summary>
		/// Checks, if there are days left, or license is expired (i.e. negative amount of days left).
		/// </summary>
		/// <returns>True, if there is no more days left.</returns>
		public static Boolean Expired(ILicenseInstance instance, LicenseType? licType = null)
		{
			// GetDaysLeft returns TimeSpan.MinValue only for a date already passed, so that value
			// is the expiry signal.
			return GetDaysLeft(instance, licType) == TimeSpan.MinValue;
		}

		/// <summary>
		/// Checks if license is not yet active. If the IssueDate is earlier than current time, it is active.
		/// </summary>
		/// <returns>True, if it's not yet active.</returns>
		public static Boolean NotYetActive(ILicenseInstance instance)
		{
			// DateTime.MinValue means no issue date, which counts as active.
			return instance.IssueDate != DateTime.MinValue && instance.IssueDate > DateTime.Now;
		}

		/// <summary>
		/// Gets available left duration as TimeSpan.
		/// </summary>
		/// <returns></returns>
		public static TimeSpan GetDaysLeft(ILicenseInstance instance, LicenseType? licType = null)
		{
			// When no type is given, it is taken from License.GetLicenseType for this instance.
			if (licType == null) licType = License.GetLicenseType(instance);
			return GetDaysLeft(instance.AupDate, instance.TerminationDate, instance.IssueDate, licType.Value);
		}

		/// <summary>
		/// Gets available duration as TimeSpan. Deprecated, use other methods instead.
		/// </summary>
		/// <returns></returns>
		public static TimeSpan GetDaysLeft(DateTime aupDate, DateTime terminationDate, LicenseType type)
		{
			// MinValue issue date makes the private overload measure from the current time.
			return GetDaysLeft(aupDate, terminationDate, DateTime.MinValue, type);
		}

		private static TimeSpan GetDaysLeft(DateTime aupDate, DateTime terminationDate, DateTime issueDate, LicenseType type)
		{
			// Remaining time is measured from the later of now and the issue date, so a
			// future-dated licence does not lose the time before it starts. MinValue issue date
			// means measure from now.
			var now = (issueDate == DateTime.MinValue) ? DateTime.Now : ((issueDate > DateTime.Now) ? issueDate : DateTime.Now);

			TimeSpan span;
			// Full licences, and extended trials that have an AUP date, run to the AUP date;
			// everything else runs to the termination date.
			if (type == LicenseType.Full || (aupDate != License.NoAupDate && type == LicenseType.ExtendedTrial))
			{
				span = aupDate - now;
				if (span < TimeSpan.Zero)
					return TimeSpan.MinValue;
			}
			else // Trial
			{
				// A trial with no termination date gets zero remaining time, which is different
				// from MinValue and so does not count as expired.
				if (terminationDate == License.NoTerminationDate)
					return TimeSpan.Zero;
				span = terminationDate - now;
				if (span < TimeSpan.Zero)
					return TimeSpan.MinValue;
			}
			return span;
		}

		/// <summary>
		/// Date and time when trial expires. Valid only for trialware licenses.
		/// </summary>
		public DateTime TerminationDate => _terminationDate;

		/// <summary>
		/// The attribute names here must match the ones FromXml reads. Dates use
		/// License.strLicenseDateFormat so FromXml can parse them back.
		/// </summary>
		public void ToXml(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("licenseInstance"); // <licenseInstance>
			xmlTextWriter.WriteAttributeString("productName", ProductName);
			xmlTextWriter.WriteAttributeString("productGuid", LicenseGuid.ToString());
			xmlTextWriter.WriteAttributeString("licenseType", InstanceType.ToString());
			xmlTextWriter.WriteAttributeString("count", Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
			xmlTextWriter.WriteAttributeString("instanceId", InstanceId.ToString(System.Globalization.CultureInfo.InvariantCulture));
			xmlTextWriter.WriteAttributeString("serialNumber", SerialNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
			xmlTextWriter.WriteAttributeString("version", Version.ToString());
			xmlTextWriter.WriteAttributeString("issueDate", IssueDate.ToString(License.strLicenseDateFormat));
			xmlTextWriter.WriteAttributeString("aupDate", AupDate.ToString(License.strLicenseDateFormat));
			xmlTextWriter.WriteAttributeString("terminationDate", TerminationDate.ToString(License.strLicenseDateFormat));
			xmlTextWriter.WriteEndElement(); // </licenseInstance>
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="obj">The object to compare with the current object. </param><filterpriority>2</filterpriority>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (this == obj)
				return true;
			var castObj = obj as LicenseInstance;
			return castObj != null && Equals(castObj);
		}

		/// <summary>
		/// Compares every field that CalcHashCode hashes, so equal instances produce equal hash
		/// codes.
		/// </summary>
		private bool Equals(LicenseInstance other)
		{
			return _instanceType == other._instanceType && _count == other._count && Version.Equals(other.Version) && _licenseGuid.Equals(other._licenseGuid) && InstanceId.Equals(other.InstanceId) &&
					SerialNumber.Equals(other.SerialNumber) && _aupDate.Equals(other._aupDate) && _issueDate.Equals(other._issueDate) && string.Equals(_productName, other._productName) && _terminationDate.Equals(other._terminationDate);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override int GetHashCode()
		{
			// The hash is computed once and cached; every input is readonly or private set only in
			// the constructor.
			return _hashCode ?? (_hashCode = CalcHashCode()).Value;
		}

		private int CalcHashCode()
		{
			return ((((((((_aupDate.GetHashCode() * 397 ^ _count) * 397 ^ _issueDate.GetHashCode()) * 397 ^ _licenseGuid.GetHashCode()) * 397 ^ (_productName != null ? _productName.GetHashCode() : 0)) * 397 ^
					(int)_instanceType) * 397 ^
					_terminationDate.GetHashCode()) * 397 ^
					InstanceId.GetHashCode()) * 397 ^ SerialNumber.GetHashCode()) * 397 ^ Version.GetHashCode();
		}

		/// <summary>
		/// A null node gives null. Missing productName, productGuid or issueDate, or a bad
		/// licenseType, throws ArgumentException. An invalid GUID throws from Guid.Parse. Missing
		/// AUP or termination dates fall back to the License "no date" values.
		/// </summary>
		public static LicenseInstance FromXml(XmlNode node)
		{
			if (node == null)
				return null;

			var productName = node.GetNodeValue<string>("@productName");
			if (productName == null)
			{
				throw new ArgumentException("'productName' attribute missing");
			}
			var productGuidStr = node.GetNodeValue<string>("@productGuid");
			if (productGuidStr == null)
			{
				throw new ArgumentException("'productGuid' attribute missing");
			}
			Guid productGuid = Guid.Parse(productGuidStr);

			var aupDate = node.GetDateTime("@aupDate", License.NoAupDate);
			var terminationDate = node.GetDateTime("@terminationDate", License.NoTerminationDate);
			var count = node.GetNodeValue<int>("@count");
			var instanceId = node.GetNodeValue<string>("@instanceId");
			var serialNumber = node.GetNodeValue<string>("@serialNumber");
			var version = node.GetNodeValue<string>("@version");
			LicenseInstanceType instanceType;
			try
			{
				instanceType = node.GetEnumValue<LicenseInstanceType>("@licenseType");
			}
			catch (ArgumentException ex)
			{
				throw new ArgumentException("The value of the 'licenseType' attribute is not a value license type", ex);
			}

			// MaxValue is the "missing" sentinel here, so a stored issue date equal to
			// DateTime.MaxValue is also rejected.
			var issueDate = node.GetDateTime("@issueDate", DateTime.MaxValue);
			if (issueDate == DateTime.MaxValue)
				throw new ArgumentException("'issueDate' attribute missing");

			// No divisor is passed, so the count read back from XML, already divided when written,
			// is not divided again.
			return new LicenseInstance(productName, productGuid, count, instanceType,
				issueDate, aupDate, terminationDate, serialNumber, instanceId, version);
		}

		public static LicenseInstance FromXml(string xml)
		{
			var xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(xml);
			return FromXml(xmlDocument.DocumentElement);
		}

		/// <summary>
		/// Gets installed license instances.
		/// </summary>
		/// <returns>Array of ILicenseInstance objects. Length of array can be zero.</returns>
		[Obsolete("Use InstalledLicenses instead")]
		public static ILicenseInstance[] GetInstalledLicenceInstances()
		{
			ILicenseInstance[] ret = InstalledLicenses;
			return ret;
		}

		/// <summary>
		/// Just resets the license instances, don't use this unless you really know what you are doing.
		/// </summary>
		internal static void ResetInstalledLicenses()
		{
			lock (_installedLicensesLock)
				_installedLicenses = null;
		}

		/// <summary>
		/// Slic instances of the licence take precedence; if there are any, only those are
		/// returned.
		/// </summary>
		internal static ILicenseInstance[] GetLicenseInstancesForLicense(Guid licenseGuid, LicenseInstance[] installedLicenses)
		{
			var ret = installedLicenses.Where(license => license.InstanceType == LicenseInstanceType.Slic && license.LicenseGuid.Equals(licenseGuid))
							.Cast<ILicenseInstance>()
							.ToList();

			if (ret.Count == 0) // main license
			{
				// Searches from the end for the last Base or Legacy instance that is not a legacy
				// extended trial; its index becomes the starting point for the Additive scan.
				var i = installedLicenses.Length - 1;
				for (; i >= 0; i--)
				{
					var lic = installedLicenses[i];
					if (!lic.LicenseGuid.Equals(licenseGuid))
						continue;

					// In case if the license instances are not backed by slic,
					// the order of filtering license instances has to be:
					// Base, Additive, Trial or;
					// Legacy, Additive
					if (lic.InstanceType == LicenseInstanceType.Base || lic.InstanceType == LicenseInstanceType.Legacy)
					{
						if (!IsLegacyExtendedTrial(lic))
						{
							ret.Add(lic);
							break;
						}
					}
				}

				// Only Additive instances after the chosen base are collected. If no base was
				// found, i ends at -1, so the scan covers the whole array.
				for (i++; i < installedLicenses.Length; i++)
				{
					var lic = installedLicenses[i];
					if (lic.LicenseGuid.Equals(licenseGuid) && lic.InstanceType == LicenseInstanceType.Additive)
						ret.Add(lic);
				}

				// A trial, or a legacy extended trial, is used only when no base or additive
				// instance matched; only the last one is taken.
				if (ret.Count == 0)
				{
					i = installedLicenses.Length - 1;
					for (; i >= 0; i--)
					{
						var lic = installedLicenses[i];
						if (!lic.LicenseGuid.Equals(licenseGuid))
							continue;
						if (lic.InstanceType == LicenseInstanceType.Trial || IsLegacyExtendedTrial(lic))
						{
							ret.Add(lic);
							break;
						}
					}
				}
			}
			return ret.ToArray();
		}

		private static bool IsLegacyExtendedTrial(ILicenseInstance licenseInstance)
		{
			if (licenseInstance.InstanceType != LicenseInstanceType.Legacy)
				return false;

			// A Legacy instance whose AUP date is at most 183 whole days after its issue date is
			// treated as an extended trial.
			return (licenseInstance.AupDate - licenseInstance.IssueDate).Days <= 183;
		}

		public string ToXml()
		{
			using (var writer = new StringWriter())
			{
				// Flush before reading the builder, or buffered output may be missing from the
				// returned string.
				var xmlTextWriter = new XmlTextWriter(writer);
				ToXml(xmlTextWriter);
				xmlTextWriter.Flush();
				return writer.GetStringBuilder().ToString();
			}
		}

		private static DateTime GetSlicDate(DateTime slicDate)
		{
			// The MinValue and MaxValue sentinels are returned unchanged, so they still match the
			// "no date" comparisons and cannot overflow when converted to local time.
			if (slicDate == DateTime.MaxValue || slicDate == DateTime.MinValue)
				return slicDate;
			return slicDate.ToLocalTime();
		}
	}
}
