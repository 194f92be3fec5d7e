using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.SoftwareManagement.Constants;
using Brareza.SoftwareManagement.Extensions;
using Brareza.SoftwareManagement.Resources;

namespace Brareza.SoftwareManagement
{
    /// <summary>
    /// The folder of one package in the software library (the repository UNC of PackageRepositoryConfig).
    /// </summary>
    public sealed class PackageRepositoryManager : IDisposable
    {
        private const string LogCategory = "PackageRepositoryManager";
        private readonly Guid m_packageGuid;

        public PackageRepositoryManager(Guid packageGuid)
        {
            m_packageGuid = packageGuid;
        }

        public PackageRepositoryManager(SoftwarePackageResource package) : this(package.Guid)
        {
        }

        private static PackageRepositoryConfig Config
        {
            get { return (PackageRepositoryConfig)Item.GetItem(Guids.PackageRepositoryConfig); }
        }

        public string PackageDirectory
        {
            get { return Path.Combine(Config.RepositoryUNC, m_packageGuid.ToString()); }
        }

        /// <summary>
        /// Copies a file, or a folder with all it holds, into the package folder.
        /// </summary>
        public void AddPath(string source)
        {
            string target = PackageDirectory;
            Directory.CreateDirectory(target);
            if (File.Exists(source))
            {
                File.Copy(source, Path.Combine(target, Path.GetFileName(source)), true);
                return;
            }
            foreach (string dir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Path.Combine(target, dir.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                File.Copy(file, Path.Combine(target, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)), true);
        }

        /// <summary>
        /// Lists the package's files with their sizes and, when asked, their content hashes.
        /// </summary>
        public string GeneratePackageManifest(bool includeHashes)
        {
            string root = PackageDirectory;
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("manifest");
                if (Directory.Exists(root))
                {
                    foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                    {
                        writer.WriteStartElement("file");
                        writer.WriteAttributeString("name", file.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                        writer.WriteAttributeString("size", new FileInfo(file).Length.ToString());
                        if (includeHashes)
                        {
                            using (FileStream fs = File.OpenRead(file))
                                writer.WriteAttributeString("hash", fs.GetSym5Hash());
                        }
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
            return sb.ToString();
        }

        public void DeletePackagePath()
        {
            if (Directory.Exists(PackageDirectory))
                Directory.Delete(PackageDirectory, true);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Moves every package folder of the old library (folders named by package GUID) into the current one.
        /// </summary>
        public static void MigrateSoftwareLibrary(string oldLibraryPath, int optionsFlags)
        {
            List<Guid> packages = new List<Guid>();
            foreach (string dir in Directory.GetDirectories(oldLibraryPath))
            {
                Guid guid;
                if (Guid.TryParse(Path.GetFileName(dir), out guid))
                    packages.Add(guid);
            }
            RepeatMigrationForPackages(optionsFlags, packages);
        }

        /// <summary>
        /// Copies each package's files from its current location into the library and points the package there;
        /// a failure is recorded as the package's migration error.
        /// </summary>
        public static void RepeatMigrationForPackages(int optionsFlags, List<Guid> packages)
        {
            PackageRepositoryConfig config = (PackageRepositoryConfig)Item.GetItem(Guids.PackageRepositoryConfig, ItemLoadFlags.WriteableIgnoreAll);
            foreach (Guid packageGuid in packages)
            {
                SoftwarePackageResource package = null;
                try
                {
                    package = Item.GetItem<SoftwarePackageResource>(packageGuid, ItemLoadFlags.WriteableIgnoreAll);
                    PackageRepositoryManager manager = new PackageRepositoryManager(packageGuid);
                    if (!string.Equals(package.Location, manager.PackageDirectory, StringComparison.OrdinalIgnoreCase))
                    {
                        manager.AddPath(package.Location);
                        package.Location = manager.PackageDirectory;
                        package.Manifest = manager.GeneratePackageManifest(true);
                        package.Save();
                    }
                    config.RemoveMigrationError(packageGuid);
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Migration of package " + packageGuid + " failed", ex);
                    config.AddMigrationError(packageGuid, package == null ? Guid.Empty : package.SoftwareComponent, false, ex.Message);
                }
            }
            config.Save();
        }
    }
}
