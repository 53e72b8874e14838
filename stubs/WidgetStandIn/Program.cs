// STAND-IN, not the product: plays the USB-serial DMX widget (DMX USB Pro framing, firmware 2.4)
// with a few DrivePorts and one RDM device of another maker on its DMX line, so that the server's
// own driver can run over a real serial line without the hardware. It reads the widget's request
// frames on standard input and writes the widget's replies on standard output; stubs/with-widget.sh
// joins it to a pseudo-terminal with socat. Usage: WidgetStandIn [number of DrivePorts, default 3]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

var drivePortCount = args.Length > 0 ? int.Parse(args[0]) : 3;
var devices = new List<RdmDevice>();
for (int i = 0; i < drivePortCount; i++)
{
    devices.Add(new DrivePortDevice(0x100 + i + 1, $"DrivePort {i + 1}", 1 + 10 * i));
}
devices.Add(new RdmDevice(0x7A70, 0x80000001, "Dimmer", "Other maker dimmer"));
new Widget(devices, Console.OpenStandardInput(), Console.OpenStandardOutput()).Run();

/// <summary>The widget: takes request frames (7E label lenLSB lenMSB data E7) and answers them.</summary>
class Widget
{
    const byte FrameStart = 0x7E, FrameEnd = 0xE7;
    const byte ReceivedPacket = 5, RdmTimeout = 0x0C;
    static readonly byte[] ControllerSerial = { 0x78, 0x56, 0x34, 0x12 };

    private readonly List<RdmDevice> _devices;
    private readonly Stream _in;
    private readonly Stream _out;

    public Widget(List<RdmDevice> devices, Stream input, Stream output)
    {
        _devices = devices;
        _in = new BufferedStream(input);
        _out = output;
    }

    public void Run()
    {
        Console.Error.WriteLine($"widget stand-in: {_devices.Count} RDM devices on the line");
        while (true)
        {
            int b;
            do
            {
                b = _in.ReadByte();
                if (b < 0) return;
            } while (b != FrameStart);
            int label = ReadByte();
            int length = ReadByte() | ReadByte() << 8;
            var data = new byte[length];
            for (int i = 0; i < length; i++) data[i] = (byte)ReadByte();
            if (ReadByte() != FrameEnd) continue;

            _devices.ForEach(d => d.Advance());
            switch (label)
            {
                case 3: // GET_WIDGET_PARAMETERS: firmware LSB, MSB, break time, mark after break, rate
                    Reply(3, new byte[] { 4, 2, 9, 1, 40 });
                    break;
                case 10: // GET_WIDGET_SERIAL_NUMBER
                    Reply(10, ControllerSerial);
                    break;
                case 6: // OUTPUT_ONLY_SEND_DMX: start code, then the slots; no reply
                    _devices.ForEach(d => d.TakeDmx(data));
                    break;
                case 7: // SEND_RDM_PACKET
                    RdmPacket(data);
                    break;
                case 11: // SEND_RDM_DISCOVERY (DISC_UNIQUE_BRANCH)
                    UniqueBranch(data);
                    break;
            }
        }
    }

    private int ReadByte()
    {
        int b = _in.ReadByte();
        if (b < 0) throw new EndOfStreamException();
        return b;
    }

    private void Reply(byte label, byte[] data)
    {
        var frame = new byte[data.Length + 5];
        frame[0] = FrameStart;
        frame[1] = label;
        frame[2] = (byte)data.Length;
        frame[3] = (byte)(data.Length >> 8);
        data.CopyTo(frame, 4);
        frame[^1] = FrameEnd;
        _out.Write(frame);
        _out.Flush();
    }

    /// <summary>A received packet: receive status 0, then what came off the line.</summary>
    private void ReplyReceived(byte[] packet)
    {
        Reply(ReceivedPacket, new byte[] { 0 }.Concat(packet).ToArray());
    }

    private void RdmPacket(byte[] request)
    {
        long destination = Rdm.Uid(request, 3);
        int commandClass = request[20];
        int parameterId = request[21] << 8 | request[22];
        var target = _devices.FirstOrDefault(d => d.Uid == destination);
        if (commandClass == Rdm.DiscoveryCommand && parameterId == Rdm.DiscUnMute)
        {
            _devices.Where(d => target == null || d == target).ToList().ForEach(d => d.Muted = false);
        }
        else if (commandClass == Rdm.DiscoveryCommand && parameterId == Rdm.DiscMute && target != null)
        {
            target.Muted = true;
            ReplyReceived(Rdm.Response(request, target.Uid, Rdm.Ack, new byte[2]));
            return;
        }
        else if (target != null)
        {
            var data = request.Skip(24).Take(request[23]).ToArray();
            var (responseType, answer) = target.Handle(commandClass, parameterId, data);
            ReplyReceived(Rdm.Response(request, target.Uid, responseType, answer));
            return;
        }

        // A broadcast, or a UID nobody has: no device answers.
        Reply(RdmTimeout, new byte[0]);
    }

