/*
 * Defines what each product component exposes: a GUID, a definition name, major, minor and build
 * numbers plus a version string, its component kind, and an install option that can be changed. It
 * also adds a Clone overload that takes a ProductListing alongside ICloneable.
 */
using System;

namespace Alvovio.Installation
{
    public interface IProductComponentBase : System.ICloneable
    {
        System.Guid ComponentGuid { get; }

        string DefinitionName { get; }

        int VersionMajor { get; }

        int VersionMinor { get; }

        int VersionBuild { get;}

        string Version { get; }

        Xml.ProductComponentType Type { get; }

        Xml.ProductComponentInstallOption InstallOption { get; set; }

        IProductComponentBase Clone(Alvovio.Installation.Xml.ProductListing pl);
    }
}
