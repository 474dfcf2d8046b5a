/*
 * Tests NicUtils against the real cards of the machine the tests run on, reading each card's
 * address from /sys/class/net and checking that the library's matching and permanent-address
 * lookup agree with it. Cards keeps only the cards whose reported address can serve as the
 * permanent one. It fails the test when no card is left or when a card holds AbsentMac, so
 * AbsentMac is a known non-match in every test. The remaining tests check the parsing, formatting
 * and comparing of MACs against fixed values.
 */
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Xunit;

namespace XenGuestLib.Tests
{
    public class NicUtilsTests
    {
        /// <summary>
        /// A locally administered address that the tests expect no card to hold; Cards asserts
        /// this.
        /// </summary>
        private const string AbsentMac = "02:00:00:00:00:09";

        /// <summary>
        /// This machine's cards with a nonzero 6-byte address that was not set by hand
        /// (addr_assign_type 3), so the address the kernel reports is also the permanent one.
        /// </summary>
        private static string[] Cards()
        {
            // Three files are read in each card directory. If addr_len or addr_assign_type is
            // missing, ReadAllText throws and the test fails.
            var cards = Directory.GetDirectories("/sys/class/net").Where(dir =>
                File.ReadAllText(Path.Combine(dir, "addr_len")).Trim() == "6" &&
                File.ReadAllText(Path.Combine(dir, "addr_assign_type")).Trim() != "3" &&
                Address(dir) != "00:00:00:00:00:00").ToArray();
            Assert.NotEmpty(cards);
            Assert.DoesNotContain(AbsentMac, cards.Select(Address));
            return cards;
        }

        private static string Address(string cardDir)
        {
            return File.ReadAllText(Path.Combine(cardDir, "address")).Trim();
        }

        /// <summary>A card handed in by a caller, whose address the interface table does not hold.</summary>
        private class CardOutsideTable : NetworkInterface
        {
            public override PhysicalAddress GetPhysicalAddress()
            {
                return PhysicalAddress.Parse(AbsentMac.Replace(':', '-'));
            }
        }

        [Fact]
        public void MatchMacWithNetworkInterfaceMatchesItsOwnAddressOnly()
        {
            foreach (var card in Cards())
            {
                // Each directory name under /sys/class/net is an interface name, so Single picks
                // the one card with that name and throws if there is none or more than one.
                var nic = NetworkInterface.GetAllNetworkInterfaces().Single(n => n.Name == Path.GetFileName(card));
                Assert.True(NicUtils.MatchMac(Address(card), nic));
                Assert.False(NicUtils.MatchMac(AbsentMac, nic));
            }
        }

        [Fact]
        public void MatchMacFallsBackToTheCardsAddressWhenTheTableLacksIt()
        {
            // CardOutsideTable's address is not in the interface table, so a match can only come
            // from the card's own address: AbsentMac matches it, and a real card's address does
            // not.
            Assert.True(NicUtils.MatchMac(AbsentMac, new CardOutsideTable()));
            Assert.False(NicUtils.MatchMac(Address(Cards()[0]), new CardOutsideTable()));
        }

        [Fact]
        public void MatchMacWithStringsMatchesACardsPermanentAddress()
        {
            foreach (var card in Cards())
            {
                Assert.True(NicUtils.MatchMac(Address(card), Address(card)));
                Assert.False(NicUtils.MatchMac(AbsentMac, Address(card)));
            }
        }

        [Fact]
        public void GetPermanentMacFromSoftMacFindsTheKernelsAddress()
        {
            foreach (var card in Cards())
            {
                var expected = NicUtils.GetByteArrayFromMacString(Address(card));
                // The returned permanent address may be longer than six bytes, so only its first
                // six bytes are compared. The string overload and the byte overload must give the
                // same result.
                Assert.Equal(expected, NicUtils.GetPermanentMacFromSoftMac(Address(card)).Take(6));
                Assert.Equal(expected, NicUtils.GetPermanentMacFromSoftMac(expected).Take(6));
            }
            Assert.Empty(NicUtils.GetPermanentMacFromSoftMac(AbsentMac));
        }

        [Theory]
        [InlineData("0a:1b:2c:3d:4e:5f")]
        [InlineData("0A:1B:2C:3D:4E:5F")]
        [InlineData("0a-1b-2c-3d-4e-5f")]
        [InlineData("0A-1B-2C-3D-4E-5F")]
        public void GetByteArrayFromMacStringTakesColonsAndHyphensInEitherCase(string mac)
        {
            Assert.Equal(new byte[] { 0x0a, 0x1b, 0x2c, 0x3d, 0x4e, 0x5f }, NicUtils.GetByteArrayFromMacString(mac));
        }

        [Fact]
        public void MacStringIsLowerCaseAndColonSeparated()
        {
            var address = new PhysicalAddress(new byte[] { 0x00, 0x16, 0x3E, 0xAB, 0x02, 0xFF });
            Assert.Equal("00:16:3e:ab:02:ff", NicUtils.MacString(address));
        }

        [Fact]
        public void MatchByteArrayComparesTheLeadingSixBytes()
        {
            var mac = new byte[] { 1, 2, 3, 4, 5, 6 };
            Assert.True(NicUtils.MatchByteArray(mac, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            Assert.False(NicUtils.MatchByteArray(mac, new byte[] { 1, 2, 3, 4, 5, 7, 7, 8 }));
            // A shorter array and a null one both count as non-matches rather than errors.
            Assert.False(NicUtils.MatchByteArray(mac, new byte[] { 1, 2, 3, 4 }));
            Assert.False(NicUtils.MatchByteArray(mac, null));
        }

        [Theory]
        [InlineData("", "0a:1b:2c:3d:4e:5f")]
        [InlineData("0a:1b:2c:3d:4e:5f", "")]
        [InlineData(null, "0a:1b:2c:3d:4e:5f")]
        [InlineData("0a:1b:2c:3d:4e:5f", null)]
        public void MatchMacWithAnEmptyOrNullStringIsFalse(string permMac, string softMac)
        {
            Assert.False(NicUtils.MatchMac(permMac, softMac));
        }
    }
}
