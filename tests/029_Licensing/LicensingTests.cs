using System.Linq;
using slic_net;
using Xunit;

namespace Brareza.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void NoLicenceIsFoundOrInstalled()
        {
            using (ILicenseManagerPersist lm = SLicFactory.GetLicenseManagerPersist())
            {
                Assert.Equal(slic_error_code.licensenotfound, Assert.Throws<SlicException>(() => lm.GetConsolidatedLicenseFile(true)).ErrorCode);
                Assert.Empty(lm.EnumLicenses("<licenses/>").ToList());
                Assert.Equal(slic_error_code.invalidlicense, Assert.Throws<SlicException>(() => lm.InstallLicense("<licenses/>")).ErrorCode);
            }
        }
    }
}
