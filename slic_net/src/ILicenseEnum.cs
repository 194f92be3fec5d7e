using System.Collections.Generic;

namespace slic_net
{
    public interface ILicenseEnum : IEnumerable<ILicenseInfo>, IEnumerator<ILicenseInfo>
    {
    }
}
