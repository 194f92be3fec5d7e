namespace slic_net
{
    public enum slic_error_code
    {
        success = 0,
        expiredlicense = 1,
        futurestartdate = 2,
        licensenotfound = 3,
        invalidlicense = 4
    }
}
