using System;
using System.Collections.Generic;
using System.Linq;
using SerialDmxDriver.API;
using SerialDmxDriver.Common;
using SerialDmxDriver.Common.Exceptions;
using SerialDmxDriver.SPI;
using System.IO.Ports;
using Microsoft.Extensions.Logging;
using SerialDmxDriver.Common.RDM;
using RDMDefines = SerialDmxDriver.Common.RDMDefines;
using Tools;
using static SerialDmxDriver.DmxUsbPro.EnttecDefines;


namespace SerialDmxDriver.DmxUsbPro
{
    public class DmxUsbProDriver : IDriver, IDmxWidget
    {
        private readonly ILogger<DmxUsbProDriver> _logger;

        public DmxUsbProDriver(ILogger<DmxUsbProDriver> logger)
        {
            _logger = logger;
        }

        // RDM discovery retry tuning.
        // Defaults match EnttecDefines; override via ConfigureRdmDiscovery.
        private int _muteRetries = EnttecDefines.RDM_DISCOVER_RETRIES;
        private int _branchAttempts = EnttecDefines.RDM_DISCOVER_BRANCH_ATTEMPTS;

        /// <summary>
        /// Configures the retry counts used during RDM discovery (UID tree traversal).
        /// Values of zero or less keep the current setting.
        ///
        ///   - RDM DISC_MUTE (muteRetries):
        ///     Attempts to mute an identified device, so that it no longer
        ///     answers further discovery commands.
        ///
        ///   - RDM DISC_UNIQUE_BRANCH (branchAttempts):
        ///     Attempts per UID range until a valid response is received.
        /// </summary>
        /// <param name="muteRetries">Retries for each DISC_MUTE call.</param>
        /// <param name="branchAttempts">Retries for each DISC_UNIQUE_BRANCH call.</param>
        public void ConfigureRdmDiscovery(int muteRetries, int branchAttempts)
        {
            // Values of zero or less are ignored, so both counts stay at 1 or more.
            if (muteRetries > 0) _muteRetries = muteRetries;
            if (branchAttempts > 0) _branchAttempts = branchAttempts;

            this._logger.LogInformation(
                $"RDM discovery configured: " +
                $"muteRetries={_muteRetries}, branchAttempts={_branchAttempts}");
        }

        private SerialPort port;
        private readonly byte[] readBuffer = new byte[1024];
        /// <summary>
        /// The write buffer holds a 600-byte payload plus the 5 framing bytes.
        /// </summary>
        private readonly byte[] writeBuffer = new byte[600 + PACKAGE_EXTRA_DATA];
        private readonly byte[] emptyBuffer = new byte[0];
        
        private RdmUid widgetUid; //Enttec Pro2 widget UID
        private List<RdmUid> knownUIDList = new List<RdmUid>(); //UIDs of discovered devices during discovery routine
        private bool isPro = false;
        
        //Variables that are set in Init
        private int _portReadTimeout;
        private int _sleepAfterSend;

        private SerialPort PortFromName(string name)
        {
            return new SerialPort
            {
                PortName = name,
                BaudRate = 256000,//DMX constant baudrate, Enttec requirement
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.Two,
                Handshake = Handshake.None,
                ReadTimeout = _portReadTimeout,
                WriteTimeout = -1//no write timeout
            };
        }

