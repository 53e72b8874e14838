using System;
using System.Linq;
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
        private static readonly RdmUid FirstDrivePort = RdmUid.FromString("06A1:00000101");
        private readonly DmxUsbProDriver _driver = new DmxUsbProDriver(NullLogger<DmxUsbProDriver>.Instance);

        public DriverTests()
        {
            _driver.Init(100, 0);
        }

        public void Dispose() => _driver.Shutdown();

        [Fact]
        public void DiscoverySplitsCollisionsAndDecodesEveryDevice()
        {
            var found = _driver.RdmDiscoverFull();
            Assert.Equal(new[] { "06A1:00000101", "06A1:00000102", "06A1:00000103", "7A70:00000001" },
                found.Select(uid => uid.ToString()).OrderBy(uid => uid));
        }

        [Fact]
        public void DmxOutputKeepsRdmRepliesInStep()
        {
            _driver.DmxOut(new byte[512]);
            var answer = _driver.RdmGet(FirstDrivePort, 0, ParameterId.DEVICE_MODEL_DESCRIPTION.ToInt());
            Assert.Equal(("DrivePort", ResponseType.RESPONSE_TYPE_ACK), (answer.ParameterData.ToAsciiString(), answer.ResponseType));
        }

        [Fact]
        public void RdmErrorsAreTold()
        {
            Assert.Throws<RdmTimeoutException>(() => _driver.RdmGet(RdmUid.FromString("06A1:00000999"), 0, ParameterId.DEVICE_LABEL.ToInt()));
            Assert.Equal(ResponseType.RESPONSE_TYPE_NACK_REASON, _driver.RdmGet(FirstDrivePort, 0, ParameterId.LAMP_HOURS.ToInt()).ResponseType);
            Assert.Throws<ArgumentException>(() => _driver.RdmSet(FirstDrivePort, 0, ParameterId.DEVICE_LABEL.ToInt(), new byte[600]));
        }
    }
}
