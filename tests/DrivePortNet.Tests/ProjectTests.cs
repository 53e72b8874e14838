/*
 * Tests that build their own Server instead of sharing a fixture, because one restarts the server
 * on the same HOME and the other loads a hand-edited project file. Projects are handled over the
 * WebSocket with project topics, and answers are matched by their activeProject key. The helpers
 * in DriveTests supply the drive ids and the single-move setup.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrivePortNet.Tests
{
    /// <summary>Project files in the server's HOME, across a restart of the server.</summary>
    public class ProjectTests
    {
        private static string ActiveName(JObject answer) => answer["activeProject"].Value<string>("projectName");

        [Fact]
        public async Task ProjectsAreCreatedSavedListedLoadedAndRestored()
        {
            string home;
            // The first server's HOME is kept, so the second server opens the same files.
            using (var server = new Server())
            {
                home = server.Home;
                using var client = await server.Connect();
                await client.Send("projectNew", new { projectName = "Stage A" });
                Assert.Equal("Stage A", ActiveName(await client.Receive("activeProject")));
                // The theme is changed before saving, so the restart can show it came back from
                // the file.
                await client.Send("themeChange", new { theme = "driveport-dark-theme-1" });
                await client.Send("projectSave", new { });
                await client.Receive("activeProject");

                await client.Send("projectNew", new { projectName = "Stage B" });
                await client.Receive("activeProject");
                // Renaming the active project writes its file under the new name, as checked
                // below.
                await client.Send("projectChange", new { projectName = "Stage B2" });
                Assert.Equal("Stage B2", ActiveName(await client.Receive("activeProject")));
                Assert.True(File.Exists(Path.Combine(home, "Stage B2.dpdump")));

                await client.Send("projectListAvailable", new { });
                var projects = (await client.Receive("projectListAvailable"))["projectListAvailable"]["projects"];
                // Files are listed with their .dpdump extension and must carry a creationDate.
                Assert.Contains(projects, p => p.Value<string>("fileName") == "Stage A.dpdump" && p["creationDate"] != null);

                // Stage A is loaded back after Stage B2 became active.
                await client.Send("projectLoad", new { fileName = "Stage A.dpdump" });
                Assert.Equal("Stage A", ActiveName(await client.Receive("activeProject")));
            }

            // The snapshot written last is the one a restarted server comes back with.
            using (var server = Server.At(home))
            {
                using var client = await server.Connect();
                // The Welcome's Title and Theme must both come from Stage A.
                var welcome = (await client.Receive("Welcome"))["Welcome"];
                Assert.Equal(("Stage A", "driveport-dark-theme-1"), (welcome.Value<string>("Title"), welcome.Value<string>("Theme")));
            }
        }

        [Fact]
        public async Task DriveOfTheProjectMissingOnTheLineIsNotRespondingAndSwitchesDmxOff()
        {
            using var server = new Server();
            using var master = await server.ConnectAsMaster();
            await master.Send("projectNew", new { projectName = "With ghost" });
            await master.Receive("activeProject");
            // The ids are taken before the save, so the saved project holds the drives on the
            // line.
            var ids = await DriveTests.DriveIds(master);
            await master.Send("projectSave", new { });
            await master.Receive("activeProject");

            // The saved project gets a fourth drive with a UID no device on the line has.
            var file = Path.Combine(server.Home, "With ghost.dpdump");
            var project = JObject.Parse(File.ReadAllText(file));
            // The extra drive copies the first one, then gets a new Guid, a device id and a dashed
            // UID that no device answers to, and a start address of its own.
            var ghost = project["DrivePorts"][0].DeepClone();
            ghost["Id"]["Id"] = Guid.NewGuid().ToString();
            ghost["Id"]["DeviceId"] = 0x999;
            ghost["Id"]["AlternativeUid"] = "06A1-00000999";
            ghost["State"]["dmxStartAddress"] = 301;
            ((JArray)project["DrivePorts"]).Add(ghost);
            // Written under a new name, so the saved With ghost file stays as it was.
            File.WriteAllText(Path.Combine(server.Home, "Ghost.dpdump"), project.ToString());

            // The switch goes on before loading, so the test can show that the missing drive turns
            // it off.
            await DriveTests.AllowSingleMovesAndSwitchOn(master);
            await master.Send("projectLoad", new { fileName = "Ghost.dpdump" });
            await master.Receive("activeProject");
            var snapshot = await master.WaitForSnapshot(s => DriveTests.Drive(s, "06A1-00000999")["drivePortErrors"].Any());
            Assert.Equal("ERROR_NOT_RESPONDING", DriveTests.Drive(snapshot, "06A1-00000999")["drivePortErrors"][0].Value<string>("ErrorType"));
            Assert.False(snapshot["systemState"].Value<bool>("globalDmxSwitch"));
            // Only the added drive reports an error; the drives on the line must have none.
            Assert.All(ids, id => Assert.Empty(DriveTests.Drive(snapshot, id)["drivePortErrors"]));
        }
    }
}