        /// <summary>
        /// Composes write buffer so it contains valid request command to be send
        /// </summary>
        /// <param name="packageLabel">Enttec request package label</param>
        /// <param name="payload">Data payload to be sent</param>
        /// <param name="setDmxStartCode">Start code is added before payload, if this flag is set true, payload has data length increased by one</param>
        /// <returns>Length of composed package</returns>
        /// <exception cref="ArgumentException">Thrown when wrong request type specified</exception>
        private int ComposePackage(EnttecRequestLabel packageLabel, byte[] payload, bool setDmxStartCode)
        {
            // A null payload is treated as zero length and nothing is copied.
            int dataLength = payload?.Length ?? 0;
            if (dataLength > 600)
            {
                throw new ArgumentException($"Maximum size of payload is 600, " +
                                            $"given payload has {dataLength} bytes.");
            }

            // && binds tighter than ||, so the upper bound applies only when ExpectedDataSizeMax >
            // 0. A maximum of 0 means no upper limit.
            if (dataLength < packageLabel.ExpectedDataSizeMin || packageLabel.ExpectedDataSizeMax > 0 && dataLength > packageLabel.ExpectedDataSizeMax)
            {
                throw new ArgumentException($"Package of type {packageLabel.Label1} requireds payload in range: [{packageLabel.ExpectedDataSizeMin}, {packageLabel.ExpectedDataSizeMax}]. " +
                                            $"Payload with size {dataLength} given!");
            }

            int startCode = setDmxStartCode ? 1 : 0;
            // Total frame length is start, label, two length bytes, optional start code, payload
            // and end byte. A 512-byte DMX frame with start code gives 512 + 5 + 1 = 518.
            int length = dataLength + PACKAGE_EXTRA_DATA + startCode;
            writeBuffer[PACKAGE_LABEL_POS] = packageLabel.Label1;
            // The length field counts the start code too, so 512 payload bytes with start code are
            // sent as 513 (0x01, 0x02).
            writeBuffer[2] = (byte)(dataLength + startCode); //LSB
            writeBuffer[3] = (byte)((dataLength + startCode) >> 8); //MSB
            if (setDmxStartCode)
            {
                // The zero start code takes the first data slot, and the payload is copied one
                // byte later.
                writeBuffer[PACKAGE_HEADER_DATA] = 0;
            }

            if (payload != null)
            {
                Array.Copy(payload, 0, writeBuffer, PACKAGE_HEADER_DATA + startCode, dataLength);
            }

            // The end byte is written at the last position of every frame. Bytes beyond it in
            // writeBuffer are left over from earlier frames and are not sent.
            writeBuffer[length - 1] = PACKAGE_END;
            return length;
        }

        /// <summary>
        /// Reads the given number of bytes from the port; a timeout ends the read short.
        /// </summary>
        /// <param name="buffer">Buffer to be written to</param>
        /// <param name="length">Number of bytes to read</param>
        /// <returns>Number of bytes read</returns>
        private int ReadBytes(byte[] buffer, int length)
        {
            int read = 0;
            while (read < length)
            {
                try
                {
                    read += port.Read(buffer, read, length - read);
                }
                catch (TimeoutException)
                {
                    _logger.LogError($"Timeout during serial read. Already read {read} from {length} bytes.");
                    break;
                }
            }

            return read;
        }


        private byte[] Read()
        {
            //First, read fixed-position part of the package
            int readLength = ReadBytes(readBuffer, PACKAGE_HEADER_DATA);
            if (readLength < PACKAGE_HEADER_DATA)
            {
                throw new WidgetConnectionException($"Unable to read header of package from widget! Received only {readLength} bytes instead of {PACKAGE_HEADER_DATA}");
            }

            // Length field is little-endian in bytes 2 (LSB) and 3 (MSB). For example, 0x0A, 0x00
            // gives 10 data bytes.
            int dataLength = (readBuffer[3] << 8) | readBuffer[2];
            // The result holds header, data and end byte. A 4-byte serial reply gives 4 + 4 + 1 =
            // 9 bytes, which equals 4 + PACKAGE_EXTRA_DATA.
            byte[] result = new byte[PACKAGE_HEADER_DATA + dataLength + 1];
            Array.Copy(readBuffer, result, PACKAGE_HEADER_DATA);

            // The body is read into readBuffer from offset 0, so the end byte lands at index
            // dataLength, not at header + dataLength.
            readLength = ReadBytes(readBuffer, dataLength + 1); //+1 for end byte
            if (readLength < dataLength + 1)
            {
                throw new WidgetConnectionException("Unable to read body of package from widget!");
            }

            // Only the end byte is checked. The start byte and label are passed through unchecked,
            // and callers inspect the label.
            if (readBuffer[dataLength] != PACKAGE_END)
            {
                throw new WidgetDataException("Package end byte not found at expected position");
            }

            Array.Copy(readBuffer, 0, result, PACKAGE_HEADER_DATA, dataLength + 1);

            return result;
        }

