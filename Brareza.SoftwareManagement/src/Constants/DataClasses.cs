/*
 * Central lookup of inventory data class identifiers: each nested class names one data class and
 * gives its database table name, its Guid, or both, so callers refer to a class through a typed
 * member instead of a literal. Nothing here holds mutable state or needs any call order; every
 * value is either a literal or is fixed once during type initialization.
 */
using System;

namespace Brareza.SoftwareManagement.Constants
{
    public static class DataClasses
    {
        /// <summary>
        /// SoftwareComponent keeps its Guid in a static readonly field set once during type
        /// initialization, and the obsolete TableGuid property forwards to that field, so both
        /// names yield the same value.
        /// </summary>
        public static class SoftwareComponent
        {
            [Obsolete("Use Guid field")]
            public static Guid TableGuid => Guid;

            public static string TableName => "Inv_Software_Component";

            public static readonly Guid Guid = new("61219B84-11D7-4002-8BC0-CD2E0202EB55");
        }

        public static class ServicePack
        {
            public static string TableName => "Inv_Service_Pack";

            /// <summary>
            /// Each TableGuid property here builds a new Guid from its literal on every read; since
            /// Guid is a value type compared by value, repeated reads still compare equal.
            /// </summary>
            public static Guid TableGuid => new("8528456F-A350-49fd-8278-84929E6806DE");
        }

        /// <summary>
        /// SoftwareImage, like SoftwareProductVersion and SoftwareProductState, carries only a
        /// table name and offers no Guid member.
        /// </summary>
        public static class SoftwareImage
        {
            public static string TableName => "Inv_Software_Image";
        }

        /// <summary>
        /// These three Guids sit directly on DataClasses rather than inside a nested class, so they
        /// have no paired table name here.
        /// </summary>
        public static readonly Guid SoftwareExecution = new("FF2EEE59-EAB7-4025-9E3E-9B430E3CB8EB");
        public static readonly Guid SoftwareComponentState = new("E3A5E222-09D2-471C-BE81-70C568C615FC");
        public static readonly Guid AgentDiscoveryDetails = new("FA938E85-1A23-478b-A4FA-6C1110EF5AD2");

        public static class SoftwareProductVersion
        {
            public static string TableName => "Inv_Software_Product_Version";
        }


        public static class SoftwareProductState
        {
            public static string TableName => "Inv_Software_Product_State";
        }

        public static class WindowsOperatingSystem
        {
            public static string TableName => "Inv_Windows_Operating_System";

            public static Guid TableGuid => new("2A5937E2-2BBD-45ee-8DB9-235C1724A230");
        }

        public static class SoftwareReleaseInventory
        {
            public static string TableName => "Inv_Software_Release_Inventory";

            public static Guid TableGuid => new("4621B127-322E-4c57-9A44-AB0755964359");
        }

        public static class SoftwareInstallationType
        {
            public static string TableName => "Inv_Software_Installation_Type";

            public static Guid TableGuid => new("B474452E-BFA7-4a30-AEBC-D4125D86CCA4");
        }

        public static class WindowsFile
        {
            public static string TableName => "Inv_Windows_File";

            public static Guid TableGuid => new("56AC2E4C-FFD8-4e52-9C8A-C15AAC30A90A");
        }

        public static class FileDetails
        {
            public static string TableName => "Inv_File_Details";

            /// <summary>
            /// The Guid constructor parses hex digits case-insensitively, so lower-case literals
            /// such as this one are read the same way as the upper-case ones.
            /// </summary>
            public static Guid TableGuid => new("da260dd8-a8da-4365-a674-fbffd5845ada");
        }

        /// <summary>
        /// The DataClass that contains all known hashes for all known file types
        /// </summary>
        public static class Hash
        {
            public static string TableName => "Inv_Hash";

            public static Guid TableGuid => new("4d7c8bff-22c3-40f6-8f95-6410ebd4c1d9");
        }
        public static class CompanyKnownAs
        {
            public static string TableName => "Inv_CompanyKnownAs";

            public static Guid TableGuid => new("21dfdcb7-a396-4e18-92ed-4179ea17ba2b");
        }
        /// <summary>
        /// ProductKnownAs is abstract with a protected constructor instead of static, so it can
        /// serve as a base class; its static TableName and TableGuid are still read through the
        /// type name, without an instance.
        /// </summary>
        public abstract class ProductKnownAs
        {
            public static string TableName => "Inv_ProductKnownAs";

            public static Guid TableGuid => new("564EFBF8-530C-4cde-96ED-72A8A8481A85");

            protected ProductKnownAs()
            {
            }
        }
        public static class VersionKnownAs
        {
            public static string TableName => "Inv_VersionAs";

            public static Guid TableGuid => new("A0E293B6-E1CD-414a-8FF7-C1C327885099");
        }
        public static class InstalledSoftware
        {
            public static string TableName => "Inv_InstalledSoftware";

            public static Guid TableGuid => new("97E737F5-521C-48aa-BD82-917473843DE2");
        }

        public static class SVSLayerDetails
        {
            public static string TableName => "Inv_SVSLayerDetails";

            public static Guid TableGuid => new("CE385CFA-2D3F-4671-967D-4FC9DEC1CEA6");
        }

        public static class TargetPlatform
        {
            public static string TableName => "Inv_TargetPlatform";

            public static Guid TableGuid => new("8A1B0DFF-A532-4112-BE70-768BE19CFD4E");
        }
        public static class Suite
        {
            public static string TableName => "Inv_Suite";

            public static Guid TableGuid => new("6CD1D786-79E8-406a-9117-DB54EC073A32");
        }
        public static class SignatureDetails
        {
            public static string TableName => "Inv_SignatureDetails";

            public static Guid TableGuid => new("0795E096-97AF-4606-9A9F-9EB91A469C0E");
        }
        public static class ErrorCodeDetails
        {
            public static string TableName => "Inv_ErrorCode_Details";

            public static Guid TableGuid => new("EF0C5435-71CB-4fcc-858D-683A50DB5B91");
        }

        public static class InstalledFileDetails
        {
            public static string TableName => "Inv_Installed_File_Details";

            public static Guid TableGuid => new("A3855A05-D687-4969-8356-94717DF261F2");
        }

        public static class AddRemoveProgram
        {
            public static string TableName => "Inv_AddRemoveProgram";

            public static Guid TableGuid => new("8DFC7D01-D2C6-4b6a-9228-27F3B5CE28EB");
        }

        public static class NormalizedSoftwareProductFilter
        {
            /// <summary>
            /// Unlike the other table names in this class, this one has no Inv_ prefix, so it
            /// cannot be derived by adding that prefix to a class name.
            /// </summary>
            public static string TableName => "NormalizedSoftwareProductFilters";

            public static Guid TableGuid => new("EDF093D9-7135-4894-B0C9-B4408B241B76");
        }
    }
}
