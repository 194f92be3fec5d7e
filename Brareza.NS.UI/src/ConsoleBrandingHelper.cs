/*
 * Loads a branding type by reflection from a separately deployed assembly, calls its static
 * GetBranding method and reads ProductName from the returned object by name. Each ProductName read
 * repeats the whole chain: assembly load, type lookup, method call and property read.
 */
using System;
using System.Reflection;

namespace Brareza.NS.UI
{
    /// <summary>
    /// Loads branding information for the current console.
    /// </summary>
    [Obsolete("This class will be made internal to the platform.")]
    public class ConsoleBrandingHelper
    {
        /// <summary>
        /// Loads branding information for the current console.
        /// </summary>
        public static Type LoadConsoleBrandingType()
        {
            Assembly assembly = Assembly.Load(
                "Brareza.CustomConsole, Version=7.1.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f");

            return assembly.GetType("Brareza.CustomConsole.Branding.ConsoleBranding");
        }

        public static object GetConsoleBranding()
        {
            Type brandingType = LoadConsoleBrandingType();

            MethodInfo getBrandingMethodInfo = brandingType.GetMethod("GetBranding");
            // A null target calls GetBranding as a static method with no arguments.
            return getBrandingMethodInfo.Invoke(null, null);
        }

        public static String ProductName
        {
            get
            {
                object consoleBranding = GetConsoleBranding();
                PropertyInfo productNameProperty = consoleBranding.GetType().GetProperty("ProductName");
                // The "as" cast gives null if the property value is not a string.
                return productNameProperty.GetValue(consoleBranding, null) as String;
            }
        }

    }
}
