/*
 * Checks that DeviceStore saves and reloads the device list, and how it reacts to a damaged file.
 * Each test gets its own instance, so the constructor points XDG_CONFIG_HOME at a new temporary
 * folder. Dispose then restores the old value and deletes that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ObvoLin;
using Xunit;

namespace ObvoLin.Tests
{
    public class DeviceStoreTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps concurrent runs from sharing a list.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "obvolin-test-" + Guid.NewGuid().ToString("N"));
        readonly string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        // Under Mono the application data folder follows XDG_CONFIG_HOME, so the user's own list is untouched.
        public DeviceStoreTests() { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir); }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The path where the test expects DeviceStore to write, under the redirected folder.
        /// </summary>
        string File1 { get { return Path.Combine(dir, "ObvoLin", "dispositivos.xml"); } }

        [Fact]
        public void SavedListComesBackWithTheCommunityProtected()
        {
            // With no file yet, Load returns an empty list rather than throwing.
            Assert.Empty(DeviceStore.Load());
            var used = new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc);
            DeviceStore.Save(new List<SavedDevice> {
                new SavedDevice { Name = "Borda 1", Group = "POP Centro", Host = "10.0.0.1", Port = 1161, Community = "s3gr3d0-c0mm", Version = 0, Notes = "NE40 <sala 2>", LastUsed = used },
                new SavedDevice { Name = "Radio", Host = "radio.local" } });
            // The community must not appear as plain text in the saved file.
            Assert.DoesNotContain("s3gr3d0-c0mm", File.ReadAllText(File1));

            List<SavedDevice> back = DeviceStore.Load();
            Assert.Equal(2, back.Count);
            SavedDevice d = back[0];
            // Address is built as host, colon, port.
            Assert.Equal(new object[] { "Borda 1", "POP Centro", "10.0.0.1", 1161, "s3gr3d0-c0mm", 0, "NE40 <sala 2>", used, "10.0.0.1:1161" },
                new object[] { d.Name, d.Group, d.Host, d.Port, d.Community, d.Version, d.Notes, d.LastUsed, d.Address });
            // Unset fields come back with their defaults: LastUsed as DateTime.MinValue and
            // Version as 1.
            Assert.Equal(DateTime.MinValue, back[1].LastUsed);
            Assert.Equal(1, back[1].Version);

            // A community that cannot be unprotected loads empty, to be asked again.
            File.WriteAllText(File1, File.ReadAllText(File1).Replace("<community>", "<community>AAAA"));
            Assert.Equal("", DeviceStore.Load()[0].Community);
        }

        [Fact]
        public void BrokenFileThrows()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(File1));
            // Truncated XML must make Load throw rather than return an empty list.
            File.WriteAllText(File1, "<devices><device name=");
            Assert.ThrowsAny<Exception>(() => DeviceStore.Load());
        }
    }
}
