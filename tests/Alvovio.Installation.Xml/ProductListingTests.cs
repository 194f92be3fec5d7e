using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvovio.Installation.Xml;
using Xunit;

namespace Brareza.Tests
{
    // PLReader keeps its platform filter in a static field, so listing tests do not run side by side.
    [Collection("ProductListing")]
    public class ProductListingTests
    {
        internal const string Listing = @"<?xml version=""1.0"" encoding=""utf-8""?>
<ProductListing definitionName=""TestListing"" majorVersion=""8"" minorVersion=""1"" buildVersion=""0"">
  <name stringId=""{10000000-0000-0000-0000-000000000001}"">Test listing</name>
  <description stringId=""{10000000-0000-0000-0000-000000000002}"">Listing written by a test</description>
  <variables><variable name=""share"" value=""\\host\pkgs"" /></variables>
  <products>
    <product definitionName=""SampleProduct"" majorVersion=""1"" minorVersion=""2"" buildVersion=""3"" productType=""Solution"" releaseType=""Major"" processorType=""x86"" isolated=""false"" updateDate=""630822816000000000"">
      <name stringId=""{10000000-0000-0000-0000-000000000003}"" />
      <description stringId=""{10000000-0000-0000-0000-000000000004}"" />
      <ReleaseName stringId=""{10000000-0000-0000-0000-000000000005}"" />
      <productInstallGuid>{20000000-0000-0000-0000-000000000001}</productInstallGuid>
      <productEula><baseEula definitionName=""Standard"" /><addendumText stringId=""{10000000-0000-0000-0000-000000000006}"" /></productEula>
      <productComponents>
        <productComponent componentName=""SamplePackage"" version=""1.2.3"" type=""Package"">
          <installOption>InstallRequired</installOption>
          <msiPackageCode>{30000000-0000-0000-0000-000000000001}</msiPackageCode>
        </productComponent>
      </productComponents>
    </product>
  </products>
  <packages>
    <package definitionName=""SamplePackage"" majorVersion=""1"" minorVersion=""2"" buildVersion=""3"" doNotExecute=""false"" requireLicense=""false"" updateDate=""630822816000000000"">
      <name stringId=""{10000000-0000-0000-0000-000000000007}"" />
      <description stringId=""{10000000-0000-0000-0000-000000000008}"" />
      <msiPackageCode>{30000000-0000-0000-0000-000000000001}</msiPackageCode>
      <msiProductCode>{30000000-0000-0000-0000-000000000002}</msiProductCode>
      <msiUpgradeCode>{30000000-0000-0000-0000-000000000003}</msiUpgradeCode>
      <repositories><repository authenticate=""true"">$(share)\sample.msi</repository></repositories>
      <fileName>Sample.msi</fileName>
      <fileSize>1024</fileSize>
      <fileHash>ABCDEF</fileHash>
    </package>
  </packages>
  <baseEulas><eula definitionName=""Standard""><text stringId=""{10000000-0000-0000-0000-000000000009}"" /></eula></baseEulas>
  <strings>
    <string stringId=""{10000000-0000-0000-0000-000000000003}"" updateDate=""630822816000000000"">Sample Product</string>
    <string stringId=""{10000000-0000-0000-0000-000000000004}"" updateDate=""630822816000000000"">A product</string>
    <string stringId=""{10000000-0000-0000-0000-000000000005}"" updateDate=""630822816000000000"">First release</string>
    <string stringId=""{10000000-0000-0000-0000-000000000006}"" updateDate=""630822816000000000"">No addendum</string>
    <string stringId=""{10000000-0000-0000-0000-000000000007}"" updateDate=""630822816000000000"">Sample package</string>
    <string stringId=""{10000000-0000-0000-0000-000000000008}"" updateDate=""630822816000000000"">A package</string>
    <string stringId=""{10000000-0000-0000-0000-000000000009}"" updateDate=""630822816000000000"">Standard terms</string>
  </strings>
</ProductListing>";

        internal static string WriteListing(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pl.xml");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ListingLoadsAndSavesBack()
        {
            ProductListing pl = PLManager.Load(WriteListing(Listing), ProcessorType.x86);
            ProductListing saved = PLManager.Load(PLManager.Save(pl), ProcessorType.x86);

            Product product = saved.Products.Values.Single();
            Assert.Equal("Sample Product 1.2.3", product.Name + " " + product.Version);
            Assert.Equal("SampleProduct", product.ProductShortName);
            Assert.Equal("Standard terms", product.Eula.BaseEula.Text);
            Package package = saved.Packages.Values.Single();
            Assert.Same(product, package.OwnedProducts.Single());
            Repository repository = package.AvailableRepositories.Single();
            Assert.True(repository.AuthenticateRepository);
            Assert.Equal(@"$(share)\sample.msi", repository.RepositoryPath);
            Assert.True(saved.Reevaluate());
            Assert.Equal(@"\\host\pkgs\sample.msi", repository.RepositoryPath);
            Assert.Equal(new DateTime(2000, 1, 1), product.UpdateDate);
        }

        [Fact]
        public void AnIncompatibilityWithOneVersionReloadsAsSaved()
        {
            int start = Listing.IndexOf("    <product "), end = Listing.IndexOf("</product>") + "</product>".Length;
            string other = Listing.Substring(start, end - start).Replace("SampleProduct", "OtherProduct")
                .Replace("{20000000-0000-0000-0000-000000000001}", "{20000000-0000-0000-0000-000000000002}");
            string text = Listing.Insert(end, other).Insert(end - "</product>".Length,
                "<incompatibilities><incompatibility allVersions=\"false\"><productInstallGuid>{20000000-0000-0000-0000-000000000002}</productInstallGuid></incompatibility></incompatibilities>");

            ProductListing pl = PLManager.Load(WriteListing(text), ProcessorType.x86);
            ProductListing saved = PLManager.Load(PLManager.Save(pl), ProcessorType.x86);

            Product product = saved.Products[new Guid("{20000000-0000-0000-0000-000000000001}")];
            Assert.False(product.Incompatibilities.Single().AllVersions);
        }

        [Fact]
        public void CloneSettingsKeepTheInstallGuidEntryOverALaterNamePrefix()
        {
            Product product = PLManager.Load(WriteListing(Listing), ProcessorType.x86).Products.Values.Single();
            CloneSettings settings = new CloneSettings(new List<CloneSettings.ProductData>
            {
                new CloneSettings.ProductData { InstallGuid = product.ProductInstallGuid, DefinitionName = "Other", NewVersion = new Version(2, 0, 0) },
                new CloneSettings.ProductData { DefinitionName = "Sample", NewVersion = new Version(3, 0, 0) }
            });

            Version newVer;
            Assert.True(settings.ShouldClone(product, out newVer));
            Assert.Equal(new Version(2, 0, 0), newVer);
        }
    }
}
