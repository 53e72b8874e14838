/*
 * RDM command class bytes, where each response code is its request code plus one.
 */
namespace SerialDmxDriver.Common.RDMDefines
{
    public enum CommandClass
    {
        DISCOVERY_COMMAND = 0x10,
        DISCOVERY_COMMAND_RESPONSE = 0x11,
        GET_COMMAND = 0x20,
        GET_COMMAND_RESPONSE = 0x21,
        SET_COMMAND = 0x30,
        SET_COMMAND_RESPONSE = 0x31,
    }
}
