namespace Brareza.NS.Licensing
{
    using System;
    using System.Linq;

    /// <summary>
	/// Represents an instance of an BrireRenLicenseObj license. This object is the 
	/// quite often returned by the the Licensing class.
	/// </summary>
	[Serializable()]
	public sealed class License : ILicense
	{
		private readonly Guid _licenseGuid;
		private DateTime _notBefore;
		private int _licenseCount;
		private readonly LicenseStatus _licenseStatus;
		private readonly ILicenseInstance[] _licenseInstances;
		private readonly LicenseType _licenseType;
		private const int LegacyTrialDaysAllowedDefault = 7;
		public static readonly Guid unlimitedLicenseGuid = new Guid("{337BF250-85CF-42e1-99D9-8F9540B66837}");
		private DateTime _aupDate = NoAupDate;
		private DateTime _terminationDate = NoTerminationDate;
		private int _allowedTrialDays = -1;
		private int _allowedTrialLicenses = -1;
		private readonly string _productName = String.Empty;
		public static readonly Version SlicVersionUpgrade = new Version("8.0");

		/// <summary>
		/// This value indicates that the license is valid and hasn't reached the maximum allowed number of installations.
		/// </summary>
		public static readonly int NoLicenseCount = -2;
		/// <summary>
		/// This value indicates that the number of installations allowed by the license is unlimited.
		/// </summary>
		public static readonly int UnlimitedLicenseCount = -1;
		/// <summary>
		/// Aup date does not apply.
		/// </summary>
		public static readonly DateTime NoAupDate = DateTime.MinValue;
		/// <summary>
		/// Termination date does not apply.
		/// </summary>
		public static readonly DateTime NoTerminationDate = DateTime.MinValue;
		public static readonly string strLicenseDateFormat = "yyyy-MM-dd HH\\:mm\\:ss";
		private License() { }


		#region Methods useful for working with licenses

