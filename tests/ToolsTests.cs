/*
 * Tests Tools.Tools against the registry and a loopback HTTP listener: reading the player and the
 * logged-on user, posting a poll, sending stats and hashing rewards. Through LoopbackTest, the
 * endpoints point at an unused local port and the app key is wiped around each test. Each test
 * starts AnswerOnce before calling the code, so the listener is ready for the request. It then
 * awaits the recorded method, path and body.
 */
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;
using Farm2TaskbarNotifier.Configuration;
using Farm2TaskbarNotifier.Tools;

namespace Farm2TaskbarNotifier.Tests
{
    public class ToolsTests : LoopbackTest
    {
        private const string LogonUIPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI";

        /// <summary>
        /// Lowercase hex MD5 of the ASCII bytes, used as the expected result of encryptText; a byte
        /// of 0x0A becomes "0a".
        /// </summary>
        private static string Md5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        [Fact]
        public void PlayerComesFromTheRegistry()
        {
            // The player is null both with no key and with an empty key; only a PID value supplies
            // it.
            Assert.Null(Tools.Tools.GetPlayerZID());
            NotifKey();
            Assert.Null(Tools.Tools.GetPlayerZID());
            NotifKey().SetValue("PID", "4242");
            Assert.Equal("4242", Tools.Tools.GetPlayerZID());

            // LogonUI lives under HKLM, so this part needs write access there. The finally block
            // removes it even when an assertion fails. A missing key is expected to give an empty
            // string, not null.
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(LogonUIPath, false);
                Assert.Equal("", Tools.Tools.GetLoggedOnUser());
                Registry.LocalMachine.CreateSubKey(LogonUIPath).SetValue("LastLoggedOnUser", @"HOST\player");
                Assert.Equal(@"HOST\player", Tools.Tools.GetLoggedOnUser());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(LogonUIPath, false);
            }
        }

        [Fact]
        public async Task PollRequestPostsToThePlayersUrl()
        {
            NotifKey().SetValue("PID", "4242");
            RegistryTools.EnableHTTP();
            // The listener's prefix keeps only the scheme, host and port, so it catches the
            // request whatever path and query follow.
            Task<string> seen = AnswerOnce(ConfigurationTools.GetELBEndpointURL(), "{\"Success\":true}");

            string body = Tools.Tools.MakeHTTPRequest(ConfigurationTools.GetELBEndpointURL() + Tools.Tools.GetPlayerZID());

            Assert.Equal("{\"Success\":true}", body);
            // The trailing space stands for an empty body, so the poll is a POST with no content
            // and the player appended to the query.
            Assert.Equal("POST /v1/notifdata/?zid=4242 ", await seen);
        }

        [Fact]
        public void PollRequestToNoServerThrowsWebException()
        {
            // Nothing listens on that port, which FreePort only probed and released, so the
            // request fails with a WebException.
            Assert.Throws<WebException>(() => Tools.Tools.MakeHTTPRequest(NotifConfigurationConstants.prod_STATS_URL_HTTPS));
        }

        [Fact]
        public async Task StatsPostThePlayerAndTheEvent()
        {
            NotifKey().SetValue("UID", "77");
            NotifKey().SetValue("PID", "4242");
            Task<string> seen = AnswerOnce(NotifConfigurationConstants.prod_STATS_URL_HTTPS, "");

            // An empty action is expected to send nothing. If it did send, the single-use listener
            // would record that request instead of the second.
            Tools.Tools.ThrowStats("", "skipped", null);
            Tools.Tools.ThrowStats(StatsConstants.STAT_ACTION_DEFAULT, "notif_click", "P_1", "z", "f", 3);

            // Body order: SRC, then UID and PID from the registry, then kingdom, phylum, zclass,
            // family and value from the call's arguments.
            Assert.Equal("POST / SRC=notification&UID=77&PID=4242&kingdom=notif_click&phylum=P_1&zclass=z&family=f&value=3", await seen);
        }

        [Fact]
        public void RewardHashIncludesPlayerAndKey()
        {
            NotifKey().SetValue("PID", "4242");

            // With true, the hash covers the text, then the player ID, then the symmetric key;
            // with false, it covers the text alone.
            Assert.Equal(Md5Hex("seeds" + "4242" + NotifConfigurationConstants.NOTIF_REWARD_SYMMETRIC_KEY), Tools.Tools.encryptText("seeds", true));
            Assert.Equal(Md5Hex("seeds"), Tools.Tools.encryptText("seeds", false));
        }
    }
}
