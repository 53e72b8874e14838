/*
 * Drives the server end to end over WebSocket and HTTP through the Server and Client helpers: each
 * test connects, sends topic messages and waits for the answer key or event it expects. ApiTests
 * share one Server through the class fixture, so state such as the theme carries between its
 * tests, while SettingsTests builds its own server after setting environment variables.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrivePortNet.Tests
{
    /// <summary>The WebSocket jobs that need no drive, against one server.</summary>
    public class ApiTests : IClassFixture<Server>
    {
        /// <summary>
        /// One instance, made by xUnit for the whole class and disposed after its last test.
        /// </summary>
        private readonly Server _server;

        public ApiTests(Server server)
        {
            _server = server;
        }

        [Fact]
        public async Task WelcomeComesOnConnect()
        {
            using var client = await _server.Connect();
            var welcome = await client.Receive("Welcome");
            Assert.Equal("driveport-light-theme-1", welcome["Welcome"].Value<string>("Theme"));
        }

        /// <summary>
        /// Waits for a masterAnswer whose isMaster equals the given value; messages without that
        /// key give null, which never equals a bool, so they do not match.
        /// </summary>
        internal static Task MasterAnswer(Client client, bool isMaster) =>
            client.Receive(m => m["masterAnswer"]?.Value<bool>("isMaster") == isMaster);

        [Fact]
        public async Task MasterAccessIsRequestedReleasedAndHandedOver()
        {
            using var first = await _server.Connect();
            using var second = await _server.Connect();

            // A wrong PIN is answered with isMaster false, not with an error hint.
            await first.Send("masterAccess", new { type = "request", pin = "0000" });
            await MasterAnswer(first, false);

            await first.Send("masterAccess", new { type = "request", pin = "1234" });
            await MasterAnswer(first, true);

            // The second asks: the master is told, and releasing hands access over.
            await second.Send("masterAccess", new { type = "request", pin = "1234" });
            // While another connection holds access, a request only notifies the holder and leaves
            // the candidate without access until the holder releases.
            await first.Receive("masterAccessRequested");
            await MasterAnswer(second, false);
            await first.Send("masterAccess", new { type = "release" });
            await MasterAnswer(first, false);
            await MasterAnswer(second, true);

            // A master that drops its connection hands over to the waiting candidate too.
            await first.Send("masterAccess", new { type = "request", pin = "1234" });
            await second.Receive("masterAccessRequested");
            // Disposing closes the master's connection; the poll then shows that the waiting first
            // connection took over.
            second.Dispose();
            await first.Send("masterAccess", new { type = "poll" });
            await MasterAnswer(first, true);
        }

        [Fact]
        public async Task MasterTopicWithoutMasterAccessGetsAccessDeniedHint()
        {
            using var client = await _server.Connect();
            // groupNewGroup needs master access, so a plain connection gets a hint instead of a
            // new group.
            await client.Send("groupNewGroup", new { });
            var hint = await client.Receive("hint");
            Assert.Equal("Access denied", hint["hint"].Value<string>("title"));
        }

        [Fact]
        public async Task GroupsAreCreatedChangedAndDeleted()
        {
            using var client = await _server.ConnectAsMaster();
            await client.Send("groupNewGroup", new { });
            // The new group's id comes back under data.id and addresses every later group message
            // as gid.
            var gid = (await client.Receive("data"))["data"].Value<string>("id");

            await client.Send("groupSaveChanges", new { gid, name = "Truss", color = "RED", maxLoadDiff = 50, nonSimultaneousMovement = true, maxPosDiff = 20 });
            var saved = (await client.Receive("group"))["group"];
            Assert.Equal(("Truss", 50, 20), (saved.Value<string>("name"), saved.Value<int>("maxLoadDiff"), saved.Value<int>("maxPosDiff")));

            await client.Send("groupChangeMaxLoadDiffStatus", new { gid, status = false });
            // Status toggles answer with an "event" name and the new status rather than a keyed
            // object.
            Assert.False((await client.Receive(m => m.Value<string>("event") == "group-change-maxloaddiffstatus")).Value<bool>("status"));
            await client.Send("groupChangeMaxPosDiffStatus", new { gid, status = false });
            Assert.False((await client.Receive(m => m.Value<string>("event") == "group-change-maxposdiffstatus")).Value<bool>("status"));

            await client.Send("allGroups", new { });
            var group = (await client.Receive("groups"))["groups"].Single(g => g.Value<string>("Id") == gid);
            // allGroups returns the stored objects with PascalCase names, confirming both
            // switched-off flags were kept.
            Assert.False(group.Value<bool>("MaximumLoadDiffEnabled") || group.Value<bool>("MaximumPositionDiffEnabled"));

            await client.Send("deleteGroup", new { gid });
            Assert.True((await client.Receive(m => m.Value<string>("event") == "group-delete")).Value<bool>("success"));
            // Deleting an id no group has answers success false instead of failing.
            await client.Send("deleteGroup", new { gid = Guid.NewGuid().ToString() });
            Assert.False((await client.Receive(m => m.Value<string>("event") == "group-delete")).Value<bool>("success"));
        }

        [Fact]
        public async Task EmergencyModeNeedsThePinAndIsLeft()
        {
            using var client = await _server.ConnectAsMaster();
            await client.Send("requestEmergencyMode", new { pin = "9999" });
            Assert.Equal("Wrong pin", (await client.Receive("hint"))["hint"].Value<string>("title"));
            // Any next snapshot will do: it must still show the mode off after the wrong PIN.
            Assert.False((await client.WaitForSnapshot(_ => true))["systemState"].Value<bool>("emergencyModeActive"));

            await client.Send("requestEmergencyMode", new { pin = "1234" });
            var state = (await client.WaitForSnapshot(s => s["systemState"].Value<bool>("emergencyModeActive")))["systemState"];
            // The seconds left must lie between 110 and 120, leaving ten seconds of slack for the
            // delay before the snapshot is read.
            Assert.InRange(state.Value<int>("emergencyModeSecondsLeft"), 110, 120);

            await client.Send("leaveEmergencyMode", new { });
            await client.WaitForSnapshot(s => !s["systemState"].Value<bool>("emergencyModeActive"));
        }

        [Fact]
        public async Task ThemeChangeReachesEveryClient()
        {
            using var first = await _server.Connect();
            using var second = await _server.Connect();
            await first.Send("themeChange", new { theme = "driveport-dark-theme-1" });
            Assert.Equal("driveport-dark-theme-1", (await second.Receive("Data"))["Data"].Value<string>("Theme"));
            using var third = await _server.Connect();
            // A connection made afterwards gets the new theme in its Welcome, so the theme is held
            // by the server, not per connection.
            Assert.Equal("driveport-dark-theme-1", (await third.Receive("Welcome"))["Welcome"].Value<string>("Theme"));
        }

        [Fact]
        public async Task PeriodicSnapshotComesEverySecond()
        {
            using var client = await _server.Connect();
            await client.Send("registerForPeriodic", new { });
            var first = DateTime.Now;
            await client.Receive("systemState");
            await client.Receive("systemState");
            // Two snapshots a second apart arrive between about one and two seconds after the
            // clock starts, depending on where the first falls; 0.5 and 3 add slack.
            Assert.InRange((DateTime.Now - first).TotalSeconds, 0.5, 3);
        }

        [Fact]
        public async Task ReportAndClientPagesAreServed()
        {
            var http = _server.Http();
            // Http gives a plain HTTP client on the same server, for the report page and the
            // client's index page.
            Assert.Contains("DrivePortNet report", await http.GetStringAsync("/Report/Default"));
            Assert.Contains("<html>", await http.GetStringAsync("/"));
        }
    }

    /// <summary>The PINs are the settings' ones, with a server of its own.</summary>
    public class SettingsTests
    {
        [Fact]
        public async Task MasterAndEmergencyPinsComeFromTheSettings()
        {
            // The variables are set before the server is built so its settings pick them up; the
            // finally block clears them so servers made later fall back to the defaults.
            Environment.SetEnvironmentVariable("MasterAccessPin", "2468");
            Environment.SetEnvironmentVariable("EmergencyModePin", "1357");
            try
            {
                using var server = new Server();
                using var client = await server.Connect();
                await client.Send("masterAccess", new { type = "request", pin = "1234" });
                // The PIN 1234, accepted by the fixture's server, no longer grants access once the
                // setting replaces it.
                await ApiTests.MasterAnswer(client, false);
                await client.Send("masterAccess", new { type = "request", pin = "2468" });
                await ApiTests.MasterAnswer(client, true);

                await client.Send("requestEmergencyMode", new { pin = "1234" });
                Assert.Equal("Wrong pin", (await client.Receive("hint"))["hint"].Value<string>("title"));
                await client.Send("requestEmergencyMode", new { pin = "1357" });
                await client.WaitForSnapshot(s => s["systemState"].Value<bool>("emergencyModeActive"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MasterAccessPin", null);
                Environment.SetEnvironmentVariable("EmergencyModePin", null);
            }
        }
    }
}
