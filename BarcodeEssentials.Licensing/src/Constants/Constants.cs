/*
 * Shared constants: a site-relative path that item URLs are built on, and fixed GUIDs used to find
 * the product item and the MSI install directory.
 */
using System;

namespace BarcodeEssentials.Licensing.Constants
{
    internal static class Strings
    {
        public static string ApplicationUrl
        {
            get
            {
                return "/Brareza/BarcodeEssentials/";
            }
        }
    }
    
    public class Guids
    {
        public static readonly Guid Product = new Guid("93178D20-CA1F-404B-BE9E-5032ABF35FC9");
        /// <summary>
        /// Same value as the Guid attribute on LicensingInstallation.
        /// </summary>
        public static readonly Guid ProductInstall = new Guid("71fb7bf3-3d45-4787-b2f7-5a1ac699c2e4");
        public static readonly Guid MsiProductCode = new Guid("8b39635c-04b0-45e4-a467-f13e7f09c479");
    }
}
