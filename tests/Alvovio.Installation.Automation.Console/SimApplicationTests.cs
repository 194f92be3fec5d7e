using Alvovio.Installation.Automation.Console;
using Xunit;

namespace Brareza.Tests
{
    [Collection("ProductListing")]
    public class SimApplicationTests
    {
        [Fact]
        public void ListingLoadsAndDamagedOneFails()
        {
            Assert.Equal(0, SimApplication.Main(new[] { ProductListingTests.WriteListing(ProductListingTests.Listing) }));
            // A product without its definitionName attribute.
            string damaged = ProductListingTests.Listing.Replace(@"<product definitionName=""SampleProduct""", "<product");
            Assert.NotEqual(0, SimApplication.Main(new[] { ProductListingTests.WriteListing(damaged) }));
            Assert.NotEqual(0, SimApplication.Main(new string[0]));
        }
    }
}
