/*
 * Option names to pass to LicenseInfo.GetNamedOption; SerialId looks up slic_serial_id.
 */
using System;

namespace slic_net
{
    public static class SlicStringValues
    {
        public static String slic_serial_id = "serial_id";
        public static String slic_fulfillment_id = "fulfillment_id";
        public static String slic_sign_date = "sign_date";
        public static String slic_metercount = "count";
    }
}