        /// <summary>
        /// Attempts to read a complete RDM message from the port if one is available.
        /// Returns null if the port has no readable data or if reading times out.
        /// Used to drain trailing messages (e.g. RDM_TIMEOUT_REPLY) that the firmware
        /// queued immediately after a response that was returned to us.
        /// </summary>
        private byte[]? TryReadMessage()
        {
            int readLength;
            try
            {
                // A timeout on this first read means nothing is queued, so null is returned
                // silently. Later timeouts mean a message was cut off part way.
                readLength = port.Read(readBuffer, 0, PACKAGE_HEADER_DATA);
            }
            catch (TimeoutException)
            {
                return null;
            }

            // Read may return fewer bytes than asked for, so the 4-byte header is completed in a
            // loop.
            while (readLength < PACKAGE_HEADER_DATA)
            {
                try
                {
                    readLength += port.Read(readBuffer, readLength, PACKAGE_HEADER_DATA - readLength);
                }
                catch (TimeoutException)
                {
                    _logger.LogWarning($"Timeout while reading trailing message header");
                    return null;
                }
            }

            int dataLength = (readBuffer[3] << 8) | readBuffer[2];
            byte[] result = new byte[PACKAGE_HEADER_DATA + dataLength + 1];
            Array.Copy(readBuffer, result, PACKAGE_HEADER_DATA);

            int bodyRead = 0;
            // This mirrors Read(), but a timeout gives up with null instead of throwing, so
            // draining never aborts discovery.
            while (bodyRead < dataLength + 1)
            {
                try
                {
                    bodyRead += port.Read(readBuffer, bodyRead, dataLength + 1 - bodyRead);
                }
                catch (TimeoutException)
                {
                    _logger.LogWarning($"Timeout while reading trailing message body");
                    return null;
                }
            }

            Array.Copy(readBuffer, 0, result, PACKAGE_HEADER_DATA, dataLength + 1);

            return result;
        }

        private void Send(EnttecRequestLabel packageLabel, byte[] payload, bool setDmxStartCode)
        {
            int len = this.ComposePackage(packageLabel, payload, setDmxStartCode);
            port.Write(writeBuffer, 0, len);
        }

        private void ReadWidgetUid()
        {
            this.Send(EnttecRequestLabel.GET_WIDGET_SERIAL_NUMBER_REQUEST, null, false);
            // reply: 7e 0a 04 00 77 38 29 43 e7 = 9 bytes, 4 uid bytes in nibble form (0x77 = 7, 0x38 = 8, 0x29 = 2, 0x43 = 3)
            byte[] read = this.Read();
            // The reply must be exactly 9 bytes: 4 data bytes plus the 5 framing bytes.
            if (read.Length != 4 + PACKAGE_EXTRA_DATA)
            {
                throw new WidgetDataException("Widget serial should consist of 4 bytes");
            }

            byte[] decodedUid = new byte[6];
            // Enttec UID bytes need to be swapped to decode properly
            decodedUid[0x00] = (byte) '\x0045';
            decodedUid[0x01] = (byte) '\x004E';
            // The four serial bytes are written in reverse order into UID bytes 5 to 2. Data index
            // 4 goes to position 5, and index 7 goes to position 2.
            for (int i = PACKAGE_HEADER_DATA; i < PACKAGE_HEADER_DATA + 4; i++)
            {
                // Splitting each byte into its high and low nibble and rejoining them keeps the
                // byte value as it is.
                int decodedByteUpper = (read[i] >> 4) & 0x0F;
                int decodedByteLower = read[i] & 0x0F;
                int decodedByte = (decodedByteUpper * 16) + decodedByteLower;
                decodedUid[5 + PACKAGE_HEADER_DATA - i] = (byte) decodedByte;
            }

            this.widgetUid = RdmUid.FromBytes(decodedUid);
            this._logger.LogInformation($"Widget UID set to {this.widgetUid}");
        }

        private RdmAnswer RdmRequest(byte[] rdmPkg)
        {
            this.Send(EnttecRequestLabel.SEND_RDM_PACKET_REQUEST, rdmPkg, false);
            byte[] readBytes = this.Read();

            // A timeout reply is turned into RdmTimeoutException. Any label other than a received
            // packet is treated as a protocol error.
            if (readBytes[PACKAGE_LABEL_POS] == EnttecReplyLabel.RDM_TIMEOUT_REPLY.Label)
            {
                throw new RdmTimeoutException("Received RDM_TIMEOUT_REPLY: " + readBytes.ToHexString());
            }
            else if (readBytes[PACKAGE_LABEL_POS] != EnttecReplyLabel.RECEIVED_DMX_PACKET.Label)
            {
                throw new WidgetDataException($"Unexpected package label: {readBytes[PACKAGE_LABEL_POS]}");
            }

            return RdmPackageParser.CreateRdmAnswer(readBytes, PACKAGE_EXTRA_DATA);
        }

