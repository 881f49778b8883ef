/*
 * Checks that creating a SignalGenerator looks up its installation set through
 * TORNETEC_INSTALLATION_SETS. With only a non-matching GUID, it should throw a plain Exception
 * whose message names the expected GUID. A second GUID, which the test name calls the debug GUID,
 * and a lower-case form of the expected GUID should both be accepted.
 */
using System;
using ASAM.HILAPI.torneTec.MAPort.Stimulus;
using Xunit;

// The installation tests change TORNETEC_INSTALLATION_SETS, which every test reads.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ASAM.HILAPI.torneTec.MAPort.Tests
{
    public class InstallationTests
    {
        private const string Sets = "TORNETEC_INSTALLATION_SETS";
        private const string Guid = "DF498965-6AE0-4C5A-82F6-CE0B84DEC947";

        /// <summary>
        /// The finally block restores the saved value even when the test fails, so later tests that
        /// read the variable see it unchanged; a saved null removes the variable again.
        /// </summary>
        private static void WithSets(string sets, Action test)
        {
            string saved = Environment.GetEnvironmentVariable(Sets);
            Environment.SetEnvironmentVariable(Sets, sets);
            try { test(); }
            finally { Environment.SetEnvironmentVariable(Sets, saved); }
        }

        [Fact]
        public void NoMatchingInstallationSetIsReportedWithTheGuid()
        {
            WithSets("00000000-0000-0000-0000-000000000000=/elsewhere", () =>
            {
                // Assert.Throws matches the exact type, so a subclass of Exception would fail this
                // test.
                Exception e = Assert.Throws<Exception>(() => new SignalGenerator());
                Assert.Equal("Cannot find the installation set with the GUID " + Guid + ".", e.Message);
            });
        }

        [Fact]
        public void DebugGuidAndOtherLetterCaseAreAccepted()
        {
            // The variable must already hold "GUID=root" before the test runs; otherwise Split on
            // null throws NullReferenceException.
            string root = Environment.GetEnvironmentVariable(Sets).Split('=')[1];
            // Each construction passes by not throwing, since no assertion follows.
            WithSets("DAF3FC1A-01D3-4897-B3A9-0A486414BD67=" + root, () => new SignalGenerator());
            WithSets(Guid.ToLower() + "=" + root, () => new SignalGenerator());
        }
    }
}
