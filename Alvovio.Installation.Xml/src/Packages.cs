/*
 * Declares two read-only contracts built on a definition name and major, minor and build numbers.
 * IPackageKey has only those four members. INameVersion adds a version string and a System.Version
 * value, and IProductReference builds on INameVersion.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Alvovio.Installation.Xml
{
    #region IPackageKey
    public interface IPackageKey
    {
        string DefinitionName
        {
            get;
        }

        int VersionMajor
        {
            get;
        }

        int VersionMinor
        {
            get;
        }

        int VersionBuild
        {
            get;
        }
    }
    #endregion

    #region INameVersion
    public interface INameVersion
    {
        string DefinitionName
        {
            get;
        }

        int VersionMajor
        {
            get;
        }

        int VersionMinor
        {
            get;
        }

        int VersionBuild
        {
            get;
        }

        string Version
        {
            get;
        }

        /// <summary>
        /// System.Version compares by number, so 1.10.0 sorts after 1.9.0, while an ordinal
        /// comparison of the strings "1.10.0" and "1.9.0" puts it first.
        /// </summary>
        Version VersionValue
        {
            get;
        }
    }

    #endregion
}
