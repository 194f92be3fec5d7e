/*
 * Extension methods that fetch resources linked to a software product, one resource type at a
 * time. Every typed getter delegates to GetResources, which passes the product's Guid and a type
 * Guid to a single data-access call. Each call invokes the data-access layer again, and nothing
 * here caches the result.
 */
using System;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.Resource;
using Brareza.SoftwareManagement;
using Brareza.SoftwareManagement.DataClasses;
using Brareza.SoftwareManagement.Resources;

namespace Brareza.SoftwareManagement.Resources
{
    public static class SoftwareProductResourceExtensions
    {
        public static SoftwareManagementCollection GetResources<T>(this SoftwareProductResource me)
            where T : Brareza.NS.ResourceManagement.Resource
        {
            // typeof(T).GUID supplies the type's GuidAttribute value when one is declared, so T
            // decides which resource type the procedure is asked for.
            return DataAccessLayer<ProductResourceDAL>.Instance.spGetSoftwareResources(me.Guid, typeof(T).GUID);
        }

        public static SoftwareManagementCollection GetSoftwareComponents(this SoftwareProductResource me)
        {
            return me.GetResources<SoftwareComponentResource>();
        }

        public static SoftwareManagementCollection GetSoftwareReleases(this SoftwareProductResource me)
        {
            return me.GetResources<SoftwareReleaseResource>();
        }

        public static SoftwareManagementCollection GetServicePacks(this SoftwareProductResource me)
        {
            return me.GetResources<ServicePackResource>();
        }

        public static SoftwareManagementCollection GetSoftwareUpdates(this SoftwareProductResource me)
        {
            return me.GetResources<SoftwareUpdateResource>();
        }
    }
}