        private void EnablePro()
        {
            // No reply is read after the A and B requests. The parameters and C requests are each
            // followed by a Read so replies stay in step with requests.
            this.Send(EnttecRequestLabel.ENABLE_PRO_A, new byte[0], false);
            this.Send(EnttecRequestLabel.ENABLE_PRO_B, new byte[0], false);
            this.ReadWidgetUid();
            
            this.Send(EnttecRequestLabel.GET_WIDGET_PARAMETERS_REQUEST, new byte[2], false);
            this.Read();

            this.Send(EnttecRequestLabel.ENABLE_PRO_C, new byte[0], false);
            this.Read();
        }

        /// <summary>
        /// Searches available serial ports for widget device, end sets communicating port in case of success
        /// </summary>
        /// <returns>True if a valid widget was found</returns>
        private bool FindDevice()
        {
            var portNames = System.IO.Ports.SerialPort.GetPortNames();
            bool found = false;
            
            // Ports are tried in the order GetPortNames returns them. The first one that matches
            // either firmware version wins.
            foreach (var portName in portNames)
            {
                this._logger.LogInformation("Found serial port " + portName);
                port = this.PortFromName(portName);

                if (port.IsOpen)
                {
                    this._logger.LogWarning("Skipping port since it is already opened by another application.");
                    continue;
                }

                try
                {
                    this._logger.LogInformation("Trying port " + portName);
                    this.port.Open();
                    this._logger.LogInformation("Port " + portName + " opened successfully");
                    this.Send(EnttecRequestLabel.GET_WIDGET_PARAMETERS_REQUEST, new byte[2], false);

                    byte[] reply = this.Read();
                    byte lsb = reply[EnttecDefines.GET_WIDGET_PARAMETERS_REPLY_FIRMWARE_LSB];
                    byte msb = reply[EnttecDefines.GET_WIDGET_PARAMETERS_REPLY_FIRMWARE_MSB];

                    // Only the two exact firmware versions are accepted. Any other reply leaves
                    // found false, and the port is closed in finally.
                    if (msb == EnttecDefines.REQUIRED_FIRMWARE_MSB && lsb == EnttecDefines.REQUIRED_FIRMWARE_LSB)
                    {
                        this._logger.LogInformation("Found valid device at port " + portName);
                        this.ReadWidgetUid();
                        found = true;
                        break;
                    }

                    if (msb == EnttecDefines.REQUIRED_FIRMWARE_MSB_MK2 && lsb == EnttecDefines.REQUIRED_FIRMWARE_LSB_MK2)
                    {
                        this._logger.LogInformation("Found valid MK2 device at port " + portName);
                        this.isPro = true;
                        this.EnablePro();
                        found = true;
                        break;
                    }

                }
                catch (Exception e)
                {
                    this._logger.LogError($"Skipping {portName}. {e.Message}");
                }
                finally
                {
                    // The port is kept open only for the device that was selected. Every port that
                    // was rejected or threw is closed before the next one is tried.
                    if (!found && port.IsOpen)
                    {
                        // Not closed this port. Close it.
                        port.Close();
                    }
                }
                
                
            }

            if (!found)
            {
                // When no device is found, port is null, so Shutdown returns true and other calls
                // have no port to use.
                port = null;
            }

            return found;
        }

        public void Init(int portReadTimeout, int sleepAfterSend)
        {
            this._portReadTimeout = portReadTimeout;
            this._sleepAfterSend = sleepAfterSend;
            // Byte 0 is set once here. ComposePackage never writes index 0, so every frame sent
            // later reuses this start byte.
            this.writeBuffer[0] = PACKAGE_START;
            if (!this.FindDevice())
            {
                throw new WidgetConnectionException("No valid widget found!");
            }
        }

        public bool Shutdown()
        {
            // Returns true when the port ends up closed or was never set up.
            if (port?.IsOpen == true)
            {
                port.Close();
                return !port.IsOpen;
            }

            return port?.IsOpen != true; //return true, when port is not even initialized
        }

