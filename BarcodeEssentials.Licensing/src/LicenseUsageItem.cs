/*
 * Item whose presentation URL is the application path plus the license view page, whatever the
 * arguments.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;

namespace BarcodeEssentials.Licensing
{
    [Guid("f2725b1d-9ddc-4d2d-b83a-9296f9ad6d2d")]
    public class LicenseUsageItem : Item, IItemPresentation
    {
        protected override string OnGetBaseUrl(Hashtable args)
        {   
            // ApplicationUrl ends in a slash, so plain concatenation gives a valid path.
            return Constants.Strings.ApplicationUrl + "ViewLicensePage.aspx";
        }
	}
}
