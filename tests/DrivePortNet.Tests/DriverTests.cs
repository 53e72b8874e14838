/*
 * Tests the DMX USB Pro driver straight on the serial line. Each test gets a fresh driver, started
 * in the constructor and shut down in Dispose, and checks discovery, DMX output between RDM
 * requests, error reporting, or giving up on a port that stays silent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using SerialDmxDriver.Common.Exceptions;
using SerialDmxDriver.Common.RDM;
using SerialDmxDriver.Common.RDMDefines;
using SerialDmxDriver.DmxUsbPro;
using Tools;
using Xunit;

namespace DrivePortNet.Tests
{
    /// <summary>The driver's own rules, over the serial line to the stand-in, with no server.</summary>
    public sealed class DriverTests : IDisposable
    {
        /// <summary>
        /// Colon form of the UID, as RdmUid parses it; the server reports the same drive with a
        /// dash.
        /// </summary>
        private static readonly RdmUid FirstDrivePort = RdmUid.FromString("06A1:00000101");
        private readonly DmxUsbProDriver _driver = new DmxUsbProDriver(NullLogger<DmxUsbProDriver>.Instance);

        public DriverTests()
        {
            // Init runs here, so every test starts on an opened driver.
            _driver.Init(100, 0);
        }

        public void Dispose() => _driver.Shutdown();

        [Fact]
        public void DiscoverySplitsCollisionsAndDecodesEveryDevice()
        {
            var found = _driver.RdmDiscoverFull();
            // All four UIDs, including the one with another prefix, must come out of the full
            // discovery.
            Assert.Equal(new[] { "06A1:00000101", "06A1:00000102", "06A1:00000103", "7A70:80000001" },
                found.Select(uid => uid.ToString()).OrderBy(uid => uid));
        }

        [Fact]
        public void DmxOutputKeepsRdmRepliesInStep()
        {
            // A frame of 512 zero slots goes out first, and the RDM reply that follows must still
            // be the answer to this GET.
            _driver.DmxOut(new byte[512]);
            var answer = _driver.RdmGet(FirstDrivePort, 0, ParameterId.DEVICE_MODEL_DESCRIPTION.ToInt());
            Assert.Equal(("DrivePort", ResponseType.RESPONSE_TYPE_ACK), (answer.ParameterData.ToAsciiString(), answer.ResponseType));
        }

        [Fact]
        public void RdmErrorsAreTold()
        {
            // An unknown UID times out, an unsupported parameter comes back as a NACK, and a
            // 600-byte payload is rejected with ArgumentException.
            Assert.Throws<RdmTimeoutException>(() => _driver.RdmGet(RdmUid.FromString("06A1:00000999"), 0, ParameterId.DEVICE_LABEL.ToInt()));
            Assert.Equal(ResponseType.RESPONSE_TYPE_NACK_REASON, _driver.RdmGet(FirstDrivePort, 0, ParameterId.LAMP_HOURS.ToInt()).ResponseType);
            Assert.Throws<ArgumentException>(() => _driver.RdmSet(FirstDrivePort, 0, ParameterId.DEVICE_LABEL.ToInt(), new byte[600]));
        }

        [Fact]
        public void SearchGivesUpOnAPortWhoseDeviceNeverAnswers()
        {
            // In with-widget.sh's mount namespace: the stand-in's port is hidden, and a port that
            // nothing answers on is the only one listed.
            using var silent = Process.Start(new ProcessStartInfo("socat") { ArgumentList = { "PTY,link=/dev/ttyACM9,rawer", "EXEC:sleep 60" } });
            // Hiding the existing port's sysfs entry leaves ttyACM9 as the only serial port the
            // search can find.
            Directory.Move("/sys/class/tty/ttyUSB0", "/sys/class/tty/.ttyUSB0");
            try
            {
                while (!File.Exists("/dev/ttyACM9")) Thread.Sleep(50);
                Directory.CreateDirectory("/sys/class/tty/ttyACM9/device/tty");
                var search = Task.Run(() => new DmxUsbProDriver(NullLogger<DmxUsbProDriver>.Instance).Init(100, 0));
                // WaitAny returns 0 only if the search ends within 5 seconds.
                Assert.True(Task.WaitAny(search, Task.Delay(5000)) == 0, "The search still waits on the silent port");
                // The task wraps what Init threw, and the inner exception must be a
                // WidgetConnectionException.
                Assert.IsType<WidgetConnectionException>(search.Exception.InnerException);
            }
            finally
            {
                // Restores the sysfs tree and ends the silent process, so later tests find the
                // usual port again.
                Directory.Delete("/sys/class/tty/ttyACM9", true);
                Directory.Move("/sys/class/tty/.ttyUSB0", "/sys/class/tty/ttyUSB0");
                silent.Kill(true);
                File.Delete("/dev/ttyACM9");
            }
        }
    }
}