    /// <summary>
    /// Every unmuted device inside the range answers at once; their answers overlay on the line,
    /// so one answer decodes and several give a broken checksum.
    /// </summary>
    private void UniqueBranch(byte[] request)
    {
        long low = Rdm.Uid(request, 24), high = Rdm.Uid(request, 30);
        var answers = _devices.Where(d => !d.Muted && d.Uid >= low && d.Uid <= high)
            .Select(d => Rdm.DiscoveryResponse(d.Uid)).ToList();
        if (answers.Count == 0)
        {
            Reply(RdmTimeout, new byte[0]);
            return;
        }

        var line = new byte[answers[0].Length];
        answers.ForEach(a => { for (int i = 0; i < line.Length; i++) line[i] |= a[i]; });
        ReplyReceived(line);
    }
}

static class Rdm
{
    public const int DiscoveryCommand = 0x10;
    public const int DiscMute = 0x0002, DiscUnMute = 0x0003;
    public const byte Ack = 0x00, NackReason = 0x02;

    public static long Uid(byte[] bytes, int offset)
    {
        long uid = 0;
        for (int i = 0; i < 6; i++) uid = uid << 8 | bytes[offset + i];
        return uid;
    }

    public static byte[] UidBytes(long uid)
    {
        return Enumerable.Range(0, 6).Select(i => (byte)(uid >> (40 - 8 * i))).ToArray();
    }

    /// <summary>The answer to a request: addressed back to its source, class + 1, same parameter.</summary>
    public static byte[] Response(byte[] request, long source, byte responseType, byte[] data)
    {
        var packet = new byte[24 + data.Length + 2];
        packet[0] = 0xCC;
        packet[1] = 0x01;
        packet[2] = (byte)(24 + data.Length);
        Array.Copy(request, 9, packet, 3, 6);
        UidBytes(source).CopyTo(packet, 9);
        packet[15] = request[15];
        packet[16] = responseType;
        packet[18] = request[18];
        packet[19] = request[19];
        packet[20] = (byte)(request[20] + 1);
        packet[21] = request[21];
        packet[22] = request[22];
        packet[23] = (byte)data.Length;
        data.CopyTo(packet, 24);
        int sum = packet.Take(24 + data.Length).Sum(b => b);
        packet[^2] = (byte)(sum >> 8);
        packet[^1] = (byte)sum;
        return packet;
    }

    /// <summary>7 x FE, AA, then the UID and its checksum, each byte sent as value|AA, value|55.</summary>
    public static byte[] DiscoveryResponse(long uid)
    {
        var encoded = UidBytes(uid).SelectMany(b => new[] { (byte)(b | 0xAA), (byte)(b | 0x55) }).ToList();
        int sum = encoded.Sum(b => b);
        encoded.AddRange(new[] { (byte)(sum >> 8), (byte)sum }.SelectMany(b => new[] { (byte)(b | 0xAA), (byte)(b | 0x55) }));
        return Enumerable.Repeat((byte)0xFE, 7).Append((byte)0xAA).Concat(encoded).ToArray();
    }
}

/// <summary>An RDM device that answers its label and model description; anything else gets a NACK.</summary>
class RdmDevice
{
    protected const int DeviceModelDescription = 0x0080, DeviceLabel = 0x0082;
    protected const int GetCommand = 0x20, SetCommand = 0x30;

    public long Uid { get; }
    public bool Muted { get; set; }
    protected string Label;
    private readonly string _model;

    public RdmDevice(int estaId, long deviceId, string label, string model)
    {
        Uid = (long)estaId << 32 | deviceId;
        Label = label;
        _model = model;
    }

    public virtual void Advance() { }

    public virtual void TakeDmx(byte[] frame) { }

    public virtual (byte, byte[]) Handle(int commandClass, int parameterId, byte[] data)
    {
        if (commandClass == GetCommand && parameterId == DeviceModelDescription)
            return (Rdm.Ack, Encoding.ASCII.GetBytes(_model));
        if (commandClass == GetCommand && parameterId == DeviceLabel)
            return (Rdm.Ack, Encoding.ASCII.GetBytes(Label));
        if (commandClass == SetCommand && parameterId == DeviceLabel)
        {
            Label = Encoding.ASCII.GetString(data);
            return (Rdm.Ack, new byte[0]);
        }

        return (Rdm.NackReason, new byte[2]); // NR_UNKNOWN_PID
    }
}

/// <summary>
/// A DrivePort: two DMX slots at its start address (FF 00 down, 00 FF up, 00 00 halt), a chain
/// length that moves at the set velocity (mm/min) while it runs, a retract time that counts down
/// once a second, and the manufacturer parameters that its status package reports.
/// </summary>
class DrivePortDevice : RdmDevice
{
    const int DmxStartAddress = 0x00F0;
    const int MsDrivePortData = 0x8000, MsRetract = 0x8004, MsChainLength = 0x802F;
    const int Halt = 0, Up = 1, Down = 2;

