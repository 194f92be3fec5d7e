/*
 * Abstracts how installed server components are fetched, as a read-only map from integer keys to
 * component data.
 */
namespace AIM_InstallReadinessCheck.ServerComponents
{
    using System.Collections.Generic;
    using System.Management;
    using Microsoft.Web.Administration;

    internal interface IServerComponentDataProvider
    {
        IReadOnlyDictionary<int, ServerComponentData> GetInstalledComponents();
    }
}