        /// <summary>
        /// Sends given raw DMX frame. 
        /// </summary>
        /// <param name="frame">Sequence of bytes representing raw DMX512 frame to be sent</param>
        public void DmxOut(byte[] frame)
        {
            this.Send(EnttecRequestLabel.OUTPUT_ONLY_SEND_DMX_PACKET_REQUEST, frame, true); //DMX requires 0x00 equal to DMX start code preceding the frame
            // Blocking here paces frames, so the frame rate depends on sleepAfterSend plus the
            // write time.
            System.Threading.Thread.Sleep(this._sleepAfterSend); //sleep to respect DMX constant send rate
        }

        public byte[] DmxIn()
        {
            // Non-MK2 devices get a zeroed 512-slot frame instead of an exception.
            if (!this.isPro)
            {
                this._logger.LogError("DMX in not supported with non MK2 device!");
                return new byte[512];
            }

            throw new NotImplementedException();
        }

        public RdmAnswer RdmGet(RdmUid targetUid, int subDevice, int parameterId)
        {
            return RdmGet(targetUid, subDevice, parameterId, emptyBuffer);
        }

        public RdmAnswer RdmGet(RdmUid targetUid, int subDevice, int parameterId, byte[] data)
        {
            byte[] package = RdmPackageParser.CreateRdmPackage(targetUid, subDevice, widgetUid, RDMDefines.CommandClass.GET_COMMAND, parameterId, data);
            return RdmRequest(package);
        }

        public RdmAnswer RdmSet(RdmUid targetUid, int subDevice, int parameterId, byte[] data)
        {
            byte[] package = RdmPackageParser.CreateRdmPackage(targetUid, subDevice, widgetUid, RDMDefines.CommandClass.SET_COMMAND, parameterId, data);
            return RdmRequest(package);
        }
        
        /*
        =============================
        RDM Discovery
        =============================
        */
        
        /// <summary>
        /// Maximum recursion depth for DiscoveryRoutine.
        /// Prevents stack overflow if collision detection malfunctions and the routine
        /// keeps splitting without converging.
        /// </summary>
        private const int MaxDiscoveryDepth = 49;

        public List<RdmUid> RdmDiscoverFull()
        {
            //This method clears knownList and puts there results of discovery, to allow diff between two discovers
            this.knownUIDList.Clear();

            // Flush any bytes left in the receive buffer from a previous interrupted DUB session.
            // Without this, stale bytes (e.g. a trailing RDM_TIMEOUT_REPLY) are read as the first
            // byte of the first DUB response, causing a false collision at that position.
            this._logger.LogDebug("[DiscoverFull] flushing serial receive buffer");
            // Only the full discovery flushes input. Additive discovery keeps the known list and
            // any pending bytes.
            port.DiscardInBuffer();

            return this.RdmDiscoverAdditive();
        }

        public List<RdmUid> RdmDiscoverAdditive()
        {
            this.DiscoveryRoutine(isRoot: true, limits: RdmUidUtils.GetFullRangeTuple());
            return new List<RdmUid>(this.knownUIDList);
        }

