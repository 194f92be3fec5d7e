/*
 * Recognises an executable that carries an embedded archive, carves that archive out, and turns
 * its MSI into component details and an install command. ExtractArchiveFromBinary scans the first
 * chunks of the executable for one of two byte signatures. It records which one matched in
 * _packageType and copies the bytes from that point into a temporary sep.zip, which
 * SevenZipArchive then opens. IsSoftwareInstallationFile accepts the file by the carved archive's
 * entry names, and GetComponentDetails hands the first .msi entry to
 * MsiSoftwareInstallationFileResource and keeps its version in _version. GeneratePrograms reads
 * both fields, so its command line depends on GetComponentDetails having run on the same instance
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.SoftwareManagement.Constants;
using SevenZipWrapper;
using Path = System.IO.Path;
using Guids = Brareza.SoftwareManagement.Constants.Guids;

namespace Brareza.SoftwareManagement.Resources {
    [Serializable]
    [Guid("C808E979-9E10-4DDB-ABDA-B6BC7A8E1189")]
    public class SEPWindowsInstallatiuonFileResource : ExeSoftwareInstallationFileResource, ISEPInstallationFileResource {
        /// <summary>
        /// Byte signatures searched for by ExtractArchiveFromBinary, tagged Zip and SevenZip
        /// respectively in its pattern list.
        /// </summary>
        private static readonly byte[] _zipSignature = {0x50, 0x4B, 0x03, 0x04, 0x14};
        private static readonly byte[] _7zipSignature = {0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C};
        /// <summary>
        /// Fixed file name given to the carved archive inside each per-call temporary folder.
        /// </summary>
        private static string _zipArchiveName = "sep.zip";
        /// <summary>
        /// Per instance, so the version read by GetComponentDetails belongs to this resource and is
        /// what GeneratePrograms later tests.
        /// </summary>
        [NonSerialized]
        private string _version;
        private BrarezaResourceManager rm = new BrarezaResourceManager(typeof(SEPWindowsInstallatiuonFileResource));
        /// <summary>
        /// Set by ExtractArchiveFromBinary when a signature is found; keeps its previous value when
        /// none is.
        /// </summary>
        private PackageType _packageType;

        public enum PackageType {
            Unknown,
            Zip,
            SevenZip
        }

        /// <summary>
        /// One match from PatternAt: the package type of the pattern and the offset in the searched
        /// buffer where it starts.
        /// </summary>
        private class PatternInfo {
            public PackageType PackageType { get; set; }
            public int Position { get; set; }
        }

        private class PackagePattern {
            public PackageType PackageType { get; set; }
            public byte[] Pattern { get; set; }
        }
        /// <summary>
        /// Lazily yields a match for every offset in source where any pattern begins, in offset
        /// order and in pattern order within one offset, then a final sentinel with Unknown type
        /// and Position -1, so FirstOrDefault never sees an empty sequence. Each offset
        /// re-enumerates source with Skip and Take; near the end of the buffer Take returns fewer
        /// bytes than the pattern and the comparison fails.
        /// </summary>
        private static IEnumerable<PatternInfo> PatternAt(byte[] source, ICollection<PackagePattern> patterns) {
            for (int i = 0; i < source.Length; i++)
                foreach (PackagePattern pattern in patterns)
                    if ((source.Skip(i).Take(pattern.Pattern.Length)).SequenceEqual(pattern.Pattern))
                        yield return new PatternInfo() { PackageType = pattern.PackageType, Position = i };
            yield return new PatternInfo() { PackageType = PackageType.Unknown, Position = -1 };
        }

        /// <summary>
        /// Parses _version as major.minor.build and returns true up to and including 14.2.1015: for
        /// example "14.1.9" and "14.2.1015" give true, "14.2.1016" and "15.0.0" give false. A null
        /// or empty version, fewer than three parts, or any non-numeric part among the first three
        /// gives false.
        /// </summary>
        private bool IsVersionLessThanFourteenTwo() {
            bool IsLessThanFourteenTwo = false;

            if (!string.IsNullOrEmpty(_version)) {
                string[] parts = _version.Split('.');
                int major, minor, build;
                if (parts.Length > 2 &&
                    Int32.TryParse(parts[0], out major) &&
                    Int32.TryParse(parts[1], out minor) &&
                    Int32.TryParse(parts[2], out build) &&
                    ((major < 14) || ((major == 14) && (minor < 2)) || ((major == 14) && (minor == 2) && (build <= 1015)))) {
                    IsLessThanFourteenTwo = true;
                }
            }

            return IsLessThanFourteenTwo;
        }

        /// <summary>
        /// Copies the archive embedded in filePath to extractTo/sep.zip and returns whether a
        /// signature was found. The file is read in 1024-byte chunks; in the chunk holding a
        /// signature, output starts at its offset, and every later chunk is copied whole. The
        /// destination file is opened before the search, so it exists even when false is returned.
        /// </summary>
        private bool ExtractArchiveFromBinary(string filePath, string extractTo) {
            bool found = false;
            using (FileStream fs = File.OpenRead(filePath)) {
                using (FileStream outStream = File.OpenWrite(Path.Combine(extractTo, _zipArchiveName))) {
                    BinaryReader reader = new BinaryReader(fs);
                    BinaryWriter writer = new BinaryWriter(outStream);

                    byte[] temp = new byte[1024];
                    int read;
                    int pos = 0;
                    // pos is the running count of bytes read so far, including the chunk just
                    // read.
                    while ((read = fs.Read(temp, 0, 1024)) > 0) {
                        int signatureIndex = 0;
                        pos += read;

                        // The limit is tested after pos is advanced, so with full 1024-byte reads
                        // the chunk that brings the total to 260 KB is not searched, leaving the
                        // first 259 chunks as the search range.
                        if (!found) {
                            // Restrict search for the start of the archive to the first 260KB. If we don't find it in the first 260KB, it doesn't exist.
                            // doing this makes the search quick.
                            if (pos >= 260 * 1024)
                                return false;

                            // Only the earliest match in the chunk counts; the sentinel's Position
                            // of -1 fails the test below.
                            PatternInfo info = PatternAt(temp, new PackagePattern[] {
                                new PackagePattern() {PackageType = PackageType.Zip, Pattern = _zipSignature},
                                new PackagePattern() {PackageType = PackageType.SevenZip, Pattern = _7zipSignature}
                            }).FirstOrDefault();

                            // Position < read skips matches in the tail of temp that still holds
                            // bytes from an earlier, longer read.
                            if (info != null && info.Position >= 0 && info.Position < read) {
                                found = true;
                                _packageType = info.PackageType;
                                signatureIndex = info.Position;
                            }
                        }

                        // signatureIndex is reset to 0 for every chunk, so only the chunk
                        // containing the signature is trimmed.
                        if (found)
                            outStream.Write(temp, signatureIndex, read - signatureIndex);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Accepts only files with a .exe extension, compared case-insensitively, whose carved
        /// archive has exactly two entries named sep64.msi, sep.msi or setup.exe in any letter
        /// case; one match, all three, or a repeated name fails the count. Each call works in a
        /// fresh GUID-named folder under TemporaryArchiveFolder, deleted in the finally block on
        /// every return path, and any exception yields false. As a side effect _packageType is
        /// updated.
        /// </summary>
        public override bool IsSoftwareInstallationFile(string filename) {
            string ext = Path.GetExtension(filename);
            if (string.IsNullOrEmpty(ext) || string.Compare(ext, ".exe", StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            string workingDir = TemporaryArchiveFolder;

            string tempDir = Path.Combine(workingDir, Guid.NewGuid().ToString());

            try {
                Directory.CreateDirectory(tempDir);

                if (!ExtractArchiveFromBinary(filename, tempDir))
                    return false;

                List<string> expected = new List<string>();
                using (SevenZipArchive zip = new SevenZipArchive(Path.Combine(tempDir, _zipArchiveName))) {
                    foreach (ArchiveEntry entry in zip) {
                        if (string.Compare(entry.FileName, "sep64.msi", StringComparison.OrdinalIgnoreCase) == 0 ||
                            string.Compare(entry.FileName, "sep.msi", StringComparison.OrdinalIgnoreCase) == 0 ||
                            string.Compare(entry.FileName, "setup.exe", StringComparison.OrdinalIgnoreCase) == 0) {
                            expected.Add(entry.FileName.ToLower());
                        }
                    }
                }

                if (expected.Count == 2)
                    return true;
            } catch (Exception) {
                return false;
            } finally {
                Directory.Delete(tempDir, true);
            }

            return false;
        }

        /// <summary>
        /// Generate software programs based upon a file path
        /// </summary>
        /// <param name="strPath">
        /// The path used to generate software commands.
        /// </param>
        /// <returns>
        /// A list of guids pertaining to the software commands generated.
        /// </returns>
        public override SoftwareManagementCollection GeneratePrograms(string strPath) {
            // Create on install command
            SoftwareManagementCollection collection = new SoftwareManagementCollection();

            SoftwareCommandLine installCommand = null;
            List<BrarezaString> lstAlts = new List<BrarezaString>();

            // The command runs the executable by this resource's Name unless a non-empty
            // LocationWithinManagedPackage gives its path inside the package.
            string filePath = Name;
            if (LocationWithinManagedPackage != null && !"".Equals(LocationWithinManagedPackage))
                filePath = LocationWithinManagedPackage;

            Random random = new Random();
            installCommand = (SoftwareCommandLine)Item.CreateInstance(typeof(SoftwareCommandLine).GUID);
            installCommand.Name = rm.GetString("cmdInstall");
            installCommand.RequiresPackage = true;
            installCommand.PackageGuid = SoftwarePackage;

            // 7ZIP may throw file in use error if SEP is already installed. SEP fixed in 14.2-1015. 
            if (_packageType == PackageType.SevenZip && IsVersionLessThanFourteenTwo()) {
                // The extra switches are used only when the last carved archive was the SevenZip
                // type and _version, set by GetComponentDetails, is 14.2.1015 or lower; otherwise,
                // including when _version is unset, the plain silent form below is used. The
                // echoed random number makes the command text vary from one call to the next.
                installCommand.CommandLine = string.Format("cmd.exe /C echo {0} & \"{1}\" -y -gm2 -InstallPath=\"%TEMP%\\SEP\" /v\"/qn\"", random.Next(), filePath);
            } else {
                installCommand.CommandLine = string.Format("cmd.exe /C echo {0} & \"{1}\" /v\"/qn\"", random.Next(), filePath);
            }

            installCommand.Description = rm.GetString("cmdInstallDesc");
            installCommand.CommandLineType = CommandLineTypes.Install;
            installCommand.IsDefault = true;
            // Only this one command is generated; it is marked as the default install command and
            // created under Guids.Product before its Guid is recorded below.
            installCommand.Create(Guids.Product);

            // Pairs the command's Guid with resource keys for its name and description, which
            // SetNameAndDescription receives together with this resource's Name.
            lstAlts.Add(new BrarezaString(installCommand.Guid, "installExe.cmdInstall.name"));
            lstAlts.Add(new BrarezaString(installCommand.Guid, "installExe.cmdInstall.description"));

            collection.Add(installCommand.Guid);

            SoftwareCommandLine.SetNameAndDescription(lstAlts, Name);

            return collection;
        }

        /// <summary>
        /// Returns a populated structure of file details.
        /// </summary>
        /// <param name="sFilePath">
        /// The path to the file where the details are to be extracted
        /// </param>
        /// <returns>
        /// A a component container populated with the queried data.
        /// </returns>
        public override ComponentDetails GetComponentDetails(string sFilePath) {
            // Returns details for the first .msi entry in the carved archive, reading its metadata
            // through MsiSoftwareInstallationFileResource and then replacing the detection and
            // applicability rules. The result of ExtractArchiveFromBinary is not checked; if
            // opening sep.zip or any later step throws, the exception is swallowed. With no .msi
            // entry or after an exception, a new empty ComponentDetails is returned, and the
            // temporary folder is deleted in either case.
            string workingDir = TemporaryArchiveFolder;

            // Create a subdir & place a copy of the file we are trying to extract the MSI info from.
            string tempDir = Path.Combine(workingDir, Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDir);

            try {
                // Extract the archive into the temp directory
                ExtractArchiveFromBinary(sFilePath, tempDir);

                using (SevenZipArchive archive = new SevenZipArchive(Path.Combine(tempDir, _zipArchiveName))) {
                    foreach (ArchiveEntry entry in archive) {
                        if (entry.FileName.EndsWith(".msi", StringComparison.OrdinalIgnoreCase)) {
                            // Utilize the output of the MSI specific code
                            MsiSoftwareInstallationFileResource msiResource = new MsiSoftwareInstallationFileResource();
                            string contentDir = Path.Combine(tempDir, "Content");
                            Directory.CreateDirectory(contentDir);
                            // Only the matching entry is extracted, into a Content subfolder; the
                            // MSI is then read from there using the entry's file name without its
                            // folder part.
                            archive.Extract(entry, contentDir);
                            ComponentDetails composedDetails = msiResource.GetComponentDetails(Path.Combine(contentDir, Path.GetFileName(entry.FileName)));

                            // Detection Rule XML
                            _version = composedDetails.Version;
                            // The detection rule matches an installed product with the MSI's
                            // upgrade code, written in braces by the "B" format, at the same or a
                            // higher version than the one just read. _version is stored just
                            // before this, so a later GeneratePrograms call on this instance can
                            // compare it.
                            composedDetails.DetectionRuleXml = "<ruleset type='Smart'><Prereqs></Prereqs><and><rule engine='{dc9b3e4c-7273-4e88-981a-f27826ce8aee}'><detection version='7.0' legacy62RuleProvider='standard'><installed><expression><msiUpgradeCode upgradeCode='" +
                            msiResource.MsiUpgradeCode.ToString("B") + "' versionStatus='HIGHER_OR_SAME'><version>" + composedDetails.Version + "</version><versionLower></versionLower></msiUpgradeCode></expression></installed></detection></rule></and></ruleset>";
                            composedDetails.DetectionRuleEngine = new Guid("DF407668-EC52-4582-8C1D-0C4D73E9530E");

                            // Applicability Rule XML
                            if (composedDetails.Architecture.Contains("x86")) {
                                // Any Architecture string containing x86 gets the x86
                                // applicability rule; every other value gets the x64 rule below.
                                composedDetails.ApplicabilityRuleXml = "<ruleset type='Smart'><Prereqs></Prereqs><and><rule engine='{9c8307fc-6d88-43cd-b7c0-8d0f0cbd35fd}'><detection><expression><os platform='Windows' arch='x86' name='' type='' major_version='' minor_version=''/></expression></detection></rule></and></ruleset>";
                            } else {
                                composedDetails.ApplicabilityRuleXml ="<ruleset type='Smart'><Prereqs></Prereqs><and><rule engine='{9c8307fc-6d88-43cd-b7c0-8d0f0cbd35fd}'><detection><expression><os platform='Windows' arch='x64' name='' type='' major_version='' minor_version=''/></expression></detection></rule></and></ruleset>";
                            }
                            composedDetails.ApplicabilityRuleEngine = new Guid("DF407668-EC52-4582-8C1D-0C4D73E9530E");

                            return composedDetails;
                        }
                    }
                }
            } catch (Exception) {
            } finally {
                Directory.Delete(tempDir, true);
            }

            return new ComponentDetails();
        }
    }
}
