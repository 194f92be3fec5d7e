/*
 * Fixed values compared against native results. SlicDaysUndefined (int.MaxValue) marks no end date
 * for ExpirationDays, and IsTrialWare (1) is the only value IsTrialware treats as true.
 */
namespace slic_net
{
    public class slic_constants
    {
        public static int SlicDaysUndefined
        {
            get { return int.MaxValue; }
        }
        public static uint SlicMeterCountMax
        {
            get { return uint.MaxValue; }
        }
        public static int IsTrialWare
        {
            get { return 1; }
        }
        public static int IsNotTrialWare
        {
            get { return 0; }
        }
    }
}
