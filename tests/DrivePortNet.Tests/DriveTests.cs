/*
 * Integration tests that drive the server over its WebSocket as master and check drive ports
 * through full-data snapshots. The shared helpers discover the line, list port ids, and set the
 * none group up so that one drive can move on its own with the global DMX switch on; ProjectTests
 * reuses DriveIds, Drive and AllowSingleMovesAndSwitchOn. Each test opens its own master client on
 * the one Server the class shares. Groups, positions and settings left by one test can therefore
 * be seen by the next. Most checks send a topic and then poll snapshots until a field matches,
 * instead of reading a direct reply.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DrivePortNetService.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrivePortNet.Tests
{
    /// <summary>
    /// The jobs that reach the drives: server, services, driver, serial line and the stand-in's
    /// three DrivePorts (and one device of another maker).
    /// </summary>
    public class DriveTests : IClassFixture<Server>
    {
        /// <summary>
        /// The one server the class fixture builds for the whole class; every test connects to it
        /// afresh.
        /// </summary>
        private readonly Server _server;

        public DriveTests(Server server)
        {
            _server = server;
        }

        /// <summary>Discovers the line and returns the drive ports the answer lists.</summary>
        internal static async Task<JArray> Discover(Client master)
        {
            // Discovery can take long, so the ports answer gets up to 60 seconds instead of the
            // default 10, and any messages arriving before it are passed over by Receive.
            await master.Send("rdmDiscover", new { });
            return (JArray)(await master.Receive("ports", 60))["ports"];
        }

        /// <summary>
        /// Looks a drive up by its dashed id in the snapshot's drivePorts object; the result is
        /// null when the id is absent.
        /// </summary>
        internal static JToken Drive(JObject snapshot, string id) => snapshot["drivePorts"][id];

        /// <summary>
        /// The operator's setup for moving drives one by one, after a discovery has put them all in
        /// the none group: that group may move them apart, then the global DMX switch goes on.
        /// </summary>
        internal static async Task AllowSingleMovesAndSwitchOn(Client master, string gid = Server.NoneGroup)
        {
            // Writes the group's settings with nonSimultaneousMovement true and both difference
            // limits at zero; the fixed name and color replace whatever the group had.
            await master.Send("groupSaveChanges", new { gid, name = "G:NONE", color = "DEFAULT", maxLoadDiff = 0, nonSimultaneousMovement = true, maxPosDiff = 0 });
            // Turns the group's position-difference check off.
            await master.Send("groupChangeMaxPosDiffStatus", new { gid, status = false });
            // The switch only goes on once every group's groupErrors list is empty in a snapshot.
            await master.WaitForSnapshot(s => s["groups"].Values().All(g => !g["groupErrors"].Any()));
            await master.Send("globals", new { global_dmx_switch = true });
            // Waits for the globals event that reports the switch as true; an echo that reports
            // false is passed over.
            await master.Receive(m => m.Value<string>("event") == "globals" && m.Value<bool>("global_dmx_switch"));
        }

        /// <summary>The drive ports' ids, discovering the line first where the server has none.</summary>
        internal static async Task<string[]> DriveIds(Client master)
        {
            // Any snapshot will do here, since it only supplies the current drivePorts object.
            var drivePorts = (JObject)(await master.WaitForSnapshot(_ => true))["drivePorts"];
            // An empty object means this server has not discovered yet, so the ids come from a
            // discovery answer instead.
            if (!drivePorts.HasValues)
            {
                // Both branches sort the ids, so callers can pick a port by position, such as [0]
                // or Last(), whichever branch ran.
                return (await Discover(master)).Select(p => p.Value<string>("id")).OrderBy(id => id).ToArray();
            }
            return drivePorts.Properties().Select(p => p.Name).OrderBy(id => id).ToArray();
        }

        [Fact]
        public async Task RdmDiscoverFindsTheThreeDrivePortsOnly()
        {
            using var master = await _server.ConnectAsMaster();
            var ports = await Discover(master);
            // The driver finds a fourth device on the line, but only these three come back as
            // drive ports; their ids use a dash where the driver's UID strings use a colon.
            Assert.Equal(new[] { "06A1-00000101", "06A1-00000102", "06A1-00000103" }, ports.Select(p => p.Value<string>("id")).OrderBy(id => id));
            Assert.All(ports, p => Assert.False(string.IsNullOrEmpty(p.Value<string>("label"))));
            var snapshot = await master.WaitForSnapshot(_ => true);
            // For each port, the velocity in the discovery answer must equal the one in the
            // snapshot.
            Assert.All(ports, p => Assert.Equal(Drive(snapshot, p.Value<string>("id"))["driveState"].Value<int>("motorVelocityDown"), p.Value<int>("motorVelocityDown")));
            // A distinct count of 3 means no two drive ports share a DMX start address.
            Assert.Equal(3, snapshot["drivePorts"].Values().Select(d => d["driveState"].Value<int>("dmxStartAddress")).Distinct().Count());
        }

        [Fact]
        public async Task DrivePortsTakenBeforeARediscoveryStayReadable()
        {
            using var master = await _server.ConnectAsMaster();
            // Makes sure the service holds ports to enumerate, discovering first if needed.
            await DriveIds(master);
            // The enumerator is taken before discovery runs again, and the second MoveNext must
            // still succeed after the rediscovery.
            using var taken = _server.Services.GetRequiredService<DrivePortService>().DrivePorts.GetEnumerator();
            Assert.True(taken.MoveNext());
            await Discover(master);
            Assert.True(taken.MoveNext());
        }

        /// <summary>
        /// Each row gives the topic, the content key, the value as JSON text and the dotted path in
        /// the port's snapshot entry; an optional fifth value is the JSON expected there when it
        /// differs from what was sent, for example dmx512Consent sent as true reads back as 1.
        /// </summary>
        [Theory]
        [InlineData("drivePortLabelChange", "newlabel", "\"Hoist left\"", "label")]
        [InlineData("drivePortDmxAddressChange", "dmxAddr", "201", "driveState.dmxStartAddress")]
        [InlineData("movementInvertChange", "state", "true", "driveState.statusInvertMovement")]
        [InlineData("loadLowerLimitChange", "limit", "15", "driveState.loadLowerLimit")]
        [InlineData("loadUpperLimitChange", "limit", "1500", "driveState.loadUpperLimit")]
        [InlineData("motorVelocityUpChange", "velocity", "1300", "driveState.motorVelocityUp")]
        [InlineData("motorVelocityDownChange", "velocity", "1100", "driveState.motorVelocityDown")]
        [InlineData("chainLengthChange", "length", "1250", "driveState.chainLengthTimeBased")]
        [InlineData("chainLengthLowerLimitChange", "limit", "100", "driveState.chainLengthLowerLimit")]
        [InlineData("chainLengthUpperLimitChange", "limit", "9000", "driveState.chainLengthUpperLimit")]
        [InlineData("chainLinkLengthChange", "length", "7", "driveState.chainLinkLength")]
        [InlineData("autoMainsCorrectionChange", "state", "true", "driveState.statusAutomaticPhaseCorrection")]
        [InlineData("dmx512ConsentChange", "state", "true", "driveState.dmx512Consent", "1")]
        [InlineData("dmx512GroupMovementChange", "state", "true", "driveState.dmx512GroupMovement", "510")]
        [InlineData("drivePortLengthMonitoringChange", "state", "true", "driveState.configurationRangeMonitoringLength")]
        [InlineData("drivePortLengthSensorChange", "state", "true", "driveState.lengthSensorEnabled")]
        [InlineData("drivePortLoadMonitoringChange", "state", "true", "driveState.configurationRangeMonitoringLoad")]
        [InlineData("drivePortLoadSensorChange", "sensorType", "\"FORCE_SENSOR_TECSIS_F53C1\"", "driveState.configurationLoadSensorMode")]
        public async Task DriveSettingIsWrittenAndReadBackInTheNextStatus(string topic, string key, string value, string field, string expected = null)
        {
            using var master = await _server.ConnectAsMaster();
            // Every row changes the same drive, the last id in sorted order.
            var id = (await DriveIds(master)).Last();
            // Only the label topic names the port with driveport_id, and every other topic uses
            // id; parsing the value sends numbers, booleans and quoted strings as their JSON
            // types.
            var content = new JObject { [key] = JToken.Parse(value), [topic == "drivePortLabelChange" ? "driveport_id" : "id"] = id };
            await master.Send(topic, content);
            var wanted = JToken.Parse(expected ?? value);
            // SelectToken walks dotted paths such as driveState.dmxStartAddress inside the port's
            // entry.
            await master.WaitForSnapshot(s => JToken.DeepEquals(Drive(s, id).SelectToken(field), wanted));
        }
        private static int Position(JObject snapshot, string id) => Drive(snapshot, id).Value<int>("currentPosition");

        /// <summary>
        /// The direction the motor reports, compared below with UP, DOWN or HALT.
        /// </summary>
        private static string Moving(JObject snapshot, string id) => Drive(snapshot, id)["driveState"].Value<string>("motorMovement");

        [Fact]
        public async Task DirectionChangesMoveTheDrivesWithTheGlobalSwitchOn()
        {
            using var master = await _server.ConnectAsMaster();
            // Discovery comes first, so all three ports sit in the none group before it is set up.
            var ids = (await Discover(master)).Select(p => p.Value<string>("id")).ToArray();
            await AllowSingleMovesAndSwitchOn(master);

            var start = await master.WaitForSnapshot(_ => true);
            await master.Send("drivePortDirectionChange", new { id = ids[0], direction = "UP" });
            // Moving alone is not enough; the position must also have risen more than 10 above the
            // start snapshot.
            await master.WaitForSnapshot(s => Moving(s, ids[0]) == "UP" && Position(s, ids[0]) > Position(start, ids[0]) + 10);
            await master.Send("drivePortDirectionChange", new { id = ids[0], direction = "HALT" });
            await master.WaitForSnapshot(s => Moving(s, ids[0]) == "HALT");

            start = await master.WaitForSnapshot(_ => true);
            // The group topic moves every member of the none group, and the check covers the three
            // discovered ids.
            await master.Send("drivePortGroupDirectionChange", new { gid = Server.NoneGroup, direction = "DOWN" });
            await master.WaitForSnapshot(s => ids.All(id => Moving(s, id) == "DOWN" && Position(s, id) < Position(start, id) - 10));
            await master.Send("drivePortGroupDirectionChange", new { gid = Server.NoneGroup, direction = "HALT" });
            var halted = await master.WaitForSnapshot(s => ids.All(id => Moving(s, id) == "HALT"));
            // Halting the group must leave the global switch on.
            Assert.True(halted["systemState"].Value<bool>("globalDmxSwitch"));
        }

        [Fact]
        public async Task TargetPositionIsReachedWithinTheTolerance()
        {
            using var master = await _server.ConnectAsMaster();
            // The second port in the discovery answer's order.
            var id = (await Discover(master))[1].Value<string>("id");
            await AllowSingleMovesAndSwitchOn(master);

            // A target 60 above the current position, so 500 gives 560.
            int target = Position(await master.WaitForSnapshot(_ => true), id) + 60;
            await master.Send("drivePortTargetPositionChange", new { id, targetposition = target });
            await master.Send("drivePortDirectionChange", new { id, direction = "TARGET" });
            // Waiting for UP first keeps a HALT seen before the move starts from counting as
            // arrival.
            await master.WaitForSnapshot(s => Moving(s, id) == "UP");
            var reached = await master.WaitForSnapshot(s => Moving(s, id) == "HALT");
            // Arrival is accepted within 7 either side, so 553 to 567 for a target of 560.
            Assert.InRange(Position(reached, id), target - 7, target + 7);
        }

        [Fact]
        public async Task DriveGroupAndUiPositionChange()
        {
            using var master = await _server.ConnectAsMaster();
            var id = (await DriveIds(master))[0];
            await master.Send("groupNewGroup", new { });
            // The new group's id comes back under data.
            var gid = (await master.Receive("data"))["data"].Value<string>("id");

            await master.Send("drivePortGroupChange", new { id, gid });
            // The move is confirmed by a driveport-group event that carries the gid.
            Assert.Equal(gid, (await master.Receive(m => m.Value<string>("event") == "driveport-group")).Value<string>("gid"));
            await master.Send("drivePortUIPositionChange", new { id, x = 120, y = 45 });
            // Value<int?> lets a null x read as no match instead of throwing.
            var snapshot = await master.WaitForSnapshot(s => Drive(s, id)["uiPosition"].Value<int?>("x") == 120);
            // The snapshot's groupName is expected to equal the gid.
            Assert.Equal((gid, 45), (Drive(snapshot, id).Value<string>("groupName"), Drive(snapshot, id)["uiPosition"].Value<int>("y")));
            await master.Send("allDrivePorts", new { });
            // The allDrivePorts reply is told apart by a drivePorts array, where snapshots hold an
            // object; its entries use PascalCase, with the dashed id under Id.AlternativeUid.
            var drivePort = (await master.Receive(m => m["drivePorts"] is JArray))["drivePorts"].Single(d => d["Id"].Value<string>("AlternativeUid") == id);
            Assert.Equal((gid, 120), (drivePort.Value<string>("GroupId"), drivePort["UIPosition"].Value<int>("X")));
        }

        [Fact]
        public async Task TargetPositionPresetsAreSavedSetResetAndDeleted()
        {
            using var master = await _server.ConnectAsMaster();
            // The first two ids in sorted order both join a new group.
            var ids = (await DriveIds(master)).Take(2).ToArray();
            await master.Send("groupNewGroup", new { });
            var gid = (await master.Receive("data"))["data"].Value<string>("id");
            foreach (var id in ids)
            {
                await master.Send("drivePortGroupChange", new { id, gid });
            }

            await master.Send("groupNewTargetPositionPreset", new { gid, presetName = "Show" });
            // Each save answers with the group's preset list.
            await master.Receive("list");
            // Saved again under the same name, the preset replaces the first.
            await master.Send("groupNewTargetPositionPreset", new { gid, presetName = "Show" });
            // Targets holds one entry per group member, each with its port id and saved position.
            var targets = (await master.Receive("list"))["list"].Single()["Targets"];
            Assert.Equal(ids, targets.Select(t => t["DrivePortId"].Value<string>("AlternativeUid")).OrderBy(i => i));
            // The position drive 0 had when the preset was stored; the later steps measure against
            // it.
            int saved = targets.First(t => t["DrivePortId"].Value<string>("AlternativeUid") == ids[0]).Value<int>("TargetPosition");

            await master.Send("groupSetToTargetPositionPreset", new { gid, presetName = "Show" });
            // Setting the preset selects TARGET on every member and loads the saved target.
            await master.WaitForSnapshot(s => ids.All(id => Drive(s, id).Value<string>("selectedDirection") == "TARGET") && Drive(s, ids[0]).Value<int>("targetPosition") == saved);

            // Shifts the reported position by 300 (400 becomes 700), so the reset has something to
            // undo.
            await master.Send("chainLengthChange", new { id = ids[0], length = saved + 300 });
            await master.WaitForSnapshot(s => Position(s, ids[0]) == saved + 300);
            await master.Send("groupResetToTargetPositionPreset", new { gid, presetName = "Show" });
            // Reset must bring the position back to the saved value and select HALT.
            await master.WaitForSnapshot(s => Position(s, ids[0]) == saved && Drive(s, ids[0]).Value<string>("selectedDirection") == "HALT");

            await master.Send("groupDeleteTargetPositionPreset", new { gid, presetName = "Show" });
            // The delete answers with the remaining list, which is empty here.
            Assert.Empty((await master.Receive("list"))["list"]);
        }

        [Fact]
        public async Task EmergencyModeResynchronisesTheRetractTime()
        {
            using var master = await _server.ConnectAsMaster();
            var ids = await DriveIds(master);
            await master.Send("requestEmergencyMode", new { pin = "1234" });
            // After entering emergency mode, every drive's remaining retract time must rise above
            // 110.
            await master.WaitForSnapshot(s => ids.All(id => Drive(s, id)["driveState"].Value<int>("remainingRetractTime") > 110));
            await master.Send("leaveEmergencyMode", new { });
            // Leaving emergency mode must bring each drive's retract time back to zero.
            await master.WaitForSnapshot(s => ids.All(id => Drive(s, id)["driveState"].Value<int>("remainingRetractTime") == 0));
        }
    }
}
