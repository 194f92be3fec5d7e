namespace Brareza.NS.Licensing
{
	using System;
	using System.Security.Cryptography;
	using System.Security.Cryptography.Pkcs;
	using System.Security.Cryptography.X509Certificates;
	using System.Collections.Generic;
	using System.Xml;
	using Microsoft.Win32;
	using Diagnostics.Logging;
	using System.IO;
	using System.Runtime;
	using System.Runtime.CompilerServices;
	using slic_net;
    using System.Globalization;
	using System.Linq;
	using System.Text;
	using Brareza.Profiling.CodeProfiling;

	/// <summary>
	/// Contains utility methods for all things licensing.
	/// </summary>
	public static class LicenseUtil
	{
		// Logging category
		private const string LogCategory = "Licensing";

		/// <summary>
		/// The name of the licensing certificate store.
		/// </summary>
		public const string BrarezaStoreName = "Brareza Licensing";

		private const string BeginCertificateMarker = "--- BEGIN CERTIFICATE ---";
		private const string EndCertificateMarker = "--- END CERTIFICATE ---";

		private const string LicenseExtensionOid = "1.2.36.81870297.1";
		private const string LicenseNameExtensionOid = "1.2.36.81870297.1.1";
		private const string ProductIdExtensionOid = "1.2.36.81870297.1.2";
		private const string CountExtensionOid = "1.2.36.81870297.1.3";
		private const string AllLicensesExtensionOid = "1.2.36.81870297.1.4";

		private const string LicenseCertificateVersion = "6.1";

		private const byte Asn1Integer = 2;
		private const byte Asn1IA5String = 22;

		// Chain status flags that do not make a license certificate chain invalid.
		private const X509ChainStatusFlags IgnoredChainStatusFlags =
			X509ChainStatusFlags.NotTimeValid |
			X509ChainStatusFlags.NotTimeNested |
			X509ChainStatusFlags.UntrustedRoot |
			X509ChainStatusFlags.InvalidExtension |
			X509ChainStatusFlags.CtlNotTimeValid |
			X509ChainStatusFlags.HasNotSupportedCriticalExtension;

		private static readonly X509Certificate2Collection _embeddedRoots = new X509Certificate2Collection();

		private static readonly byte[] _bom = Encoding.UTF8.GetPreamble();

		/// <summary>
		/// Installs the given certificate in the local machine store.
		/// </summary>
		/// <param name="certificateText"></param>
		/// <returns></returns>
		public static X509Certificate2 InstallCertificateImpl(string certificateText)
		{
			if (string.IsNullOrEmpty(certificateText))
			{
				throw new ArgumentException("Certificate text must not be null or empty", "certificateText");
			}

			// Will throw an exception if certificate is invalid.
			X509Certificate2 root;
			X509Certificate2Collection intermediaries;
			X509Certificate2 license = GetCertificate(certificateText, out root, out intermediaries);

			var stores = new List<X509Store>();
			var certs = new List<X509Certificate2Collection>();
			var backups = new List<X509Certificate2Collection>();
			if (root != null)
			{
				stores.Add(new X509Store(StoreName.Root, StoreLocation.LocalMachine));
				certs.Add(new X509Certificate2Collection());
				backups.Add(new X509Certificate2Collection());
				certs[certs.Count - 1].Add(root);
			}
			if (intermediaries != null && intermediaries.Count > 0)
			{
				stores.Add(new X509Store(StoreName.CertificateAuthority, StoreLocation.LocalMachine));
				certs.Add(new X509Certificate2Collection(intermediaries));
				backups.Add(new X509Certificate2Collection());
			}
			if (license != null)
			{
				stores.Add(new X509Store(BrarezaStoreName, StoreLocation.LocalMachine));
				certs.Add(new X509Certificate2Collection());
				backups.Add(new X509Certificate2Collection());
				certs[certs.Count - 1].Add(license);
			}

			// Verify everything that is going to be installed before any store is modified.
			var pendingCertificates = new X509Certificate2Collection();
			foreach (var collection in certs)
			{
				pendingCertificates.AddRange(collection);
			}
			// Every pending certificate is checked against the whole pending set, so a root and
			// intermediates that are not yet installed can still complete the chain before any
			// store is touched.
			foreach (X509Certificate2 cert in pendingCertificates)
			{
				Verify(cert, pendingCertificates);
			}

		    try
			{
				// Stores are filled in the order root, intermediates, license, so each
				// certificate's issuers are already present when its chain is rebuilt after adding
				// it.
				for (int i = 0; i < stores.Count; i++)
				{
					stores[i].Open(OpenFlags.ReadWrite);
					foreach (var cert in certs[i])
					{
						// Certificates already in a store are neither added nor recorded in the
						// backups, so a rollback only removes what this call added.
						if (!stores[i].Certificates.Contains(cert))
						{
							stores[i].Add(cert);
							backups[i].Add(cert);
							// Verifies again against the stores as modified; a failure here throws
							// into the rollback below.
							Verify(cert);
						}
					}
				}
			}
			catch
			{
				// Removes every certificate added by this call from its store, then rethrows the
				// original exception.
				for (int i = 0; i < stores.Count; i++)
				{
					foreach (var cert in backups[i])
					{
						stores[i].Remove(cert);
					}
				}
				throw;
			}
			finally
			{
				// Closes all stores, including ones never opened when an earlier store failed.
				foreach (var store in stores)
				{
					store.Close();
				}
			}

			return license;
		}

		/// <summary>
		/// Verifies given certificate (alongside certificate chain) so that when anyone tries to install license to certificate store,
		/// they get same security guarantees as we have for built-in and online updates checks.
		/// </summary>
		/// <param name="certificate">Certificate to verify.</param>
		/// <exception cref="InvalidCertificateException">Thrown when verification of certificate fails.</exception>
		private static void Verify(X509Certificate2 certificate)
		{
			Verify(certificate, null);
		}

		/// <summary>
		/// Verifies given certificate (alongside certificate chain), using the given additional certificates to build the chain.
		/// </summary>
		/// <param name="certificate">Certificate to verify.</param>
		/// <param name="extraCertificates">Additional certificates used for building the chain; may be null.</param>
		/// <exception cref="InvalidCertificateException">Thrown when verification of certificate fails.</exception>
		private static void Verify(X509Certificate2 certificate, X509Certificate2Collection extraCertificates)
		{
			var knownRootsCollection = SetupVerificationEnvironment();
			// Revocation is not checked and the verification time is the file-time epoch, so
			// validity periods never fail the chain on their own; time checks are left out of
			// certificate acceptance.
			var chain = new X509Chain
			            	{
			            		ChainPolicy =
			            		{
			            			RevocationMode = X509RevocationMode.NoCheck,
			            			UrlRetrievalTimeout = new TimeSpan(0, 0, 0, 0, -1),
			            			VerificationTime = DateTime.FromFileTime(0)
			            		}
			            	};
			if (extraCertificates != null)
			{
				chain.ChainPolicy.ExtraStore.AddRange(extraCertificates);
			}
			chain.Build(certificate);
			// Any status bit outside the ignored set fails the chain; expiry, an untrusted root
			// and unsupported critical extensions are tolerated because trust is decided below by
			// comparing the root's public key with the embedded roots.
			if (chain.ChainStatus.Any(chainStatus => ((chainStatus.Status & (~IgnoredChainStatusFlags)) > 0)))
			{
				throw new InvalidCertificateException("Certificate chain is invalid.");
			}
			// The last chain element is the root the chain was built to, whether it came from a
			// system store or from the extra certificates.
			var rootCertificate = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;

			var rootPublicKey = rootCertificate.GetPublicKey();
			bool isKnownCertificate = false;
			foreach (X509Certificate knownRootCertificate in knownRootsCollection)
			{
				var source = knownRootCertificate.GetPublicKey();

				int i = 0;
				if (rootPublicKey.Length == source.Length)
				{
					for (i = 0; i < rootPublicKey.Length; i++)
					{
						if (rootPublicKey[i] != source[i]) break;
					}
				}

				// A match needs every byte equal and at least one byte compared, so two empty
				// public keys never count as known.
				isKnownCertificate = i > 0 && i == rootPublicKey.Length;
				if (isKnownCertificate) break;
			}

			if (!isKnownCertificate)
			{
				throw new InvalidCertificateException("Root certificate contains an unrecognized public key.");
			}
		}

		/// <summary>
		/// Loads embedded certificates into a collection.
		/// </summary>
		/// <returns>Collection of embedded certificates.</returns>
		private static X509CertificateCollection SetupVerificationEnvironment()
		{
			// Double-checked load: the count is tested outside the lock for speed and again inside
			// so only one thread loads and installs the roots.
			if (_embeddedRoots.Count == 0)
			{
				lock (_embeddedRoots)
				{
					if (_embeddedRoots.Count == 0)
					{
						// The resource names come as a comma-separated list; each name is trimmed
						// and its resource decoded from Base64 into a certificate.
						string[] resourceNames = RootCertificates.Names_nonlocalized.Split(',');
						foreach (string note in resourceNames)
						{
							var root = new X509Certificate2(Convert.FromBase64String(RootCertificates.ResourceManager.GetString(note.Trim())));
							_embeddedRoots.Add(root);
						}

						// Embedded roots are also added to the machine Root store, which needs
						// write access to that store on first use.
						var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
						try
						{
							store.Open(OpenFlags.ReadWrite);
							foreach (X509Certificate2 root in _embeddedRoots)
							{
								store.Add(root);
							}
						}
						finally
						{
							store.Close();
						}
					}
				}
			}
			return _embeddedRoots;
		}

		/// <summary>
		/// Returns the certificate object from the given certificate source.
		/// </summary>
		/// <param name="certificateText"></param>
		/// <returns></returns>
		public static X509Certificate2 GetCertificate(string certificateText)
		{
			// This code should not be visible to the user; it's simply to make this call only return one value.
			X509Certificate2 root;
			X509Certificate2Collection intermediaries;
			return GetCertificate(certificateText, out root, out intermediaries);
		}

		/// <summary>
		/// Returns the certificate object from the given certificate source.
		/// </summary>
		/// <param name="certificateText"></param>
		/// <param name="root"></param>
		/// <param name="intermediares"></param>
		/// <returns></returns>
		private static X509Certificate2 GetCertificate(string certificateText, out X509Certificate2 root, out X509Certificate2Collection intermediares)
		{
			if (string.IsNullOrEmpty(certificateText))
			{
				throw new ArgumentException("Certificate text must not be null or empty.", "certificateText");
			}
			root = null;
			intermediares = null;

			// we need to strip this out because we don't want to write it to disk
			// because this is not in the license certificate standard, but we've
			// decided to add it because of client requests.
			certificateText = StripCertificateMarkers(certificateText);

			X509Certificate2 certificate;
			// The content type is detected from the UTF-16 bytes of the stripped text, and the
			// same encoding is used when a plain certificate is loaded.
			switch (X509Certificate2.GetCertContentType(Encoding.Unicode.GetBytes(certificateText)))
			{
				case X509ContentType.Cert:
					{
						certificate = GetDerCertificate(certificateText);
					}
					break;
				case X509ContentType.Pkcs7:
					{
						certificate = GetPkcs7Certificate(certificateText, out root, out intermediares);
					}
					break;
				default:
					{
						throw new InvalidCertificateException(string.Format("Invalid certificate type encountered while processing the following certificate:{0}{1}", Environment.NewLine, certificateText));
					}
			}
			return certificate;
		}

		/// <summary>
		/// Returns a DER encoded certificate from the given string containing the certificate in Base64 format.
		/// </summary>
		/// <param name="certificateText"></param>
		private static X509Certificate2 GetDerCertificate(string certificateText)
		{
			if (string.IsNullOrEmpty(certificateText))
			{
				throw new ArgumentException("Certificate text must not be null or empty.", "certificateText");
			}

			// we need to strip this out because we don't want to write it to disk
			// because this is not in the license certificate standard, but we've
			// decided to add it because of client requests.
			certificateText = StripCertificateMarkers(certificateText);
			X509Certificate2 certificate = new X509Certificate2(Encoding.Unicode.GetBytes(certificateText));
			return certificate;
		}

		/// <summary>
		/// Returns a PKCS#7 structure-encoded certificate from the given string containing the certificate in Base64 format.
		/// </summary>
		/// <param name="certificateText"></param>
		/// <param name="root"></param>
		/// <param name="intermediares"></param>
		/// <returns></returns>
		private static X509Certificate2 GetPkcs7Certificate(string certificateText, out X509Certificate2 root, out X509Certificate2Collection intermediares)
		{
			if (string.IsNullOrEmpty(certificateText))
			{
				throw new ArgumentException("Certificate text must not be null or empty.", "certificateText");
			}

			SignedCms signedCms = new SignedCms();

			// we need to strip this out because we don't want to write it to disk
			// because this is not in the license certificate standard, but we've
			// decided to add it because of client requests.
			certificateText = StripCertificateMarkers(certificateText);
			signedCms.Decode(Convert.FromBase64String(certificateText));

			X509Certificate2 license = null;
			root = null;
			intermediares = new X509Certificate2Collection();

			foreach (X509Certificate2 c in signedCms.Certificates)
			{
				// A self-issued certificate (subject equals issuer) is treated as the root; a
				// second one is rejected.
				if (c.Subject == c.Issuer)
				{
					if (root == null)
					{
						root = c;
					}

					else
					{
						throw new InvalidCertificateException("Found more than one root certificate in PKCS7 data.");
					}
				}

				else
				{
					bool isLicense = false;
					// A license certificate carries a critical extension whose OID contains the
					// license OID, so the sub-OIDs ending in .1 to .4 also match.
					if (c.Extensions.Cast<X509Extension>().Any(extension => extension.Critical && extension.Oid.Value.Contains(LicenseExtensionOid)))
					{
						if (license == null)
						{
							license = c;
						}

						else
						{
							throw new InvalidCertificateException("Found more than one license certificate in PKCS7 data.");
						}

						isLicense = true;
					}

					// Any other non-self-issued certificate is kept as an intermediate for chain
					// building.
					if (!isLicense)
					{
						intermediares.Add(c);
					}
				}
			}

			// May return null when the PKCS7 data holds no license certificate; the caller then
			// installs only the root and intermediates.
			return license;
		}

		/// <summary>
		/// This function strips out the begin and end certificate tags. These causes
		/// CryptoAPI glitches because it can not decode the base64 encoded data into any valid certificate format.
		/// </summary>
		/// <param name="certificateText"></param>
		/// <returns></returns>
		private static string StripCertificateMarkers(string certificateText)
		{
			// Text before the begin marker and after the last end marker is dropped; without a
			// begin marker the text is returned unchanged.
			int startPos = certificateText.IndexOf(BeginCertificateMarker, StringComparison.Ordinal);
			if (startPos >= 0)
			{
				int endPos = certificateText.LastIndexOf(EndCertificateMarker, StringComparison.Ordinal);
				// A begin marker without any end marker is rejected instead of keeping everything
				// after the begin marker.
				if (endPos < 0)
				{
					throw new ArgumentException("Certificate is in invalid format - no end tag.");
				}

				startPos += BeginCertificateMarker.Length;
				int length = endPos - startPos;

				certificateText = certificateText.Substring(startPos, length);
			}
			return certificateText;
		}

		/// <summary>
		/// Obtains installed licenses from certStore.
		/// </summary>
		/// <returns></returns>
		private static LicenseInstance[] GetInstalledLicenseInstancesFromCertStore()
		{
			var licenses = GetInstalledLicenseInstancesFromCertStore(new List<LicenseInstance>());
			if (licenses.Count > 1) licenses.Sort();
			return licenses.ToArray();
		}

		/// <summary>
		/// Installed licenses from cert store.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="licenses"></param>
		/// <returns></returns>
		private static T GetInstalledLicenseInstancesFromCertStore<T>(T licenses) where T : ICollection<LicenseInstance>
		{
			using (var profiler = CodeProfiler.StartProfiling(LogCategory, "GetInstalledLicensesFromCertStore"))
			{
				X509Store store = null;
				// The count before reading lets the profiler record only the licenses this call
				// added to a collection that may already hold some.
				int count = licenses.Count;
				try
				{
					store = new X509Store(BrarezaStoreName, StoreLocation.LocalMachine);
					store.Open(OpenFlags.ReadOnly);

					var collection = new X509Certificate2Collection();
					foreach (var cert in store.Certificates)
					{
						try
						{
							// Installed certificates are verified again on every read, and failing
							// ones are logged and skipped so one bad certificate does not hide the
							// others.
							Verify(cert);
							collection.Add(cert);
						}
						catch (Exception ex)
						{
							EventLog.ReportException("Exception occurred while verifying a certificate in certificate store. Skipping...", ex);
						}
					}

					GetLicenses(collection, licenses);
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Error occurred while trying to open certificate store: " + BrarezaStoreName, ex);
				}
				finally
				{
					if (profiler != null) CodeProfiler.Attach(profiler, "licenses", licenses.Count - count);
					if (store != null) store.Close();
				}
				return licenses;
			}
		}

		/// <summary>
		/// Obtains a collection of licenses from a collection of certificates.
		/// </summary>
		/// <param name="certificates"></param>
		/// <returns></returns>
		public static LicenseInstance[] GetLicenses(X509Certificate2Collection certificates)
		{
			var licenses = GetLicenses(certificates, new List<LicenseInstance>());
			if (licenses.Count > 1) licenses.Sort();
			return licenses.ToArray();
		}

		/// <summary>
		/// Obtains a collection of licenses from a collection of certificates.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="certificates"></param>
		/// <param name="licenses"></param>
		/// <returns></returns>
		internal static T GetLicenses<T>(X509Certificate2Collection certificates, T licenses) where T : ICollection<LicenseInstance>
		{
			if (certificates == null)
			{
				throw new ArgumentNullException("certificates");
			}
			foreach (X509Certificate2 certificate in certificates)
			{
				try
				{
					GetLicenses(certificate, licenses);
				}
				catch (LicenseNotFoundException) { }
				catch (Exception ex)
				{
					// Don't error out if a license cannot be read from a certificate, simply log it and go on.
					EventLog.ReportException("Exception occurred while retrieving licenses from a certificate. Skipping...", ex);
				}
			}
			return licenses;
		}

		/// <summary>
		/// Obtains licenses from the given certificate.
		/// </summary>
		/// <returns></returns>
		public static LicenseInstance[] GetCertificateLicenses(string certificateText)
		{
			if (string.IsNullOrEmpty(certificateText))
			{
				throw new ArgumentException("Certificate text must not be null or empty.", "certificateText");
			}
			var cert = GetCertificate(certificateText);
			return GetLicenses(cert);
		}

		/// <summary>
		/// Obtains LicenseIntance[] from a certificate.
		/// </summary>
		/// <param name="certificate"></param>
		/// <returns>An array of license instance objects.</returns>
		public static LicenseInstance[] GetLicenses(X509Certificate2 certificate)
		{
			var list = GetLicenses(certificate, new List<LicenseInstance>());
			return list == null ? null : list.ToArray();
		}

		/// <summary>
		/// Obtains LicenseIntance[] from a certificate.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="certificate"></param>
		/// <param name="licenses"></param>		
		/// <returns>An array of license instance objects.</returns>
		internal static T GetLicenses<T>(X509Certificate2 certificate, T licenses) where T : ICollection<LicenseInstance>
		{
			try
			{
				return GetNewStyleLicenses(certificate, licenses);
			}
			catch (LicenseNotFoundException)
			{
				// Move to old-style licenses if we didn't find the new-style ones
				var license = GetLegacyLicense(certificate);
				licenses.Add(license);
			}
			return licenses;
		}

		/// <summary>
		/// Obtains license from a certificate using legacy format.
		/// </summary>
		/// <param name="certificate"></param>
		/// <returns></returns>
		private static LicenseInstance GetLegacyLicense(X509Certificate2 certificate)
		{
			string license = null, id = null;
			int count = 0;

			foreach (X509Extension ext in certificate.Extensions)
			{
				if (ext.Critical)
				{
					switch (ext.Oid.Value)
					{
						case LicenseNameExtensionOid:
							license = DecodeASN1(ext.RawData);
							break;
						case ProductIdExtensionOid:
							id = DecodeASN1(ext.RawData);
							break;
						case CountExtensionOid:
							// The count is decoded as hex digits, so 0x0A becomes "0A" and parses
							// to 10; a value that fails to parse leaves count at 0.
							int.TryParse(DecodeASN1(ext.RawData), NumberStyles.HexNumber, null, out count);
							break;
					}
				}
			}

			// If we didn't find a license, it means it's an invalid certificate
			if (license == null && id == null && count == 0)
			{
				throw new LicenseNotFoundException();
			}

			return new LicenseInstance(
				license /* name */,
				(string.IsNullOrEmpty(id)) ? Guid.Empty : new Guid(id),
				count,
				LicenseInstanceType.Legacy,
				certificate.NotBefore,
				certificate.NotAfter,
				DateTime.MinValue /* termination */,
				certificate.Thumbprint,
				certificate.Thumbprint,
                "1.1" /* version */,
                null /* no license text, since they are loaded from certificate*/);
		}

		/// <summary>
		/// Obtains licenses from a certificate using new-style XML format.
		/// </summary>
		/// <param name="certificate"></param>
		/// <returns></returns>
		private static LicenseInstance[] GetNewStyleLicenses(X509Certificate2 certificate)
		{
			return GetNewStyleLicenses(certificate, new List<LicenseInstance>()).ToArray();
		}

		/// <summary>
		/// Obtains licenses from a certificate using new-style XML format.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="certificate"></param>
		/// <param name="licenses"></param>
		/// <returns></returns>
		private static T GetNewStyleLicenses<T>(X509Certificate2 certificate, T licenses) where T : ICollection<LicenseInstance>
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}

			var extension = certificate.Extensions
				.Cast<X509Extension>()
				.FirstOrDefault(ext => ext.Critical && ext.Oid.Value == AllLicensesExtensionOid);

			// The license document was not found, so throw an exception.
			if (extension == null)
			{
				throw new LicenseNotFoundException();
			}

			var document = new XmlDocument { XmlResolver = null };
			document.LoadXml(DecodeASN1(extension.RawData));
			// Only license elements under a licenses root with version 6.1 are read; other
			// versions yield no licenses and no error.
			var nodeList = document.SelectNodes(@"/licenses[@version=""" + LicenseCertificateVersion + @"""]/license");
			if (nodeList != null)
			{
				foreach (XmlNode node in nodeList)
				{
					DateTime aupDate, terminationDate;
					try
					{
						// A missing or unparsable date makes the indexer or conversion throw, and
						// the date then falls back to MinValue.
						aupDate = Convert.ToDateTime(node.Attributes["aupDate"].Value);
					}
					catch
					{
						aupDate = DateTime.MinValue;
					}
					try
					{
						terminationDate = Convert.ToDateTime(node.Attributes["terminationDate"].Value);
					}
					catch
					{
						terminationDate = DateTime.MinValue;
					}

					// The NotAfter argument position receives the aupDate here, unlike the legacy
					// path, which passes the certificate's NotAfter.
					LicenseInstance license = new LicenseInstance(
						node.Attributes["productName"].Value,
						new Guid(node.Attributes["productGuid"].Value),
						Convert.ToInt32(node.Attributes["count"].Value),
						(LicenseInstanceType)Enum.Parse(typeof(LicenseInstanceType), node.Attributes["type"].Value, true),
						certificate.NotBefore,
						aupDate,
						terminationDate,
						certificate.Thumbprint,
						certificate.Thumbprint,
                        "1.1" /* version */,
                        null /* no license text, since they are loaded from certificate*/);

					licenses.Add(license);
				}
			}
			return licenses;
		}

		/// <summary>
		/// Returns the value of a certificate extension by decoding the ASN.1 format.
		///
		/// Sample format: 0E : 0111000110101110010010010100100100110100 = q.I$I4
		/// Number of bytes for item : raw data (in hex)
		/// </summary>
		/// <param name="sBytes"></param>
		/// <returns></returns>
		private static string DecodeASN1(byte[] sBytes)
		{
			// The second byte is the DER length; below 0x80 it is the length itself, so the value
			// starts at offset 2. With 0x81 to 0x84 the length uses 1 to 4 more bytes, moving the
			// start to offset 3 to 6.
			byte size = sBytes[1];
			int skip = -1;
			if ((size & 0x80) > 0)
			{
				switch (size)
				{
					case 0x81:
						skip = 3;
						break;
					case 0x82:
						skip = 4;
						break;
					case 0x83:
						skip = 5;
						break;
					case 0x84:
						skip = 6;
						break;
				}
			}
			else
			{
				skip = 2;
			}

			// Lengths with five or more length bytes, and the indefinite form 0x80, are rejected.
			if (-1 == skip)
			{
				throw new Exceptions.BrireRenException("Certificate Extension for License has unknown format");
			}

			byte[] bytes = new byte[sBytes.Length - skip];
			Array.Copy(sBytes, skip, bytes, 0, bytes.Length);

			byte sType = sBytes[0];
			// integer type
			if (Asn1Integer == sType)
			{
				// Integer bytes are rendered as uppercase hex pairs, for example 01 2C becomes
				// "012C".
				return bytes.Aggregate(string.Empty, (current, t) => current + Convert.ToInt32(t).ToString("X2"));
			}

			// IA5String type
			if (Asn1IA5String == sType)
			{
				UTF8Encoding encoding = new UTF8Encoding();
				return encoding.GetString(bytes);
			}
			throw new Exceptions.BrireRenException("Certificate Extension for License has unknown format");
		}

		/// <summary>
		/// Returns true if the contents are a certificate, false otherwise. TYPICALLY for use with a license file that the user is trying to install.
		/// </summary>
		/// <param name="fileContents">File contents.</param>
		private static bool IsCertificate(string fileContents)
		{
			// License text counts as a certificate only if it has the begin marker and is not an
			// XML document carrying a fulfillment_id element.
			if (!fileContents.Contains(BeginCertificateMarker))
				return false;
			if (fileContents.StartsWith(@"<?xml") && fileContents.Contains(@"<fulfillment_id>"))
				return false;
			return true;
		}

		/// <summary>
		/// Removes the given license certificate from the certificate store.
		/// If the certificate cannot be found in the store, or an exception occurs, false is returned.
		/// </summary>
		/// <param name="licenseInstance">An instance of a license.</param>
		/// <returns></returns>
		public static bool RemoveCertificate(LicenseInstance licenseInstance)
		{
			X509Store store = new X509Store(BrarezaStoreName, StoreLocation.LocalMachine);
			try
			{
				store.Open(OpenFlags.ReadWrite);
				foreach (X509Certificate2 cert in store.Certificates)
				{
					// Certificate licenses use the certificate thumbprint as their instance id.
					if (cert.Thumbprint == licenseInstance.InstanceId)
					{
						store.Remove(cert);
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				// Don't re-throw an exception. This prevents the delete license UI from erroring out.
				EventLog.ReportException("Can not remove certificate from certificate store.\n", ex);
			}
			finally
			{
				store.Close();
			}
			return false;
		}

		/// <summary>
		/// Determines how legacy license certificates and slic license files will be treated when retrieving instances of installed licenses.
		/// </summary>
		[Flags]
		public enum LicenseMode
		{
			/// <summary>
			/// Use only legacy license certificates. Do not use slic license files.
			/// </summary>
			Certificate = 1,
			/// <summary>
			/// Use only slic license files. Do not use legacy license certificates.
			/// </summary>
			Slic = 2,
			/// <summary>
			/// Use both legacy license certificates and slic license files.
			/// </summary>
			All = Certificate | Slic
		}

		private static readonly TimedValue<LicenseMode> LegacyLicensesRegistryValue = new TimedValue<LicenseMode>(
			TimeSpan.FromSeconds(5), // cache the value for 5 seconds 
			delegate
			{
				LicenseMode mode = LicenseMode.All;
				try
				{
					using (var rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brareza"))
					{
						if (rk != null)
						{
							object value = rk.GetValue(@"LegacyLicenses");
							// A missing key or value keeps the default All.
							string text = (value != null) ? value.ToString() : "";
							if (!string.IsNullOrEmpty(text))
							{
								// An unparsable value leaves mode as All only because TryParse
								// failed before assigning; a numeric string such as "1" parses to
								// the matching flag.
								Enum.TryParse(text, out mode);
							}
						}
					}
				}
				catch
				{
					// Ignore all exceptions
				}
				return mode;
			});

		/// <summary>
		/// Gets/Sets how legacy license certificates and slic license files will be treated 
		/// when retrieving instances of installed licenses.
		/// Modifies the registry to store the value.
		/// A common value to set is <see cref="LicenseMode.All"/>, which allows both legacy and slic licenses to be read.
		/// This is the default setting.
		/// </summary>
		public static LicenseMode LegacyLicenses
		{
			get
			{
				return LegacyLicensesRegistryValue.Value;
			}
			set
			{
				try
				{
					using (var rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brareza", true))
					{
						if (rk != null)
						{
							rk.SetValue("LegacyLicenses", (int)value);
							// Clears the cache so the next read picks up the new value without
							// waiting out the five seconds; if the key does not exist nothing is
							// written and the cache is kept.
							LegacyLicensesRegistryValue.Reset();
						}
					}
				}
				catch
				{
					// Ignore all exceptions
				}
			}
		}
        /// <summary>
        /// Obtains installed licenses based on legacy licenses mode
        /// </summary>
        /// <returns></returns>
        public static LicenseInstance[] GetInstalledLicenseInstances()
		{
			using (var profiler = CodeProfiler.StartProfiling(LogCategory, "GetInstalledLicenseInstances"))
			{
				// Grab legacy licenses mode
				LicenseMode mode = LegacyLicenses;

				var licenses = new List<LicenseInstance>(15);

				// Read certificate store if required
				if ((mode & LicenseMode.Certificate) != 0)
				{
                    GetInstalledLicenseInstancesFromCertStore<List<LicenseInstance>>(licenses);
                    
                }

				// Read slic store if required
				if ((mode & LicenseMode.Slic) != 0)
				{
                    // Passing unique as true skips SLIC licenses already equal to ones read from
                    // the certificate store.
                    GetInstalledLicenseInstancesFromSlicStore<List<LicenseInstance>>(licenses, true);                }

				// sort the list in order or how the license should be used
				if (licenses.Count > 1)
				{
					licenses.Sort();
				}
				if (profiler != null) CodeProfiler.AttachCount(profiler, "licenses", licenses);
				return licenses.ToArray();
			}
		}
        /// <summary>
        /// Get License moethod that decides which mechanism to use (i.e. legacy or SLIC) based on settings and provded license text
        /// </summary>
        /// <param name="certificateText"></param>
        /// <returns></returns>
        public static LicenseInstance[] GetLicenses(string certificateText)
		{
			// With both modes on, text is read as SLIC unless it looks like a certificate; with
			// only SLIC enabled, certificates are also given to the SLIC reader.
			if((LegacyLicenses & LicenseMode.Slic) != 0)
			{
				if((LegacyLicenses & LicenseMode.Certificate) == 0 || !IsCertificate(certificateText))
				{
					return GetSlicLicenses(certificateText);
				}
			}

			if((LegacyLicenses & LicenseMode.Certificate) != 0)
			{
				return GetCertificateLicenses(certificateText);
			}

			return Brareza.Common.Collections.Generic.EmptyArray<LicenseInstance>.Instance;
		}
        /// <summary>
        /// Install a license encoded in the certificateText
        /// </summary>
        /// <param name="licenseText"></param>
        public static void InstallLicenseImpl(string licenseText)
		{
			// Text that is not a certificate, or any text when certificate mode is off, is
			// installed as a SLIC license.
			if((LegacyLicenses & LicenseMode.Certificate) != 0 && IsCertificate(licenseText))
			{
				InstallCertificateImpl(licenseText);
			}
			else
			{
				InstallSlicImpl(licenseText);
			}
		}

		/// <summary>
		/// Filters out redundant or incompatible license instances.
		/// This includes instances that prohibit downgrades.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="instances"></param>
		/// <returns></returns>
		internal static IEnumerable<T> FilterLicenses<T>(IEnumerable<T> instances) where T: ILicenseInstanceEx
		{
			// First, group by various license Guids

			var groups = new Dictionary<Guid, List<T>>();
			foreach (var instance in instances)
			{
				List<T> list;
				if (!groups.TryGetValue(instance.LicenseGuid, out list))
				{
					list = new List<T>();
					groups[instance.LicenseGuid] = list;
				}

				// Check for SLIC 2.0 license upgrades, which increase number of seats AND bump the date in a single license.
				// We need to filter these out, as some code may be unable to process such a license.
				if (instance.Version == License.SlicVersionUpgrade && list.Any(l => l.Version > License.SlicVersionUpgrade && l.Count == instance.Count))
				{
					// Skip this instance - could not use it
					continue;
				}

				// Then filter out legacy licenses if we have SLIC-based versions
				if (instance.Version > License.SlicVersionUpgrade)
				{
					// A newer-version instance removes upgrade-version instances with the same
					// count that came before it.
					list.RemoveAll(l => l.Version == License.SlicVersionUpgrade && l.Count == instance.Count);
				}

				// Then just append the new license
				list.Add(instance);
			}

			// Grab the key based on serial number and license GUID

			var dictionary = new Dictionary<string, T>();
			foreach (var instance in groups.Values.SelectMany(l => (IEnumerable<T>)l))
			{
				T current;
				// Serial number plus license GUID forms the key; for equal keys the later instance
				// replaces the current one unless the current has a later AUP or termination date,
				// or the same date and a larger count.
				string v = instance.SerialNumber + instance.LicenseGuid.ToString();
				if (!dictionary.TryGetValue(v, out current)
					||
					!(current.HasAupDate && (current.AupDate > instance.AupDate || (instance.AupDate == current.AupDate && current.Count > instance.Count)))
					&&
					!(current.HasTerminationDate && (current.TerminationDate > instance.TerminationDate || (instance.TerminationDate == current.TerminationDate && current.Count > instance.Count)))
					)
				{
					dictionary[v] = instance;
				}
			}

			// Now build the final list of instances, ordering by lowest number of days first.

			return dictionary.Values.OrderBy(l => LicenseInstance.GetDaysLeft(l));
		}

		#region [Misc. utility methods]
		/// <summary>
		/// Convert to the right data type, i.e. string to a decimak, because you don't know the data 
		/// type at compile time, all it does is cast it to the right dataype and sets the value, this should not fail since 
		/// xml does not care about the data types and its a string sen or recv 
		/// </summary>
		[CLSCompliant(false)]
		public static T GetNodeValue<T>(this XmlNode node, string nodeName) where T: IConvertible
		{
			XmlNode tempNode = node != null ? node.SelectSingleNode(nodeName) : null; 
			if(tempNode != null)
			{
				return (T)Convert.ChangeType(tempNode.InnerText, typeof(T));
			}

			return default(T);

		}

		/// <summary>
		/// Convert to the right data type, i.e. string to a decimak, because you don't know the data 
		/// type at compile time, all it does is cast it to the right dataype and sets the value, this should not fail since 
		/// xml does not care about the data types and its a string sen or recv 
		/// </summary>
		public static T GetEnumValue<T>(this XmlNode node, string nodeName)
		{
			string strVal = GetNodeValue<string>(node, nodeName);
			// Throws when the node is missing, since Enum.Parse gets null.
			return (T)Enum.Parse(typeof(T), strVal);
		}

		/// <summary>
		/// Retrieves date from XML node. If date not specified, return default date that is passed with defValue,
		/// </summary>
		public static DateTime GetDateTime(this XmlNode node, string nodeName, DateTime defValue)
		{
			DateTime? dateTime = GetDateTime(node, nodeName);
			return dateTime ?? defValue;
		}

		/// <summary>
		/// Retrieves date from XML node. If no date exists an empty value is returned.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public static DateTime? GetDateTime(this XmlNode node, string nodeName)
		{
			string strVal = GetNodeValue<string>(node, nodeName);

			DateTime dtt;
			// Only dates in the license date format parse; anything else gives null, and the other
			// overload then returns its default.
			if (!string.IsNullOrEmpty(strVal) && DateTime.TryParseExact(strVal, License.strLicenseDateFormat, null, DateTimeStyles.AssumeLocal, out dtt))
			{
				return dtt;
			}
			return null;
		}
        private static IEnumerable<LicenseInstance> EnumLicenses(ILicenseManagerPersist lm, string licenses)
		{
			// Licenses are ordered by expiration days before filtering, which sets which duplicate
			// FilterLicenses sees first.
			return FilterLicenses(lm.EnumLicenses(licenses).OrderBy(l => l.ExpirationDays).Select(lic =>
			{
				try
				{
					Guid id;
					// Only licenses whose feature name is a GUID are kept; the others and any that
					// fail to convert become null and are filtered out before FilterLicenses.
					if (Guid.TryParse(lic.FeatureName, out id))
					{
						return new LicenseInstance(lic);
					}
				}
				catch (Exception)
				{
					EventLog.ReportWarning("Cannot load SLIC license: " + GetSlicInfo(lic));
				}
				return null;
			}).Where(l => l != null));
		}

		/// <summary>
		/// Describes a SLIC license for logging.
		/// </summary>
		/// <param name="lic"></param>
		/// <returns></returns>
		private static string GetSlicInfo(ILicenseInfo lic)
		{
			string info = string.Empty;
			try
			{
				info += "featureName=" + lic.FeatureName;
			}
			catch { }
			try
			{
				info += ", id=" + lic.GetNamedOption("fulfillment_id");
			}
			catch { }

			return info;
		}

		/// <summary>
		/// Reads SLIC licenses persisted in the store.
		/// </summary>
		public static IEnumerable<LicenseInstance> GetInstalledLicenseInstancesFromSlicStore()
		{
			var licenses = GetInstalledLicenseInstancesFromSlicStore(new List<LicenseInstance>(5), false);
			return licenses ?? Enumerable.Empty<LicenseInstance>();
		}

		/// <summary>
		/// Reads the licenses from slic store and passes them to the licenses collection of interest.
		/// </summary>
		/// <typeparam name="T">Table of interest.</typeparam>
		/// <param name="licenses">The instance of the license table of interest.</param>
		/// <param name="unique"></param>
		/// <returns></returns>
		internal static T GetInstalledLicenseInstancesFromSlicStore<T>(T licenses, bool unique = false) where T: ICollection<LicenseInstance>
		{
			using (var profiler = CodeProfiler.StartProfiling(LogCategory, "GetInstalledLicensesFromSlicStore"))
			{
				if (profiler != null) CodeProfiler.Attach(profiler, "unique", unique);
				int count = licenses.Count;
				try
				{
					using (ILicenseManagerPersist lm = SLicFactory.GetLicenseManagerPersist())
					{
						var licenseFile = lm.GetConsolidatedLicenseFile(true);
						if (!string.IsNullOrEmpty(licenseFile))
						{
							foreach (var license in GetInstalledLicenseInstanceFromSlicStore(lm, licenseFile))
							{
								if (!unique || !licenses.Contains(license))
								{
									licenses.Add(license);
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					EventLog.ReportException("Exception occurred while opening SLIC store.", ex);
				}

				if (profiler != null) CodeProfiler.Attach(profiler, "licenses", licenses.Count - count);
				return licenses;
			}
		}

		/// <summary>
		/// Reads SLIC licenses injested from consolidated store and converts it to the SLIC licenses in table format.
		/// </summary>
		/// <param name="lm"></param>
		/// <param name="licenses"></param>
		/// <returns></returns>
		private static IEnumerable<LicenseInstance> GetInstalledLicenseInstanceFromSlicStore(ILicenseManagerPersist lm, string licenses)
        {
			return EnumLicenses(lm, licenses);
		}

		/// <summary>
		/// Installs the given slic license.
		/// </summary>
		/// <param name="license">The slic license to install.</param>
		public static void InstallSlicImpl(string license)
		{
			using (ILicenseManagerPersist lm = SLicFactory.GetLicenseManagerPersist())
			{
				lm.InstallLicense(license);
			}
		}

		/// <summary>
		/// Removes SLIC license.
		/// </summary>
		/// <param name="licenseInstance">Instance of license to remove</param>
		/// <returns>True means license removed.</returns>
		public static bool RemoveSlic(LicenseInstance licenseInstance)
		{
			try
			{
				using (ILicenseManagerPersist lm = SLicFactory.GetLicenseManagerPersist())
				{
					var files = Directory.GetFiles(lm.LicenseDir);
					foreach (var file in files)
					{
						var licDoc = new XmlDocument { XmlResolver = null };
						var fileContents = lm.ReadLicenseFile(file);
						// Files shorter than the BOM are skipped. The BOM test compares each char
						// as a byte, so it only matches when the reader returned the BOM bytes as
						// separate chars.
						if (string.IsNullOrEmpty(fileContents) || fileContents.Length < _bom.Length) continue;
						if (!_bom.Where((t, i) => (byte)fileContents[i] != t).Any())
						{
							fileContents = fileContents.Remove(0, _bom.Length);
						}
						licDoc.LoadXml(fileContents);

						var namespaceManager = new XmlNamespaceManager(licDoc.NameTable);
						// The document's own namespace is bound to the lic prefix so the XPath
						// queries work whether or not the file uses a namespace.
						namespaceManager.AddNamespace("lic", licDoc.DocumentElement.NamespaceURI);

						var instanceId = licenseInstance.InstanceId.ToLowerInvariant();
						var fidNodes = licDoc.SelectNodes("//lic:license/lic:fulfillment_id", namespaceManager);
						// Matching is case-insensitive and by containment, so the first
						// fulfillment id that contains the instance id is removed.
						var fidNode = fidNodes == null ? null : fidNodes.Cast<XmlNode>().FirstOrDefault(node => node.InnerText.ToLowerInvariant().Contains(instanceId));
						if (fidNode != null)
						{
							var licensesNode = licDoc.SelectSingleNode("//lic:licenses", namespaceManager);
							// With other children left only this license element is removed and
							// the file rewritten; otherwise the whole file is deleted.
							if (licensesNode != null && licensesNode.ChildNodes.Count > 1)
							{
								licensesNode.RemoveChild(fidNode.ParentNode);
								licDoc.Save(file);
							}
							else
							{
								File.Delete(file);
							}
							return true;
						}
					}
					
				}
			}
			catch (Exception ex)
			{
				// Don't re-throw an exception. This prevents the delete license UI from erroring out.
				EventLog.ReportException("Exception occurred during SLIC license removal.", ex);
			}
			return false;
		}

		/// <summary>
		/// Gets SLIC licenses from the given license text.
		/// </summary>
		/// <param name="licenseText"></param>
		/// <returns>Array of licenses obtained from given text.</returns>
		public static LicenseInstance[] GetSlicLicenses(string licenseText)
		{
			if (string.IsNullOrEmpty(licenseText))
			{
				throw new ArgumentException("Slic license text must not be null or empty.", "licenseText");
			}
			using (var lm = SLicFactory.GetLicenseManagerPersist())
			{
				return EnumLicenses(lm, licenseText).ToArray();
			}
		}
        #endregion

		/// <summary>
		/// Wraps a value in a reference type.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		internal sealed class Boxer<T>
		{
			public readonly T Value;

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			public Boxer(T value)
			{
				Value = value;
			}

			public override string ToString()
			{
				return "{" + (Value != null ? Value.ToString() : null) + "}";
			}
		}

		/// <summary>
		/// Caches a retrieved value for a limited period of time.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		internal class TimedValue<T>
		{
			private readonly TimeSpan _timeout;
			private readonly Func<T> _retrieve;
			/// <summary>
			/// Boxing lets null mean not loaded even when T is a value type or the retrieved value
			/// itself is null.
			/// </summary>
			private volatile Boxer<T> _value;
			private DateTime _expiration = DateTime.MinValue;

			public TimedValue(TimeSpan timeout, Func<T> retrieve)
			{
				_timeout = timeout;
				_retrieve = retrieve;
			}

			public T Value
			{
				get
				{
					lock (this)
					{
						DateTime now = DateTime.UtcNow;
						// The retrieve delegate runs under the lock, so concurrent readers wait
						// for one reload instead of each reading the source.
						if (_value == null || now >= _expiration)
						{
							_value = new Boxer<T>(_retrieve());
							// The expiry uses UTC so local clock changes such as daylight saving
							// do not shorten or lengthen the cache period.
							_expiration = now + _timeout;
						}
						return _value.Value;
					}
				}
			}

			public void Reset()
			{
				lock (this)
				{
					_value = null;
				}
			}
		}
    }
}
