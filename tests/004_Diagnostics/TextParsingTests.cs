using System.Linq;
using Brareza.Diagnostics.Utility;
using Xunit;

namespace Brareza.Tests
{
    public class TextParsingTests
    {
        [Fact]
        public void TokensAreReplacedAndUnresolvedOnesKeptOrDropped()
        {
            TokenReplaceCallback resolve = (text, name, state) => name == "user" ? (string)state : null;

            Assert.Equal("run as bob on %host%", TextParsing.ReplaceTokens("run as %user% on %host%", "%", resolve, "bob"));
            Assert.Equal("run as bob on ", TextParsing.ReplaceTokens("run as %user% on %host%", "%", resolve, "bob", false));
            Assert.Equal(new[] { "user", "host" }, TextParsing.GetTokenList("%user%-%host%-%user%", "%").Cast<string>());
        }
    }
}
