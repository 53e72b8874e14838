/*
 * Holds the fields decoded from an RDM response. RdmPackageParser.CreateRdmAnswer fills it and
 * keeps the raw parameter id in ParameterIdValue beside the enum in ParameterId.
 */
using SerialDmxDriver.Common.RDMDefines;

namespace SerialDmxDriver.Common.RDM
{
    public class RdmAnswer
    {
        public ResponseType ResponseType { get; set; }
        public byte MessageCount { get; set; }
        public int SubDevice { get; set; }
        public CommandClass CommandClass { get; set; }
        public ParameterId ParameterId { get; set; }
        public int ParameterIdValue { get; set; }
        public byte[] ParameterData { get; set; }
    }
}
