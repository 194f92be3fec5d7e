/*
 * Builds the string key that identifies a package, joining its name and version parts with colons.
 * For example, Foo with Version 1.2 gives "Foo:1:2:-1", because an unset Version.Build is -1.
 */
using System;

namespace Alvovio.Installation.Xml
{
    public static class PackageKey
    {
        /// <summary>
        /// The extension form works on any IPackageKey and yields the same key as the
        /// name-and-numbers overload.
        /// </summary>
        public static string Key(this IPackageKey key)
        {
            return Key(key.DefinitionName, key.VersionMajor, key.VersionMinor, key.VersionBuild);
        }

        public static string Key(string definitionName, int versionMajor, int versionMinor, int versionBuild)
        {
            return definitionName + ':' + versionMajor + ':' + versionMinor + ':' + versionBuild;
        }

        public static string Key(string definitionName, Version version)
        {
            return Key(definitionName, version.Major, version.Minor, version.Build);
        }
    }
}