        /// <summary>
        /// Recursive RDM DISC_UNIQUE_BRANCH routine.
        ///
        /// Known Enttec hardware quirk: after the Enttec forwards a valid DUB response,
        /// it may also return an RDM_TIMEOUT_REPLY right behind it. That trailing message
        /// is consumed immediately after the response.
        ///
        /// DISC_UN_MUTE is broadcast only on the root call, after which the already known
        /// devices are muted again. A found device is muted and the same range is searched
        /// again; a collision splits the range into two halves.
        /// </summary>
        /// <param name="isRoot">True only on the first call – sends initial DISC_UN_MUTE and mutes known devices.</param>
        /// <param name="limits">UID range window to search.</param>
        /// <param name="depth">Current recursion depth (guards against runaway recursion).</param>
        private void DiscoveryRoutine(bool isRoot, RdmUidTuple limits, int depth = 0)
        {
            var indent = new string(' ', depth * 2);

            this._logger.LogDebug(
                $"{indent}[DUB d={depth}] range {limits.LowUid} – {limits.HighUid}");

            // Each found device recurses one level deeper into the same range, and each split adds
            // a level too. Ranges deeper than 49 are skipped without error.
            if (depth > MaxDiscoveryDepth)
            {
                this._logger.LogWarning(
                    $"{indent}[DUB d={depth}] depth limit reached, skipping range {limits.LowUid}–{limits.HighUid}.");
                return;
            }

            // On the very first call we must bring all muted devices back online and
            // mute the ones we already know about.
            if (isRoot)
            {
                this._logger.LogDebug($"{indent}[DUB d={depth}] root: sending UnmuteAll");
                UnmuteAll();
                this._logger.LogDebug($"{indent}[DUB d={depth}] root: muting {knownUIDList.Count} known device(s)");
                MuteKnownDevices();
            }

            //
            // Send DUB, retrying up to branchAttempts times.
            // A single valid response is sufficient to move on.
            //
            byte[] readBytes = null;
            bool gotResponse = false;

            // ConfigureRdmDiscovery keeps _branchAttempts at 1 or more, so at least one reply is
            // read and readBytes is never null after the loop.
            for (int attempt = 0; attempt < _branchAttempts && !gotResponse; attempt++)
            {
                byte[] branchPackage = RdmPackageParser.CreateRdmPackage(
                    RdmUidUtils.BroadcastAllDevicesId, 0, widgetUid,
                    RDMDefines.CommandClass.DISCOVERY_COMMAND,
                    RDMDefines.ParameterId.DISC_UNIQUE_BRANCH.ToInt(),
                    limits.GetBytes());

                this.Send(EnttecRequestLabel.SEND_RDM_DISCOVERY_REQUEST, branchPackage, false);
                readBytes = this.Read();

                byte label = readBytes[EnttecDefines.PACKAGE_LABEL_POS];
                this._logger.LogDebug(
                    $"{indent}[DUB d={depth}] attempt {attempt + 1}/{_branchAttempts}: " +
                    $"reply label=0x{label:X2} ({label}), pkg=[{BitConverter.ToString(readBytes)}]");

                // Only a received packet ends the retries. Timeout and other labels use up
                // attempts, and the last reply decides the outcome.
                if (label == EnttecReplyLabel.RECEIVED_DMX_PACKET.Label)
                {
                    // Valid DUB response – stop retrying.
                    gotResponse = true;

                    // The Enttec firmware may append an RDM_TIMEOUT_REPLY (0x0c) immediately
                    // after forwarding a valid DUB response.
                    // We consume it here so it does not surface at an unexpected point in
                    // the next Read() call as a false RDM_TIMEOUT_REPLY signal.
                    byte[] trailing = TryReadMessage();
                    if (trailing == null)
                    {
                        // No trailing message was queued.
                        this._logger.LogDebug(
                            $"{indent}[DUB d={depth}] attempt {attempt + 1}: no trailing message after DUB response " +
                            $"(firmware may not emit RDM timeout for DUBs)");
                    }
                    else
                    {
                        byte trailingLabel = trailing[EnttecDefines.PACKAGE_LABEL_POS];
                        this._logger.LogDebug(
                            $"{indent}[DUB d={depth}] attempt {attempt + 1}: consumed trailing message " +
                            $"label=0x{trailingLabel:X2}");
                        if (trailingLabel != EnttecReplyLabel.RDM_TIMEOUT_REPLY.Label)
                        {
                            this._logger.LogWarning(
                                $"{indent}[DUB d={depth}] expected trailing RDM_TIMEOUT_REPLY (0x0C) after DUB response " +
                                $"but got 0x{trailingLabel:X2}");
                        }
                    }
                }
            }

            //
            // Last reply was a timeout: no device answered in this window.
            // Treat as empty and stop recursing into this window.
            //
            if (readBytes[EnttecDefines.PACKAGE_LABEL_POS] ==
                EnttecReplyLabel.RDM_TIMEOUT_REPLY.Label)
            {
                this._logger.LogDebug(
                    $"{indent}[DUB d={depth}] TIMEOUT – no decodable response in range {limits.LowUid}–{limits.HighUid}");
                return;
            }

            // If all attempts failed with a label other than timeout, decoding is still tried. The
            // parser then throws a collision, which splits the range.
            if (!gotResponse)
            {
                this._logger.LogWarning(
                    $"{indent}[DUB d={depth}] unexpected reply label 0x{readBytes[EnttecDefines.PACKAGE_LABEL_POS]:X2} " +
                    $"after {_branchAttempts} attempts, treating as collision");
            }

            //
            // Got a DUB response – try to decode the UID it encodes.
            // If the decode fails (checksum mismatch), the response itself was
            // corrupted by multiple simultaneous device responses (collision).
            //
            bool isCollision = false;

            try
            {
                var newUid = parseDiscoverAnswer(readBytes, EnttecDefines.PACKAGE_EXTRA_DATA);
                this._logger.LogDebug($"{indent}[DUB d={depth}] parsed UID {newUid}, attempting MUTE");

                // A device counts as found only when it answers DISC_MUTE. A checksum that happens
                // to match on a collision is caught here.
                if (MuteDevice(newUid))
                {
                    this._logger.LogInformation(
                        $"{indent}[DUB d={depth}] FOUND and muted device {newUid} " +
                        $"(total so far: {knownUIDList.Count + 1})");
                    knownUIDList.Add(newUid);

                    // Recurse into the same range to find any further devices.
                    // Do NOT send DISC_UN_MUTE here.
                    DiscoveryRoutine(isRoot: false, limits, depth + 1);
                    return;
                }

                // MUTE failed despite a valid-looking UID → another device collided.
                this._logger.LogDebug($"{indent}[DUB d={depth}] MUTE failed for {newUid} – treating as collision");
                isCollision = true;
            }
            catch (RdmDiscoverCollisionException ex)
            {
                this._logger.LogDebug($"{indent}[DUB d={depth}] COLLISION detected ({ex.Message})");
                isCollision = true;
            }

            // Split the range and recurse into both halves.
            // Only recurse if the range is actually divisible.
            if (isCollision)
            {
                // A range with low equal to high holds one UID and cannot be split. The collision
                // there is only logged.
                if (limits.LowUid.GetLong() < limits.HighUid.GetLong())
                {
                    var lower = RdmUidUtils.GetLowerHalf(limits);
                    var upper = RdmUidUtils.GetUpperHalf(limits);
                    this._logger.LogDebug(
                        $"{indent}[DUB d={depth}] splitting → lower {lower.LowUid}–{lower.HighUid} | upper {upper.LowUid}–{upper.HighUid}");
                    DiscoveryRoutine(isRoot: false, lower, depth + 1);
                    DiscoveryRoutine(isRoot: false, upper, depth + 1);
                }
                else
                {
                    this._logger.LogWarning(
                        $"{indent}[DUB d={depth}] collision at single-UID range {limits.LowUid} – cannot split further");
                }
            }
        }

