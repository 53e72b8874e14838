/*
 * Holds one decoded RDM response as read-only values that the constructor sets once, keeping the
 * parameter identifier both as text and as its integer value.
 */
namespace DrivePortNetModel
{
    public class RdmResponse
    {
        public string ResponseType { get; }
        public byte MessageCount { get; }
        public int SubDevice { get; }
        public string CommandClass { get; }
        public string ParameterId { get; }
        public int ParameterIdValue { get; }
        public byte[] ParameterData { get; }
        public RdmResponse(string responseType, byte messageCount, int subDevice, string commandClass, string parameterId, int parameterIdValue, byte[] parameterData)
        {
            ResponseType = responseType;
            MessageCount = messageCount;
            SubDevice = subDevice;
            CommandClass = commandClass;
            ParameterId = parameterId;
            ParameterIdValue = parameterIdValue;
            // The array reference is stored as given, so later changes to the caller's array show
            // through ParameterData.
            ParameterData = parameterData;
        }
    }
}
