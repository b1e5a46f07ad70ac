/*
 * Checks RegistryTools and ConfigurationTools against the current user's key, which LoopbackTest
 * clears before and after each test. The tests cover the permission and experiment gates, the
 * first-time greeting flag, switching the poll endpoint between HTTP and HTTPS, and the poll
 * interval for each variant. The URL checks compare against the endpoint fields as the base
 * constructor rewrote them to a loopback port.
 */
using System;
using Microsoft.Win32;
using Xunit;
using Farm2TaskbarNotifier.Configuration;
using Farm2TaskbarNotifier.Tools;

namespace Farm2TaskbarNotifier.Tests
{
    public class RegistryToolsTests : LoopbackTest
    {
        [Fact]
        public void StartGateOpensOnlyForOne()
        {
            // Both gates run through the same steps, paired by index with the value name that
            // opens each one.
            Func<bool>[] gates = { RegistryTools.NotifPermissionEnabled, RegistryTools.NotifExperimentEnabled };
            string[] names = { "FARM2NOTIF_PERM", "FARM2NOTIF_EXP" };
            for (int i = 0; i < gates.Length; i++)
            {
                // Deleting the key at the start of each round makes the second gate start from a
                // missing key rather than from what the first round left behind.
                Registry.CurrentUser.DeleteSubKeyTree(NotifKeyPath, false);
                Assert.False(gates[i]());

                // Creating the key alone must not open the gate, and neither "0" nor the
                // non-numeric "yes" may open it; only the string "1" does.
                RegistryTools.SetFarm2NotifRegistry();
                Assert.NotNull(Registry.CurrentUser.OpenSubKey(NotifKeyPath));
                Assert.False(gates[i]());

                NotifKey().SetValue(names[i], "0");
                Assert.False(gates[i]());
                NotifKey().SetValue(names[i], "yes");
                Assert.False(gates[i]());
                NotifKey().SetValue(names[i], "1");
                Assert.True(gates[i]());
            }
        }

        [Fact]
        public void GreetingIsDoneOnlyAfterItIsMarked()
        {
            RegistryTools.SetFarm2NotifRegistry();
            Assert.False(RegistryTools.FirstTimeMessageDone());

            RegistryTools.SetFirstTimeDoneComplete();
            Assert.True(RegistryTools.FirstTimeMessageDone());
        }

        [Fact]
        public void PollFallsBackToHttpAndBack()
        {
            // With the key cleared, HTTPS is expected to be the default before any call to
            // EnableHTTP.
            Assert.True(RegistryTools.ShouldUseHTTPS());

            RegistryTools.EnableHTTP();
            Assert.Equal(NotifConfigurationConstants.prod_elbURL_HTTP_PREFIX, ConfigurationTools.GetELBEndpointURL());

            RegistryTools.EnableHTTPS();
            Assert.Equal(NotifConfigurationConstants.prod_elbURL_HTTPS_PREFIX, ConfigurationTools.GetELBEndpointURL());
        }

        [Fact]
        public void PollRateDependsOnVariant()
        {
            // Variant 2 polls once a day (86,400,000 ms), while variants 0 and 1 poll twice a day
            // (43,200,000 ms each).
            Assert.Equal(24 * 3600 * 1000, ConfigurationTools.GetEnvPolltimerInterval(2));
            Assert.Equal(12 * 3600 * 1000, ConfigurationTools.GetEnvPolltimerInterval(0));
            Assert.Equal(12 * 3600 * 1000, ConfigurationTools.GetEnvPolltimerInterval(1));
        }
    }
}