        private void UnmuteAll()
        {
            this._logger.LogDebug("[UnmuteAll] broadcasting DISC_UN_MUTE x3");
            // DISC_UN_MUTE is broadcast three times, and a reply is read after each send to keep
            // replies in step.
            for (int i = 0; i < 3; i++)
            {
                byte[] undiscoverPackage = RdmPackageParser.CreateRdmPackage(
                    RdmUidUtils.BroadcastAllDevicesId, 0, widgetUid,
                    RDMDefines.CommandClass.DISCOVERY_COMMAND,
                    RDMDefines.ParameterId.DISC_UN_MUTE.ToInt(), null);
                this.Send(EnttecRequestLabel.SEND_RDM_PACKET_REQUEST, undiscoverPackage, false);
                var reply = this.Read();
                this._logger.LogDebug(
                    $"[UnmuteAll] attempt {i+1}/3: reply label=0x{reply[EnttecDefines.PACKAGE_LABEL_POS]:X2}");
            }
        }

        private void MuteKnownDevices()
        {
            // The list is iterated over a copy because entries are removed inside the loop.
            foreach (var uid in knownUIDList.ToList())
            {
                this._logger.LogDebug($"[MuteKnown] muting {uid}");
                if (!MuteDevice(uid))
                {
                    this._logger.LogWarning(
                        $"[MuteKnown] {uid} did not respond to MUTE – removing from list");
                    // A known device that no longer answers is dropped, so the list returned holds
                    // only devices that replied this time.
                    knownUIDList.Remove(uid);
                }
            }
        }

        private bool MuteDevice(RdmUid uid)
        {
            bool success = false;

            // Every exception, including a timeout or framing error, uses up one attempt instead
            // of ending the mute.
            for (int i = 0; i < _muteRetries && !success; i++)
            {
                try
                {
                    byte[] mutePackage = RdmPackageParser.CreateRdmPackage(
                        uid, 0, widgetUid,
                        RDMDefines.CommandClass.DISCOVERY_COMMAND,
                        RDMDefines.ParameterId.DISC_MUTE.ToInt(), null);
                    this.Send(EnttecRequestLabel.SEND_RDM_PACKET_REQUEST, mutePackage, false);
                    var reply = this.Read();
                    byte label = reply[EnttecDefines.PACKAGE_LABEL_POS];
                    this._logger.LogDebug(
                        $"[MuteDevice] {uid} attempt {i+1}/{_muteRetries}: reply label=0x{label:X2}");
                    // Any received packet counts as success. Its contents are not checked.
                    if (label == EnttecReplyLabel.RECEIVED_DMX_PACKET.Label)
                        success = true;
                }
                catch (Exception ex)
                {
                    this._logger.LogError($"[MuteDevice] {uid} attempt {i+1}: exception – {ex.Message}");
                }
            }

            this._logger.LogDebug($"[MuteDevice] {uid} result: {(success ? "SUCCESS" : "FAILED")}");
            return success;
        }

