/*
 * Checks that the streaming RC4Processor produces the same bytes as the one-shot RC4.ProcessBytes
 * with the same key. It also checks that after Reset a second pass restores the input, since RC4
 * applies the same keystream to encrypt and to decrypt.
 */
using System.Text;
using Lannevan.Cryptography;
using Xunit;

namespace cxlUnpack.Tests
{
    public class RC4Tests
    {
        [Fact]
        public void RC4Processor_matches_ProcessBytes_and_a_second_pass_restores_the_input()
        {
            byte[] key = Encoding.ASCII.GetBytes("Key");
            byte[] input = Encoding.ASCII.GetBytes("Plaintext of the package index");
            byte[] expected = (byte[])input.Clone();
            RC4.ProcessBytes(expected, key);
            byte[] actual = (byte[])input.Clone();
            RC4Processor processor = new RC4Processor(key);

            processor.Process(actual, 0, actual.Length);
            Assert.Equal(expected, actual);
            Assert.NotEqual(input, actual);

            processor.Reset();
            processor.Process(actual, 0, actual.Length);
            Assert.Equal(input, actual);
        }
    }
}
