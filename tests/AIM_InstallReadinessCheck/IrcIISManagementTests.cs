using AIM_InstallReadinessCheck;
using Microsoft.Web.Administration;
using Xunit;

namespace Brareza.Tests
{
    public class IrcIISManagementTests
    {
        [Fact]
        public void SslRequirementIsCheckedOnTheSiteAndItsApplications()
        {
            using (var serverManager = new ServerManager())
                serverManager.Sites.Add("Readiness Site", "http", "*:80:", "/srv/www");

            Assert.False(IrcIISManagement.IsSSLRequiredForSite("Readiness Site", out int flags));
            Assert.True(IrcIISManagement.SetPortBinding("Readiness Site", "http", 8080));
            Assert.False(IrcIISManagement.SetPortBinding("No Such Site", "http", 80));

            IrcIISManagement.SetSSLFlags("8", "Readiness Site");
            Assert.True(IrcIISManagement.IsSSLRequiredForSite("Readiness Site/", out flags));
            Assert.Equal(8, flags);
        }
    }
}