        /// <summary>
        /// Decodes the UID encoded in a valid DUB response.
        /// Throws RdmDiscoverCollisionException if the checksum is wrong,
        /// indicating the response was corrupted by simultaneous device answers.
        ///
        /// Layout (rdmStartOffset = PACKAGE_EXTRA_DATA = 5):
        ///   [5..11]  7 × 0xFE preamble
        ///   [12]     0xAA separator
        ///   [13..24] 6-byte UID encoded 2:1
        ///   [25..28] 2-byte checksum encoded 2:1
        /// </summary>
        private RdmUid parseDiscoverAnswer(byte[] pkg, int rdmStartOffset)
        {
            // Count leading 0xFE preamble bytes
            int cur = rdmStartOffset;
            // pkg[cur] is tested first, and the scan stops after at most 8 preamble bytes, at
            // offset rdmStartOffset + 8.
            while (pkg[cur] == 254 && cur <= 7 + rdmStartOffset)
                cur++;

            int preambleBytes = cur - rdmStartOffset;
            this._logger.LogDebug($"[ParseDUB] preamble bytes found: {preambleBytes}, next byte=0x{pkg[cur]:X2}");

            // Fewer than 7 preamble bytes are treated as a collision, not as a malformed reply.
            if (preambleBytes < 7)
                throw new RdmDiscoverCollisionException(
                    $"Short preamble: only {preambleBytes} of expected 7 0xFE bytes found");

            if (pkg[cur] != 0xAA)
                throw new RdmDiscoverCollisionException(
                    $"Preamble separator not found: expected 0xAA at pos {cur}, got 0x{pkg[cur]:X2}");
            cur++; // skip 0xAA

            // Decode 6-byte UID (6 pairs × 2 bytes = 12 bytes)
            byte[] decodedUid = new byte[6];
            byte idx = 0;
            int checksum = 0;

            for (int end = cur + 12; cur < end; cur += 2)
            {
                // Each byte is sent as a pair: value | 0xAA, then value | 0x55. ANDing the pair
                // restores it. For example, 0x12 is sent as 0xBA, 0x57, and 0xBA & 0x57 = 0x12.
                int hi = pkg[cur]     & 0xFF | 0xAA;
                int lo = pkg[cur + 1] & 0xFF | 0x55;
                byte b = (byte)(hi & lo);
                // The checksum sums the 12 encoded bytes. At most 12 × 255 = 3060, which fits the
                // 16-bit stored value.
                checksum += hi + lo;
                decodedUid[idx++] = b;
            }

            // Decode 2-byte stored checksum (2 pairs × 2 bytes = 4 bytes)
            int hiCs = pkg[cur]     & 0xFF | 0xAA;
            int loCs = pkg[cur + 1] & 0xFF | 0x55;
            int hiCs2 = pkg[cur + 2] & 0xFF | 0xAA;
            int loCs2 = pkg[cur + 3] & 0xFF | 0x55;
            // The stored checksum is decoded the same way: the first pair gives the high byte, the
            // second pair the low byte.
            int calc = (hiCs & loCs) << 8 | (hiCs2 & loCs2);

            this._logger.LogDebug(
                $"[ParseDUB] calcCksum=0x{checksum:X4}, storedCksum=0x{calc:X4}, rawUID=[{BitConverter.ToString(decodedUid)}]");

            // Any mismatch is reported as a collision, because overlapping answers corrupt the
            // encoded bytes.
            if (checksum == calc)
                return RdmUid.FromBytes(decodedUid);

            throw new RdmDiscoverCollisionException(
                $"Checksum mismatch: calc=0x{checksum:X4} stored=0x{calc:X4}");
        }
    }
}