		/// <summary>
		/// Gets a License type from <see cref="LicenseInstance"/>.
		/// </summary>
		/// <param name="licInstance">license instance</param>
		/// <returns>license type</returns>
		public static LicenseType GetLicenseType(ILicenseInstance licInstance)
		{
			switch (licInstance.InstanceType)
			{
				case LicenseInstanceType.Base:
				case LicenseInstanceType.Slic:
					return LicenseType.Full;
				case LicenseInstanceType.Trial:
					return LicenseType.ExtendedTrial;
				case LicenseInstanceType.Legacy:
					if ((licInstance.AupDate - licInstance.IssueDate).Days > 183)
						return LicenseType.Full;
					else
						return LicenseType.ExtendedTrial;
			}
			return LicenseType.Unknown;
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Intializes the license from the installed license instances.
		/// </summary>
		public License(Guid licenseGuid)
			: this(licenseGuid, LicenseInstance.InstalledLicenses)
		{
		}

		/// <summary>
		/// Intializes a new license.
		/// </summary>
		/// <param name="licenseGuid">license guid</param>
		/// <param name="licenseInstances">array of license instances</param>
		public License(Guid licenseGuid, LicenseInstance[] licenseInstances)
		{
			_licenseInstances = LicenseInstance.GetLicenseInstancesForLicense(licenseGuid, licenseInstances);
			_licenseGuid = licenseGuid;
			_licenseStatus = LicenseStatus.Ok;
			// ===== UNLIMITED LICENSE =====
			if (licenseGuid == unlimitedLicenseGuid)
			{
				_productName = "Unlimited license/No license required";
				_licenseCount = NoLicenseCount;
				_notBefore = DateTime.MinValue;
				_aupDate = NoAupDate;
				_terminationDate = NoTerminationDate;
				_licenseType = LicenseType.Unlimited;
				_licenseInstances = new ILicenseInstance[0];
				return;
			}
			else
			// ===== STANDARD LICENSE =====
			if (_licenseInstances.Length != 0)
			{
				_licenseType = GetLicenseType(_licenseInstances[0]);
				_productName = _licenseInstances[0].ProductName;
				if (_licenseInstances[0].InstanceType == LicenseInstanceType.Slic)
				{
					var activeLicenses = _licenseInstances.Where(li => !LicenseInstance.Expired(li, _licenseType) && !LicenseInstance.NotYetActive(li));
					if (_licenseType == LicenseType.Full)
					{
						_notBefore = _licenseInstances.Min(li => li.IssueDate);
						_licenseCount = _licenseInstances.Where(li => !LicenseInstance.NotYetActive(li)).Aggregate(0, (count, b) => count + b.Count);
						_aupDate = activeLicenses.Any() 
							? activeLicenses.Min(li => li.AupDate)
							: _licenseInstances.Max(li => li.AupDate);
					}
					else
					{
						_notBefore = activeLicenses.Any() 
							? activeLicenses.Min(li => li.IssueDate)
							: _licenseInstances.Max(li => li.IssueDate);
						_licenseCount = activeLicenses.Any()
							? activeLicenses.Aggregate(0, (count, b) => count + b.Count)
							: _licenseInstances.Aggregate(0, (count, b) => count + b.Count);
						_terminationDate = activeLicenses.Any()
							? activeLicenses.Min(li => li.TerminationDate)
							: _licenseInstances.Max(li => li.TerminationDate);
					}
					return;
				}
				if (_licenseInstances[0].InstanceType == LicenseInstanceType.Trial && _licenseInstances.Length > 1)
					throw new ArgumentException("If a trial license is present, it must be the only license instance for a product.");
				_notBefore = _licenseInstances[0].IssueDate;
				_licenseCount = _licenseInstances[0].Count;
				_aupDate = _licenseInstances[0].AupDate;
				_terminationDate = _licenseInstances[0].TerminationDate;

				if (LicenseType.ExtendedTrial == _licenseType && _licenseInstances[0].InstanceType == LicenseInstanceType.Legacy)
				{
					_terminationDate = _aupDate;
					_aupDate = NoAupDate;
					return;
				}

				for (int i = 1; i < _licenseInstances.Length; i++)
				{
					if (_licenseInstances[i].InstanceType != LicenseInstanceType.Additive)
						throw new ArgumentException("Every element in licenseInstances collection must be of type Base, Legacy or Trial");
					_licenseCount += _licenseInstances[i].Count;
					if (_licenseInstances[i].HasAupDate)
						_aupDate = _licenseInstances[i].AupDate;
					if (_licenseInstances[i].HasTerminationDate)
						_terminationDate = _licenseInstances[i].TerminationDate;
				}
			}
		}

		#endregion

		#region Public properties
		public Guid Guid
		{
			get { return _licenseGuid; }
		}

		public string ProductName
		{
			get { return _productName; }
		}

		public LicenseStatus Status
		{
			get { return _licenseStatus; }
		}

		/// <summary>
		/// Specifies the license type.
		/// </summary>
		public LicenseType LicenseType { get { return _licenseType; } }

		/// <summary>
		/// Gets an array of License Instances that comprises a license.
		/// </summary>
		public ILicenseInstance[] LicenseInstances
		{
			get { return _licenseInstances; }
		}

		/// <summary>
		/// Returns the number of installations allowed by the license. Use UnlimitedLicenseCount and NoLicense() to check for edge cases.
		/// </summary>
		public int Count
		{
			get { return _licenseCount; }
		}

		/// <summary>
		/// Determines if the license is a trial, which is customer-assigned evaluation license. 
		/// Trial licenses expire after a period in this class's AllowedTrialDays property,
		/// and the number of licenses used is set in AllowedTrialLicenses property. 
		/// </summary>
		public bool Trial
		{
			get { return LicenseType.Trial == _licenseType; }
		}

		/// <summary>
		/// Sets the allowable number of days for a trial license. This property applies to only trial licenses.
		/// Trials must occur before a specified Termination Date.
		/// </summary>
		public int AllowedTrialDays
		{
			get
			{
				if (_allowedTrialDays > -1)
					return _allowedTrialDays;
				else
				if (NoTerminationDate != _terminationDate)
					return (int)(TerminationDate.ToUniversalTime() - _notBefore.ToUniversalTime()).TotalDays;
				else
					return LegacyTrialDaysAllowedDefault;
			}
			set { SetTrialLicenseDays(value); }
		}

		/// <summary>
		/// Sets the number of licenses for a trial license.
		/// </summary>
		public int AllowedTrialLicenses
		{
			get
			{
				if (_allowedTrialLicenses > -1)
					return _allowedTrialLicenses;
				else
					return _licenseCount;
			}
			set { SetTrialLicenseCount(value); }
		}

		/// <summary>
		/// Returns the number of trial days that have been used.
		/// The number of actual trial days used is expected to 
		/// be greater than this value by one day.
		/// </summary>
		public int TrialDays
		{
			get
			{
				TimeSpan ts = DateTime.UtcNow - NotBefore.ToUniversalTime();
				double inDays = ts.TotalDays < 0 ? 0 : ts.TotalDays;
				return (int)inDays;
			}
		}

		/// <summary>
		/// Determines whether the license has expired.
		/// </summary>
		public bool Expired
		{
			get
			{
				return Trial
					? AllowedTrialDays <= TrialDays
					: (NoTerminationDate != _terminationDate && DateTime.Compare(DateTime.UtcNow, _terminationDate.ToUniversalTime()) > 0);
			}
		}

		/// <summary>
		/// Determines if a license is eligible for receiving software updates.
		/// </summary>
		public bool AllowUpgrade
		{
			get
			{
				bool ok = !Expired;
				if (ok)
				{
					if (LicenseType.Full == _licenseType || LicenseType.Unlimited == _licenseType)
					{
						if (NoAupDate != _aupDate)
							ok = DateTime.UtcNow <= _aupDate.ToUniversalTime();
					}
					else
						ok = DateTime.UtcNow <= _terminationDate.ToUniversalTime();
				}
				return ok;
			}
		}

		/// <summary>
		/// Returns the earliest relevant date that this license was issued.
		/// </summary>
		public DateTime NotBefore
		{
			get { return _notBefore; }
		}

		/// <summary>
		/// Returns the expiration date (termination date or aup date) of the license.
		/// </summary>
		public DateTime NotAfter
		{
			get
			{
				if (LicenseType.ExtendedTrial == _licenseType ||
					LicenseType.Trial == _licenseType ||
					Trial || NoAupDate == _aupDate)
					return _terminationDate;
				return _aupDate;
			}
		}

		/// <summary>
		/// Returns date when license expires.
		/// </summary>
		public DateTime AupDate
		{
			get { return _aupDate; }
		}

		/// <summary>
		/// Returns date when license expires.
		/// </summary>
		public DateTime TerminationDate
		{
			get { return _terminationDate; }
		}
		#endregion
		
		/// <summary>
		/// Returns the value indicating whether a license count is limited or unlimited.
		/// </summary>
		/// <param name="maxCount">license count</param>
		/// <returns></returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		internal static bool IsLimited(int maxCount)
		{
			return maxCount >= 0;
		}

		/// <summary>
        /// Returns the value indicating whether the <paramref name="usedCount"/> has already reached the <paramref name="maxCount"/>
		/// </summary>
		/// <param name="usedCount">used value</param>
		/// <param name="maxCount">maximum value</param>
		/// <returns></returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical")]
		internal static bool IsAtLimit(int usedCount, int maxCount)
		{
			return IsLimited(maxCount) && !(usedCount < maxCount);
		}

		/// <summary>
		/// Sets the number of trial days.
		/// </summary>
		/// <param name="days">number of days</param>
		private void SetTrialLicenseDays(int days)
		{
			if (days > -1)
			{
				_allowedTrialDays = days;
				if (Trial)
				{
					_terminationDate = _notBefore.AddDays(_allowedTrialDays);
					if (_licenseInstances.Length != 0 && _licenseInstances[0].InstanceType == LicenseInstanceType.Trial)
						_licenseInstances[0] = new LicenseInstance(_licenseInstances[0].ProductName, _licenseInstances[0].LicenseGuid, _licenseInstances[0].Count, LicenseInstanceType.Trial, _licenseInstances[0].IssueDate, NoAupDate, _terminationDate);
				}
			}
		}

		/// <summary>
		/// Sets the number of trial licenses.
		/// </summary>
		/// <param name="cnt">number of licenses</param>
		private void SetTrialLicenseCount(int cnt)
		{
			if (cnt > -1)
			{
				_allowedTrialLicenses = cnt;
				if (Trial)
				{
					_licenseCount = _allowedTrialLicenses;
					if (_licenseInstances.Length != 0 && _licenseInstances[0].InstanceType == LicenseInstanceType.Trial)
						_licenseInstances[0] = new LicenseInstance(_licenseInstances[0].ProductName, _licenseInstances[0].LicenseGuid, _allowedTrialLicenses, LicenseInstanceType.Trial, _licenseInstances[0].IssueDate, NoAupDate, _licenseInstances[0].TerminationDate);
				}
			}
		}

		/// <summary>
		/// Writes the license instance in to the XML.
		/// </summary>
		/// <returns></returns>
		public string ToXml()
		{
			ILicense retval = this;
			using (System.IO.StringWriter sw = new System.IO.StringWriter())
			{
				System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(sw);
				writer.WriteStartElement("licenseInstance");
				writer.WriteAttributeString("licenseGuid", retval.Guid.ToString("B"));
				writer.WriteAttributeString("notBefore", retval.NotBefore.ToString(strLicenseDateFormat));
				writer.WriteAttributeString("licenseCount", retval.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteAttributeString("aupDate", retval.AupDate.ToString(strLicenseDateFormat));
				writer.WriteAttributeString("terminationDate", retval.TerminationDate.ToString(strLicenseDateFormat));
                
				writer.WriteAttributeString("licenseStatus", retval.Status.ToString());
				writer.WriteAttributeString("productName", retval.ProductName);
				writer.WriteAttributeString("licenseType", retval.LicenseType.ToString());
				foreach (ILicenseInstance item in retval.LicenseInstances)
					item.ToXml(writer);
				writer.WriteEndElement();
				writer.Flush();
				return sw.GetStringBuilder().ToString();
			}
		}

		/// <summary>
		/// Wraps a license object of an older version behind the <see cref="ILicense"/> interface.
		/// </summary>
		/// <param name="oldLicense">old license object</param>
		/// <returns>wrapped license</returns>
		public static ILicense Wrap(object oldLicense)
		{
			return new LicenseWrapper(oldLicense);
		}

		private class LicenseWrapper : ILicense
		{
			readonly object _oldLicense;

			public LicenseWrapper(object oldLicense)
			{
				_oldLicense = oldLicense;
			}

			Guid ILicense.Guid
			{
				get
				{
					return (Guid)_oldLicense.GetType().GetProperty("Guid").GetValue(_oldLicense);
				}
			}

			string ILicense.ProductName
			{
				get
				{
					return (string)_oldLicense.GetType().GetProperty("ProductName").GetValue(_oldLicense);
				}
			}

			LicenseStatus ILicense.Status
			{
				get
				{
					return (LicenseStatus)(int)_oldLicense.GetType().GetProperty("Status").GetValue(_oldLicense);
				}
			}

			LicenseType ILicense.LicenseType
			{
				get
				{
					return (LicenseType)(int)_oldLicense.GetType().GetProperty("LicenseType").GetValue(_oldLicense);
				}
			}

			int ILicense.Count
			{
				get
				{
					return (int)_oldLicense.GetType().GetProperty("Count").GetValue(_oldLicense);
				}
			}

			bool ILicense.Trial
			{
				get
				{
					return (bool)_oldLicense.GetType().GetProperty("Trial").GetValue(_oldLicense);
				}
			}

			int ILicense.AllowedTrialDays
			{
				get
				{
					return (int)_oldLicense.GetType().GetProperty("AllowedTrialDays").GetValue(_oldLicense);
				}
				set
				{
				}
			}

			int ILicense.AllowedTrialLicenses
			{
				get
				{
					return (int)_oldLicense.GetType().GetProperty("AllowedTrialLicenses").GetValue(_oldLicense);
				}
				set
				{
				}
			}

			bool ILicense.Expired
			{
				get
				{
					return (bool)_oldLicense.GetType().GetProperty("Expired").GetValue(_oldLicense);
				}
			}

			bool ILicense.AllowUpgrade
			{
				get
				{
					return (bool)_oldLicense.GetType().GetProperty("AllowUpgrade").GetValue(_oldLicense);
				}
			}

			DateTime ILicense.NotBefore
			{
				get
				{
					return (DateTime)_oldLicense.GetType().GetProperty("NotBefore").GetValue(_oldLicense);
				}
			}

			DateTime ILicense.NotAfter
			{
				get
				{
					return (DateTime)_oldLicense.GetType().GetProperty("NotAfter").GetValue(_oldLicense);
				}
			}

			ILicenseInstance[] ILicense.LicenseInstances
			{
				get
				{
					int i = 0;
					var licenseInstances = (object[])_oldLicense.GetType().GetProperty("LicenseInstances").GetValue(_oldLicense);
					ILicenseInstance[] ls = new ILicenseInstance[licenseInstances.Length];
					foreach (var lis in licenseInstances)
					{
						LicenseInstance newLicInst = new LicenseInstance(
							(string)lis.GetType().GetProperty("ProductName").GetValue(lis),
							(Guid)lis.GetType().GetProperty("LicenseGuid").GetValue(lis),
							(int)lis.GetType().GetProperty("Count").GetValue(lis),
							(LicenseInstanceType)(int)lis.GetType().GetProperty("InstanceType").GetValue(lis),
							(DateTime)lis.GetType().GetProperty("IssueDate").GetValue(lis),
							(DateTime)lis.GetType().GetProperty("AupDate").GetValue(lis),
							(DateTime)lis.GetType().GetProperty("TerminationDate").GetValue(lis),
                            GetPropertyValue(lis, "SerialNumber"),
							GetPropertyValue(lis, "InstanceId"),
                            GetPropertyValue(lis, "Version")
						);
						ls[i++] = newLicInst;
					}
					return ls;
				}
			}

			static string GetPropertyValue(object obj, string propertyName)
			{
				var propInfo = obj.GetType().GetProperty(propertyName);
				return propInfo != null ? propInfo.GetValue(obj).ToString() : null;
			}

			string ILicense.ToXml()
			{
				return String.Empty;
			}

			DateTime ILicense.AupDate
			{
				get
				{
					return (DateTime)_oldLicense.GetType().GetProperty("AupDate").GetValue(_oldLicense);
				}
			}

			DateTime ILicense.TerminationDate
			{
				get
				{
					return (DateTime)_oldLicense.GetType().GetProperty("TerminationDate").GetValue(_oldLicense);
				}
			}
		};
	}
}
