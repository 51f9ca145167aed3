/*
 * Tests LicenseManager checkout and check-in against the servers named in LSHOST, which
 * SecServer.GetConfiguredServerList returns, and checks how SentinelErrorMessage turns numeric
 * codes into text. A refused checkout still hands back a handle, and checking that handle in
 * yields a separate error message.
 */
using System;
using Bravilio.Licensing;
using Xunit;

namespace Bravilio.Licensing.Tests
{
    // Every test that sets LSHOST stays in this class: test classes run in parallel in one process.
    public class LicenseManagerTests
    {
        [Fact]
        public void CheckoutIsRefusedByEveryServerAndCheckInFindsNothingToReturn()
        {
            // LSHOST holds comma-separated server names, so this fixes which servers the checkout
            // sees.
            Environment.SetEnvironmentVariable("LSHOST", "localhost,otherhost");
            var manager = new LicenseManager();

            manager.CheckoutAllAvailableLicenses("Modeler", 2, out var handle, out var units, out var error);

            Assert.Equal("No license code is available for the specified feature on this host.", error);
            Assert.Equal(0u, units);
            // Even a refused checkout yields a nonzero handle, which the check-in below uses.
            Assert.NotEqual(0, handle);

            manager.CheckInLicense(handle, out var checkInError);

            Assert.Equal("Attempt to return a non-existent token by the client application.", checkInError);
        }

        [Fact]
        public void CheckoutReportsTheMistakesItChecks()
        {
            var manager = new LicenseManager();

            // An empty feature name leaves the handle at zero, unlike the refused checkout above.
            manager.CheckoutAllAvailableLicenses("", 1, out var handle, out _, out var error);
            Assert.Equal("License Name cannot be empty.", error);
            Assert.Equal(0, handle);

            // An empty LSHOST counts as no configured servers.
            Environment.SetEnvironmentVariable("LSHOST", "");
            manager.CheckoutAllAvailableLicenses("Modeler", 1, out _, out _, out error);
            Assert.Equal("No configured servers in the machine.", error);
        }
    }

    public class SentinelErrorMessageTests
    {
        [Fact]
        public void GetErrorMessageFindsIntAndUintCodesAndNamesUnknownOnes()
        {
            var messages = new SentinelErrorMessage();

            Assert.Equal("Cannot talk to the license server on the specified host. The license server is not running.",
                messages.GetErrorMessage(5));
            // A code above int.MaxValue is passed in its unchecked int form, a negative number,
            // and still matches.
            Assert.Equal("Unable to talk to this host.", messages.GetErrorMessage(unchecked((int)0xC7EF0008)));
            // An unknown code comes back as a fixed prefix followed by the number.
            Assert.Equal("Sentinel Error Code:999", messages.GetErrorMessage(999));
        }
    }
}
