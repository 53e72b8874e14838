/*
 * Encodes outgoing RDM requests into byte arrays and decodes RDM responses into RdmAnswer objects,
 * both by fixed offsets: a 24-byte header, parameter data from offset 24, then a two-byte
 * checksum. CreateRdmPackage takes each transaction number from a static counter shared by every
 * package it builds. CreateRdmAnswer starts reading at a caller-given offset, so a response that
 * sits after other bytes in a buffer can be decoded in place.
 */
using SerialDmxDriver.Common.Exceptions;
using SerialDmxDriver.Common.RDMDefines;
using Tools;

namespace SerialDmxDriver.Common.RDM
{
    public class RdmPackageParser
    {
        /// <summary>
        /// Starts at -1 so that the first NextTransaction call yields 0.
        /// </summary>
        private static int _transactionCounter = -1;

        public static RdmAnswer CreateRdmAnswer(byte[] package, int rdmStartOffset)
        {
            // check start byte
            if (package[rdmStartOffset] != (int)CommonCodes.RDM_START_CODE)
            {
                throw new RdmDataException(string.Format("Package does not begin with RDM_START_CODE({0} at offset {1} but with value {2}", (byte)CommonCodes.RDM_START_CODE, rdmStartOffset, package[rdmStartOffset]));
            }
            // Two-byte fields are read high byte first. For example, bytes 0x00 0x60 at offsets 21
            // and 22 give parameter id 0x0060, which is DEVICE_INFO.
            var responseType = EnumTools.EnumFromValue<ResponseType>(package[rdmStartOffset + 16]);
            var messageCount = package[rdmStartOffset + 17];
            var subDevice = (package[rdmStartOffset + 18] << 8) | package[rdmStartOffset + 19];
            var commandClass = EnumTools.EnumFromValue<CommandClass>(package[rdmStartOffset + 20]);
            var intParameterId = (package[rdmStartOffset + 21] << 8) | package[rdmStartOffset + 22];
            var parameterId = EnumTools.EnumFromValue<ParameterId>(intParameterId);
            // The length byte at offset 23 sizes the array, so the data spans offsets 24 to 24 +
            // length - 1. A length of zero gives an empty array, not null.
            var data = new byte[package[rdmStartOffset + 23]];
            System.Array.Copy(package, rdmStartOffset + 24, data, 0, data.Length);

            return new RdmAnswer
            {
                CommandClass = commandClass,
                MessageCount = messageCount,
                ParameterData = data,
                ParameterId = parameterId,
                ResponseType = responseType,
                SubDevice = subDevice,
                ParameterIdValue = intParameterId
            };
        }

        public static byte[] CreateRdmPackage(RdmUid destinationUid, int subDevice, RdmUid sourceUid, CommandClass commandClass, int paramId, byte[] paramData)
        {
            // Made of 24 header bytes plus 2 checksum bytes, so with no parameter data the package
            // is 26 bytes long.
            const int minPackageSize = 24 + 2;
            int parameterDataSize = paramData != null ? paramData.Length : 0;
            int packageSize = minPackageSize + parameterDataSize;
            // For example, 2 bytes of parameter data give packageSize 28 and checksumStart 26, and
            // 26 is also the message length written at offset 2.
            int checksumStart = packageSize - 2;
            if (checksumStart < 24)
            {
                throw new System.ArgumentException("RDM package too small, must contain at least of 24 bytes");
            }
            byte[] arr = new byte[packageSize];
            //--- START header
            arr[0] = (byte)CommonCodes.RDM_START_CODE; // RDM_START_CODE
            arr[1] = (byte)CommonCodes.RDM_SUB_START_CODE; // RDM_SUB_START_CODE
            arr[2] = (byte)checksumStart; // message length = package-size - 2/checksum
            System.Array.Copy(destinationUid.GetBytes(), 0, arr, 3, 6); // destination UID
            System.Array.Copy(sourceUid.GetBytes(), 0, arr, 9, 6); // source UID
            // Each call advances the shared counter, so consecutive packages carry 0, 1, 2 and so
            // on.
            arr[15] = NextTransaction(); // transaction number
            arr[16] = 0x01; // port ID
            arr[17] = 0x00; // message count
            arr[18] = (byte)(subDevice >> 8); // sub device hi
            arr[19] = (byte)subDevice; // sub device low
            arr[20] = (byte)commandClass.ToInt(); // command class
            arr[21] = (byte)(paramId >> 8); // parameter Id hi
            arr[22] = (byte)paramId; // parameter Id low
            arr[23] = (byte)parameterDataSize; // parameter data length
            //--- END header
            if (paramData != null && parameterDataSize > 0)
            {
                System.Array.Copy(paramData, 0, arr, 24, parameterDataSize); // parameter data
            }
            // checksum = sum of all
            long sum = 0;
            // The checksum covers every byte before it, from the start code through the last
            // parameter data byte.
            int checksumLength = 24 + parameterDataSize;
            for (int i = 0; i < checksumLength; i++)
            {
                sum += arr[i];
            }
            // Only the low 16 bits are kept, stored high byte first. A sum of 0x0412 is written as
            // 0x04 then 0x12.
            sum = sum % 65536;
            arr[checksumStart] = (byte)(sum >> 8);
            arr[checksumStart + 1] = (byte)sum;
            return arr;
        }

        /// <summary>
        /// Advances the counter and returns it, resetting to 0 after 255 so the value always fits
        /// in a byte.
        /// </summary>
        private static byte NextTransaction()
        {
            _transactionCounter++;
            if (_transactionCounter > 0xFF)
            {
                _transactionCounter = 0;
            }
            return (byte)_transactionCounter;
        }
    }
}