    /// <summary>The stored settings by parameter id, as SET writes them.</summary>
    private readonly Dictionary<int, int> _settings = new Dictionary<int, int>
    {
        [0x8001] = 0,     // MS_MOVEMENT_INVERT
        [0x8002] = 0,     // MS_AUTO_PHASE_CORRECTION
        [0x8003] = 0,     // MS_DMX_CONSENT
        [0x8005] = 0,     // MS_DMX_GROUP_MOVEMENT
        [0x8010] = 0,     // MS_LOAD_MODE
        [0x8011] = 0,     // MS_LOAD_MONITORING
        [0x8012] = 0,     // MS_LOAD_LOWER_LIMIT
        [0x8013] = 2000,  // MS_LOAD_UPPER_LIMIT
        [0x8020] = 0,     // MS_CHAIN_LENGTH_MODE
        [0x8021] = 0,     // MS_CHAIN_LENGTH_MONITORING
        [0x8022] = 0,     // MS_CHAIN_LENGTH_LOWER_LIMIT
        [0x8023] = 20000, // MS_CHAIN_LENGTH_UPPER_LIMIT
        [0x8028] = 1200,  // MS_CHAIN_VELOCITY_DOWN
        [0x8029] = 1200,  // MS_CHAIN_VELOCITY_UP
        [0x802A] = 5,     // MS_CHAIN_LINK_LENGTH
    };

    private int _dmxAddress;
    private int _movement = Halt;
    private double _chainLength = 1000;
    private int _retractTime;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private double _lastAdvance;
    private double _retractSetAt;

    public DrivePortDevice(long deviceId, string label, int dmxAddress) : base(1697, deviceId, label, "DrivePort")
    {
        _dmxAddress = dmxAddress;
    }

    public override void Advance()
    {
        double now = _clock.Elapsed.TotalMinutes;
        if (_movement == Up) _chainLength += _settings[0x8029] * (now - _lastAdvance);
        if (_movement == Down) _chainLength -= _settings[0x8028] * (now - _lastAdvance);
        _chainLength = Math.Clamp(_chainLength, 0, short.MaxValue);
        _lastAdvance = now;
    }

    public override void TakeDmx(byte[] frame)
    {
        // frame[0] is the start code, so slot n sits at frame[n].
        bool down = frame[_dmxAddress] != 0, up = frame[_dmxAddress + 1] != 0;
        _movement = down == up ? Halt : down ? Down : Up;
    }

    private int RemainingRetractTime =>
        Math.Max(0, _retractTime - (int)(_clock.Elapsed.TotalSeconds - _retractSetAt));

    public override (byte, byte[]) Handle(int commandClass, int parameterId, byte[] data)
    {
        if (commandClass == GetCommand && parameterId == MsDrivePortData)
            return (Rdm.Ack, Status());
        if (commandClass != SetCommand)
            return base.Handle(commandClass, parameterId, data);

        int value = data.Aggregate(0, (v, b) => v << 8 | b);
        if (_settings.ContainsKey(parameterId))
            _settings[parameterId] = value;
        else if (parameterId == DmxStartAddress)
            _dmxAddress = value;
        else if (parameterId == MsChainLength)
            _chainLength = value;
        else if (parameterId == MsRetract)
        {
            _retractTime = value;
            _retractSetAt = _clock.Elapsed.TotalSeconds;
        }
        else
            return base.Handle(commandClass, parameterId, data);
        return (Rdm.Ack, new byte[0]);
    }

    /// <summary>The 38-byte status package, laid out as DrivePortMsDataPackageOffsets reads it.</summary>
    private byte[] Status()
    {
        var s = new byte[38];
        void Put16(int offset, int value) { s[offset] = (byte)(value >> 8); s[offset + 1] = (byte)value; }
        int length = (int)_chainLength;
        s[1] = (byte)(_settings[0x8001] | _settings[0x8002] << 1);
        Put16(2, _dmxAddress);
        Put16(4, _settings[0x8005]);
        Put16(6, _settings[0x8003]);
        s[9] = 1; // L1 on phase L1 (0), L2 on L2, L3 on L3, no zero-crossing errors
        s[10] = 2;
        s[11] = (byte)_movement;
        s[13] = (byte)(_settings[0x8010] & 0x03);
        s[17] = (byte)_settings[0x8020];
        Put16(18, length);
        Put16(20, length);
        Put16(22, _settings[0x8028]);
        Put16(24, _settings[0x8029]);
        s[26] = (byte)_settings[0x802A];
        s[28] = (byte)(_settings[0x8011] | _settings[0x8021] << 1);
        Put16(29, _settings[0x8012]);
        Put16(31, _settings[0x8013]);
        Put16(33, _settings[0x8022]);
        Put16(35, _settings[0x8023]);
        s[37] = (byte)RemainingRetractTime;
        return s;
    }
}
