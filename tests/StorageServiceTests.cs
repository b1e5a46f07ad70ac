/*
 * Exercises StorageService's JSON storage file and its log appending, and NotificationData's
 * handling of its seen keys. xUnit builds a new instance for every test, so each test gets its own
 * temporary folder, and Dispose removes it afterwards.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;
using Farm2TaskBarNotifierDomain;

namespace Farm2TaskbarNotifier.Tests
{
    public class StorageServiceTests : IDisposable
    {
        /// <summary>
        /// Nothing in this class creates the folder, so the storage calls are expected to create
        /// it. Dispose checks that the folder exists, because a test may never write into it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "Farm2Tests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void StorageFileKeepsWhatWasSeen()
        {
            string path = Path.Combine(folder, "farm2NotifBasicStorage.json");
            // A file created with the "JSON" kind is expected to start with an empty object under
            // each of the two seen keys.
            StorageService.CreateResourceFile(path, "JSON");
            JObject seeded = JObject.Parse(StorageService.ReadTextResourceFile(path));
            Assert.IsType<JObject>(seeded[NotificationData.SEEN_UID]);
            Assert.IsType<JObject>(seeded[NotificationData.LAST_SEEN_AT]);

            // One entry is added to each object. DeepEquals then checks that saving and reading
            // back keeps them, so file formatting does not matter.
            seeded[NotificationData.SEEN_UID]["C_1"] = "C_1";
            seeded[NotificationData.LAST_SEEN_AT]["P_2"] = 1700000000;
            StorageService.SaveStorageObject(seeded, path);
            Assert.True(JToken.DeepEquals(seeded, JObject.Parse(StorageService.ReadTextResourceFile(path))));

            StorageService.DeleteResource(path);
            Assert.False(File.Exists(path));
            // Reading a file that no longer exists gives an empty string rather than throwing.
            Assert.Equal("", StorageService.ReadTextResourceFile(path));
        }

        [Fact]
        public void AppendedMessagesAreSeparated()
        {
            string path = Path.Combine(folder, "farm2PollLogs.txt");
            StorageService.AppendStringToFile("first", path);
            StorageService.AppendStringToFile("second", path);

            // Each append writes the text, a newline, six dashes and another newline, so two
            // appends give exactly this string.
            Assert.Equal("first\n------\nsecond\n------\n", File.ReadAllText(path));
        }

        [Fact]
        public void SeenDataCreatesOnlyKnownKeys()
        {
            // Starting from an empty JObject, GetData is expected to fill each known key with an
            // empty object and store it in Data. An unknown key such as "views" throws a plain
            // Exception, the exact type Assert.Throws requires.
            NotificationData data = new NotificationData(new JObject());

            Assert.Empty((JObject)data.GetData(NotificationData.SEEN_UID));
            Assert.Empty((JObject)data.GetData(NotificationData.LAST_SEEN_AT));
            Assert.NotNull(data.Data[NotificationData.SEEN_UID]);
            Assert.Throws<Exception>(() => data.GetData("views"));
        }
    }
}
