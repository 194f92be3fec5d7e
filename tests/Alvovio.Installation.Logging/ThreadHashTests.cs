using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Alvovio.Installation.Logging;
using Xunit;

namespace Brareza.Tests
{
    public class ThreadHashTests
    {
        [Fact]
        public void Md5AndItsSym5FallbackGiveTheMd5OfKnownInput()
        {
            byte[] abc = Encoding.ASCII.GetBytes("abc");
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", ThreadMD5.GetHash(abc));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", ThreadSYM5.GetHash(abc));

            // Every padding case: inputs that end short of, at and past the 56-byte length slot.
            for (int length = 0; length < 130; length++)
            {
                byte[] data = Enumerable.Range(0, length).Select(i => (byte)i).ToArray();
                Assert.Equal(ThreadMD5.GetHash(data), ThreadSYM5.GetHash(data));
            }

            // Fed block by block, twice: the fallback starts clean after each final block.
            for (int run = 0; run < 2; run++)
            {
                byte[] hash = ThreadSYM5.ComputeHash((ICryptoTransform t) =>
                {
                    t.TransformBlock(abc, 0, 2, null, 0);
                    t.TransformFinalBlock(abc, 2, 1);
                });
                Assert.Equal("900150983CD24FB0D6963F7D28E17F72", string.Concat(hash.Select(b => b.ToString("X2"))));
            }
        }
    }
}
