namespace Brareza.Common.Threading
{
    public static class SmpEntries
    {
        public static ISmpThreadPool MainPool { get; set; }
    }
}
