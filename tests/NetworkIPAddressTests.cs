/*
 * Checks how NetworkIPAddressCollection parses range strings and matches addresses against them.
 * The cases cover wildcards, short prefixes, slash masks, exact addresses and IPv6. They also
 * check the error text that NetworkIPAddress.FromStringRepresentation gives for each kind of bad
 * entry, and how a collection reports the first bad item in a semicolon list.
 */
using System.Net;
using Melreren.AlvaDex;
using Xunit;

namespace AlvaDex.Tests
{
    public class NetworkIPAddressTests
    {
        [Theory]
        [InlineData("192.168.*.*", "192.168.200.1", true)]
        [InlineData("192.168", "192.168.0.9", true)]
        [InlineData("192.168.1.0/23", "192.168.0.9", true)]
        [InlineData("192.168.1.0/24", "192.168.0.9", false)]
        [InlineData("10.0.0.5", "10.0.0.5", true)]
        [InlineData("10.0.0.5", "10.0.0.6", false)]
        [InlineData("2001:db8::/32", "2001:db8:1::1", true)]
        [InlineData("2001:db8::1", "2001:db8::2", false)]
        [InlineData("10.*", "::ffff:10.0.0.1", false)]
        public void WildcardsMasksAndFamiliesDecideAMatch(string range, string address, bool matches)
        {
            var collection = new NetworkIPAddressCollection(range);
            Assert.Null(collection.ErrorMessage);
            Assert.Equal(matches, collection.Matches(IPAddress.Parse(address)));
        }

        [Theory]
        [InlineData("10.0.0.0/0", "A mask-length of zero means that the query will match any IP address.")]
        [InlineData("10.0.0.0/33", "The mask length must not be longer than 32 bits.")]
        [InlineData("fe80::/129", "The mask length must not be longer than 128 bits.")]
        [InlineData("10.0.0.0/x", "The slash symbol must be followed by a numeric mask length")]
        [InlineData("10.0.0.256", "Format error. Number outside the range 0 to 255 encountered")]
        [InlineData("fe80:::zz", "Invalid IPV6 string representation")]
        public void BadEntriesGiveTheirErrorMessage(string range, string message)
        {
            string error;
            Assert.Null(NetworkIPAddress.FromStringRepresentation(range, out error));
            Assert.Equal(message, error);
        }

        [Fact]
        public void ACollectionStopsAtItsFirstBadEntry()
        {
            // The second entry fails, so FirstErrorItem is 2 and only the first entry is kept; the
            // third is never added.
            var collection = new NetworkIPAddressCollection("10.0.0.1; *.1; 10.0.0.2");
            Assert.Equal(2, collection.FirstErrorItem);
            Assert.NotNull(collection.ErrorMessage);
            Assert.Single(collection.Addresses);
            // An address ending in .0 that is written without a mask sets
            // ContainsUnmaskedZeroTerminatedAddress.
            Assert.True(new NetworkIPAddressCollection("192.168.1.0").ContainsUnmaskedZeroTerminatedAddress);
        }
    }
}
