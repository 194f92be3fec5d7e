using System;

namespace slic_net
{
    public interface ILicenseInfo : IDisposable
    {
        string FeatureName { get; }
        string Version { get; }
        DateTime StartDate { get; }
        DateTime EndDate { get; }
        int ExpirationDays { get; }
        bool IsTrialware { get; }
        uint MeterCount { get; }
        string GetNamedOption(string name);
    }
}
