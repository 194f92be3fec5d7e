using System;
using AIM_InstallReadinessCheck;
using Microsoft.Win32;
using Xunit;

namespace Brareza.Tests
{
    public class InstallReadinessCheckUtilsTests
    {
        [Fact]
        public void RegistryChecksAnswerFromTheLocalRegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallReadinessCheckUtils.IISRegKeyName))
            {
                key.SetValue(InstallReadinessCheckUtils.IISRegKeyMajorVersionValue, 8, RegistryValueKind.DWord);
                key.SetValue(InstallReadinessCheckUtils.IISRegKeyMinorVersionValue, 5, RegistryValueKind.DWord);
            }
            try
            {
                Assert.True(InstallReadinessCheckUtils.VerifyIISInstalled(out Version version));
                Assert.Equal(new Version(8, 5), version);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(InstallReadinessCheckUtils.IISRegKeyName);
            }
        }
    }
}
