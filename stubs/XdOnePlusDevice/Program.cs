// Simulated device: stands in for a real XD One / XD One Plus dust monitor on USB serial.
// It opens one end of a pseudo-terminal (stubs/with-device.sh makes the other end look like a USB
// modem) and answers the application protocol and the bootloader protocol from its own state:
// identity, a clock, its settings, records it logs at its log rate from a wave seeded by its serial,
// the STEL/TWA alarms, events and shift summaries that follow from them, a compliance check it runs
// when told, and a firmware image it is written (whose version it then reports). Nothing in a reply is canned.
// Frame: AA len cookie cmd payload sumHi sumLo; len counts the whole frame; the cookie is echoed;
// the checksum is the low 16 bits of the byte sum before it, high byte first; numbers little-endian.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

var options = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
string Opt(string key, string fallback) => options.TryGetValue(key, out var v) ? v : fallback;

if (!options.ContainsKey("port"))
{
    Console.Error.WriteLine("usage: XdOnePlusDevice --port PTY [--serial XP00001] [--model XdOne|XdOnePlus] [--name NAME]\n" +
                            "       [--records 240] [--log-rate 60] [--firmware 1.4.2] [--deadline-days 60] [--dust-level µg/m³]");
    return 2;
}

var device = new Device(
    Opt("serial", "XP00001"),
    Opt("model", "XdOnePlus").Equals("XdOne", StringComparison.OrdinalIgnoreCase),
    Opt("name", "Simulated device"),
    Opt("firmware", "1.4.2"),
    int.Parse(Opt("records", "240")),
    ushort.Parse(Opt("log-rate", "60")),
    int.Parse(Opt("deadline-days", "60")),
    options.TryGetValue("dust-level", out var dust) ? double.Parse(dust, CultureInfo.InvariantCulture) : null);

using var port = new FileStream(Opt("port", ""), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
Console.WriteLine($"{device.Serial}: {(device.IsXdOne ? "XD One" : "XD One Plus")} \"{device.Name}\" ready on {Opt("port", "")}, " +
                  $"{device.Records.Count} records, {device.StelAlarms.Count} STEL and {device.TwaAlarms.Count} TWA alarms, {device.Summaries.Count} shift summaries");

var buffer = new List<byte>();
var chunk = new byte[512];
while (true)
{
    int read = port.Read(chunk, 0, chunk.Length);
    if (read <= 0) { Thread.Sleep(20); continue; }
    buffer.AddRange(chunk.AsSpan(0, read).ToArray());
    while (true)
    {
        int start = buffer.IndexOf(0xAA);
        if (start < 0) { buffer.Clear(); break; }
        buffer.RemoveRange(0, start);
        if (buffer.Count < 2) break;
        int length = buffer[1];
        if (length < 6) { buffer.RemoveAt(0); continue; }
        if (buffer.Count < length) break;
        byte[] frame = buffer.GetRange(0, length).ToArray();
        int sum = Device.Sum(frame, length - 2);
        if (frame[^2] != (byte)(sum >> 8) || frame[^1] != (byte)sum) { buffer.RemoveAt(0); continue; }
        buffer.RemoveRange(0, length);
        byte[]? payload = device.Handle(frame[3], frame[4..^2]);
        if (payload is null) continue;
        port.Write(Device.Frame(frame[2], frame[3], payload));
        port.Flush();
    }
}

sealed class Device
{
    // Event codes the device writes in the type byte of its event and alarm records.
    const byte AuditEvent = 1, TestResultPass = 2, TestResultLow = 5, StelAlarm = 0x10, TwaAlarm = 0x11;
    const byte InProgress = 1, Passed = 2, Failed = 3, AbortedByUser = 5;
    static readonly float[] SizeRatios = [0.12f, 0.3f, 0.55f, 1f]; // PM1, PM2.5, PM4.25, PM10 of the PM10 wave

    public string Serial, Name, Firmware;
    public readonly bool IsXdOne;
    public readonly List<Record> Records = [];
    public readonly List<Alarm> StelAlarms = [], TwaAlarms = [];
    public readonly List<Event> Events = [];
    public readonly List<Summary> Summaries = [];

    // Settings
    ushort _logRate, _minShiftTime = 1800;
    byte _pmSize = 3, _operatingMode;
    float _stelThreshold = 5000f, _twaThreshold = 500f, _particleDensity = 1.65f;
    uint _stelPeriod = 15, _twaPeriod = 480; // minutes
    float[] _calibration = [1f, 1f, 1f, 1f], _userCalibration = [1f, 1f, 1f, 1f];
    byte[] _batteryParameters = new byte[22];
    bool _locked = true;
    DateTime _complianceDeadline;

    // Clock: device time = UTC now + skew; offset as XD One hours/minutes or XD One Plus quarter-hours.
    TimeSpan _skew;
    sbyte _hourOffset, _minuteOffset, _quarterHours;
    readonly DateTime _started = DateTime.UtcNow;

    // Wave and battery, seeded by the serial
    readonly double _base, _slowPeriod, _fastPeriod, _slowPhase, _fastPhase, _lat, _lon, _plume;
    readonly int _startBattery;
    readonly float _cycleCount;
    readonly string _opcSerial;

    // Logging state
    DateTime _lastLog;
    int _shiftStart;
    bool _stelAbove, _twaAbove, _newShift;
    int _telemetryRead, _eventRead, _stelRead, _twaRead, _summaryRead;

    // Compliance check
    byte _token, _checkResult, _checkDuration, _checkPmSize;
    float _checkPm, _checkThreshold, _checkTolerance, _checkMeasured;
    DateTime _checkStart;

    // Bootloader
    bool _bootloader, _updateEnabled;
    readonly Dictionary<uint, byte> _flash = [];

    public Device(string serial, bool isXdOne, string name, string firmware, int records, ushort logRate, int deadlineDays, double? dustLevel)
    {
        Serial = serial; IsXdOne = isXdOne; Name = name; Firmware = firmware; _logRate = logRate;
        var random = new Random(serial.Aggregate(17, (h, c) => h * 31 + c));
        _base = 3000 + random.NextDouble() * 1000;
        _slowPeriod = 2400 + random.NextDouble() * 3000;
        _fastPeriod = 420 + random.NextDouble() * 360;
        _slowPhase = random.NextDouble() * Math.Tau;
        _fastPhase = random.NextDouble() * Math.Tau;
        _lat = 53.3 + random.NextDouble() * 0.2;
        _lon = -1.6 + random.NextDouble() * 0.2;
        _plume = (3.6 + random.NextDouble() * 1.6) * _base; // test dust's PM10 peak in µg/m³, unless given
        _plume = dustLevel ?? _plume;
        _startBattery = random.Next(60, 96);
        _cycleCount = random.Next(12, 150);
        _opcSerial = random.Next(10000000, 99999999).ToString();
        _complianceDeadline = DateTime.UtcNow.AddDays(deadlineDays);

        // History: shifts of 90 to 150 records with a night between them; the last shift goes on now.
        var shifts = new List<int>();
        for (int left = records; left > 0; left -= shifts[0]) shifts.Insert(0, Math.Min(left, random.Next(90, 151)));
        DateTime time = Now() - TimeSpan.FromSeconds((double)(records - 1) * logRate + (shifts.Count - 1) * 16 * 3600.0);
        foreach (int count in shifts)
        {
            for (int i = 0; i < count; i++) Log(time.AddSeconds((double)i * logRate), i == 0);
            time = time.AddSeconds((double)(count - 1) * logRate + 16 * 3600);
        }
        _lastLog = Records.Count > 0 ? Records[^1].Time : Now();
        if (Records.Count > 0)
        {
            AddEvent(Records[0].Time, AuditEvent, 0x22, 0, logRate);
            AddEvent(Records[0].Time, AuditEvent, 0x18, 0, (uint)_stelThreshold);
        }
    }

    DateTime Now() => DateTime.UtcNow + _skew;

    // ---------------------------------------------------------------- application protocol
    public byte[]? Handle(byte cmd, byte[] p)
    {
        if (_bootloader) return Bootloader(cmd, p);
        Tick();
        switch (cmd)
        {
            case 0x00: return Ascii(Serial, IsXdOne ? 10 : 12);
            case 0x01: return [(byte)Math.Max(5, _startBattery - (int)(DateTime.UtcNow - _started).TotalMinutes / 20)];
            case 0x02: return [.. U32((uint)(StelAlarms.Count - _stelRead)), .. U32((uint)(TwaAlarms.Count - _twaRead)), .. U32((uint)StelAlarms.Count), .. U32((uint)TwaAlarms.Count)];
            case 0x03: return [.. U32((uint)(Events.Count - _eventRead)), .. U32((uint)Events.Count)];
            case 0x04: return [.. U32((uint)(Records.Count - _telemetryRead)), .. U32((uint)Records.Count)];
            case 0x05: return Encoding.ASCII.GetBytes(Firmware);
            case 0x06: return _operatingMode == 3 ? RecordBytes(Live(Now())) : [0];
            case 0x07:
                if (DecodeSerial(p) != Serial) return [0];
                Console.WriteLine($"{Serial}: LED identify");
                return [1];
            case 0x08: return F32(_particleDensity);
            case 0x10: return _telemetryRead < Records.Count ? RecordBytes(Records[_telemetryRead++]) : [0];
            case 0x11: return _eventRead < Events.Count ? EventBytes(Events[_eventRead++]) : [0];
            case 0x12:
                if (p.Length > 0 && p[0] == 0) return _stelRead < StelAlarms.Count ? AlarmBytes(StelAlarms[_stelRead++]) : [0];
                if (p.Length > 0 && p[0] == 1) return _twaRead < TwaAlarms.Count ? AlarmBytes(TwaAlarms[_twaRead++]) : [0];
                return [0];
            case 0x16: return p.Length == 1 && ClearMemory(p[0]) ? [1] : [0];
            case 0x17: return [.. F32(_stelThreshold), .. F32(_twaThreshold)];
            case 0x18:
                if (p.Length != 8) return [0];
                Audit(cmd, (uint)_stelThreshold, (uint)BitConverter.ToSingle(p, 0));
                (_stelThreshold, _twaThreshold) = (BitConverter.ToSingle(p, 0), BitConverter.ToSingle(p, 4));
                return [1];
            case 0x19: return [.. U32(_stelPeriod), .. U32(_twaPeriod)];
            case 0x1A:
                if (p.Length != 8 || BitConverter.ToUInt32(p, 0) == 0 || BitConverter.ToUInt32(p, 4) == 0) return [0];
                Audit(cmd, _stelPeriod, BitConverter.ToUInt32(p, 0));
                (_stelPeriod, _twaPeriod) = (BitConverter.ToUInt32(p, 0), BitConverter.ToUInt32(p, 4));
                Console.WriteLine($"{Serial}: STEL/TWA periods set to {_stelPeriod}/{_twaPeriod} minutes");
                return [1];
            case 0x1B: return [_operatingMode];
            case 0x1C:
                if (p.Length != 1 || p[0] > 3) return [0];
                Audit(cmd, _operatingMode, p[0]);
                _operatingMode = p[0];
                return [1];
            case 0x1D:
            {
                DateTime local = Now() + Offset();
                byte[] fields = [(byte)local.Day, (byte)local.Month, (byte)(local.Year - 2000), (byte)local.Hour, (byte)local.Minute, (byte)local.Second];
                return IsXdOne ? [.. fields, (byte)_hourOffset, (byte)_minuteOffset] : [.. fields, (byte)_quarterHours];
            }
            case 0x1E: return SetDateTime(p) ? [1] : [0];
            case 0x1F: return Ascii(Name, 30);
            case 0x20:
                if (p.Length != 30) return [0];
                Audit(cmd, 0, 0);
                Name = Encoding.ASCII.GetString(p).Split('\0')[0].Trim();
                Console.WriteLine($"{Serial}: name set to \"{Name}\"");
                return [1];
            // Log rate in seconds: one byte on the XD One, ushort on the XD One Plus.
            case 0x21: return IsXdOne ? [(byte)_logRate] : U16(_logRate);
            case 0x22:
                ushort rate = p.Length == (IsXdOne ? 1 : 2) ? (IsXdOne ? p[0] : BitConverter.ToUInt16(p, 0)) : (ushort)0;
                if (rate == 0) return [0];
                Audit(cmd, _logRate, rate);
                _logRate = rate;
                return [1];
            case 0x23: return StartComplianceCheck(p) ? [1] : [0];
            case 0x24: return ComplianceResult();
            case 0x25: return [_pmSize];
            case 0x26:
                if (p.Length != 1 || p[0] > 4) return [0];
                Audit(cmd, _pmSize, p[0]);
                _pmSize = p[0];
                return [1];
            case 0x28 when !IsXdOne: return _summaryRead < Summaries.Count ? SummaryBytes(Summaries[_summaryRead++]) : [0];
            case 0x29 when !IsXdOne: return U16(_minShiftTime);
            case 0x2A when !IsXdOne:
                if (p.Length != 2) return [0];
                Audit(cmd, _minShiftTime, BitConverter.ToUInt16(p, 0));
                _minShiftTime = BitConverter.ToUInt16(p, 0);
                return [1];
            case 0x2B when !IsXdOne: return [.. U32((uint)(Summaries.Count - _summaryRead)), .. U32((uint)Summaries.Count)];
            case 0x2C when !IsXdOne: return U32(Seconds(_complianceDeadline));
            case 0x2D when !IsXdOne: return [.. _userCalibration.SelectMany(F32)];
            case 0x2E when !IsXdOne: return SetFloats(cmd, p, _userCalibration) ? [1] : [0];
            case 0x30:
                if (p.Length == 2 && p[0] == 0x18 && p[1] == 0xF2) _locked = false;
                else if (p.Length == 1 && p[0] == 0) _locked = true;
                else return [0];
                return [(byte)(_locked ? 0 : 1)];
            case 0x31:
                if (_locked || p.Length < 7 || DecodeSerial(p).Length < 7) return [0];
                Serial = DecodeSerial(p);
                Console.WriteLine($"{Serial}: serial number set");
                return [1];
            case 0x32:
                if (p.Length != 4 || !(BitConverter.ToSingle(p, 0) > 0)) return [0];
                Audit(cmd, (uint)(_particleDensity * 100), (uint)(BitConverter.ToSingle(p, 0) * 100));
                _particleDensity = BitConverter.ToSingle(p, 0);
                return [1];
            case 0x33: return Encoding.ASCII.GetBytes(_opcSerial);
            case 0x34: return F32(_cycleCount);
            case 0x35: return p.Length == 2 ? [1] : [0];
            case 0x36:
                if (_locked || p.Length != 22) return [0];
                _batteryParameters = p;
                return [1];
            case 0x37 when !IsXdOne:
                if (p.Length != 4) return [0];
                _complianceDeadline = DateTime.UnixEpoch.AddSeconds(BitConverter.ToUInt32(p, 0));
                Console.WriteLine($"{Serial}: compliance deadline {_complianceDeadline:u}");
                return [1];
            case 0x39:
                Console.WriteLine($"{Serial}: remote shutdown, shift ended");
                EndShift();
                _newShift = true;
                return [1];
            case 0x3A: return [.. _calibration.SelectMany(F32)];
            case 0x3B: return !_locked && SetFloats(cmd, p, _calibration) ? [1] : [0];
            case 0xF0:
                if (DecodeSerial(p) != Serial) return null;
                _bootloader = true;
                _updateEnabled = false;
                Console.WriteLine($"{Serial}: bootloader mode");
                return null;
            default: return [0];
        }
    }

    bool SetDateTime(byte[] p)
    {
        if (p.Length != (IsXdOne ? 8 : 7)) return false;
        try
        {
            var utc = new DateTime(2000 + p[2], p[1], p[0], p[3], p[4], p[5], DateTimeKind.Utc);
            if (IsXdOne) (_hourOffset, _minuteOffset) = ((sbyte)p[6], (sbyte)p[7]);
            else _quarterHours = (sbyte)p[6];
            _skew = utc - DateTime.UtcNow;
            // A moved clock ends the logging run: the next record starts a new shift at the new time.
            if (Math.Abs((Now() - _lastLog).TotalSeconds) > 2.0 * _logRate) { EndShift(); _newShift = true; _lastLog = Now(); }
            Console.WriteLine($"{Serial}: clock set to {utc:u}, offset {Offset()}");
            return true;
        }
        catch (ArgumentOutOfRangeException) { return false; }
    }

    bool SetFloats(byte cmd, byte[] p, float[] target)
    {
        if (p.Length != 16) return false;
        Audit(cmd, 0, 0);
        for (int i = 0; i < 4; i++) target[i] = BitConverter.ToSingle(p, i * 4);
        return true;
    }

    bool ClearMemory(byte type)
    {
        if (type > 4) return false;
        if (type is 0 or 1) { Records.Clear(); _telemetryRead = 0; _shiftStart = 0; }
        if (type is 0 or 2) { Events.Clear(); _eventRead = 0; }
        if (type is 0 or 3) { StelAlarms.Clear(); TwaAlarms.Clear(); _stelRead = _twaRead = 0; }
        if (type is 0 or 4) { Summaries.Clear(); _summaryRead = 0; }
        Console.WriteLine($"{Serial}: memory cleared ({type})");
        return true;
    }

    // ---------------------------------------------------------------- logging
    void Tick()
    {
        DateTime now = Now();
        for (int n = 0; _lastLog.AddSeconds(_logRate) <= now && n < 10000; n++)
        {
            _lastLog = _lastLog.AddSeconds(_logRate);
            Log(_lastLog, _newShift);
            _newShift = false;
        }
    }

    float[] Wave(DateTime time, bool compliancePlume = false)
    {
        double t = (time - DateTime.UnixEpoch).TotalSeconds;
        double jitter = 1 + 0.04 * Math.Sin(t * 12.9898 + _slowPhase * 78.233);
        double pm10 = _base * (1 + 0.8 * Math.Sin(Math.Tau * t / _slowPeriod + _slowPhase))
                            * (1 + 0.3 * Math.Sin(Math.Tau * t / _fastPeriod + _fastPhase)) * jitter;
        if (compliancePlume)
        {
            // Test dust puffed at the sensor during a compliance check rises and falls over its duration.
            double x = (time - _checkStart).TotalSeconds / Math.Max(1, (int)_checkDuration);
            pm10 += _plume * Math.Sin(Math.PI * Math.Clamp(x, 0, 1));
        }
        return [.. SizeRatios.Select(r => (float)(pm10 * r * _calibration[0] * _userCalibration[0]))];
    }

    Record Live(DateTime time)
    {
        float[] live = Wave(time);
        var stel = new float[4];
        var twa = new float[4];
        int stelCount = 1;
        for (int k = 0; k < 4; k++) { stel[k] = live[k]; twa[k] = live[k] * _logRate; }
        for (int i = Records.Count - 1; i >= _shiftStart && i >= 0; i--)
        {
            double age = (time - Records[i].Time).TotalMinutes;
            if (age >= _twaPeriod) break;
            if (age < _stelPeriod) stelCount++;
            for (int k = 0; k < 4; k++)
            {
                if (age < _stelPeriod) stel[k] += Records[i].Values[k];
                twa[k] += Records[i].Values[k] * _logRate;
            }
        }
        for (int k = 0; k < 4; k++) { stel[k] /= stelCount; twa[k] /= _twaPeriod * 60f; }
        double drift = (time - DateTime.UnixEpoch).TotalSeconds / 86400.0;
        return new Record(time, live, stel, twa, (uint)(live[3] * 1.4f), (float)(_lon + 0.001 * Math.Sin(drift * 50)), (float)(_lat + 0.001 * Math.Cos(drift * 50)));
    }

    void Log(DateTime time, bool newShift)
    {
        if (newShift) { EndShift(); _shiftStart = Records.Count; _stelAbove = _twaAbove = false; }
        Record record = Live(time);
        Records.Add(record);
        int size = Math.Min((int)_pmSize, 3);
        float stel = record.Stel[size], twa = record.Twa[size];
        if (stel > _stelThreshold && !_stelAbove) StelAlarms.Add(new Alarm(time, StelAlarm, _stelThreshold, stel, _pmSize, record.Lon, record.Lat));
        if (twa > _twaThreshold && !_twaAbove) TwaAlarms.Add(new Alarm(time, TwaAlarm, _twaThreshold, twa, _pmSize, record.Lon, record.Lat));
        _stelAbove = stel > _stelThreshold;
        _twaAbove = twa > _twaThreshold;
    }

    void EndShift()
    {
        if (_shiftStart >= Records.Count) return;
        Record first = Records[_shiftStart], last = Records[^1];
        int seconds = (int)(last.Time - first.Time).TotalSeconds + _logRate;
        if (seconds >= _minShiftTime) Summaries.Add(new Summary(first.Time, last.Time.AddSeconds(_logRate), seconds, last.Stel, last.Twa));
        _shiftStart = Records.Count;
    }

    void Audit(byte cmd, uint original, uint value) => AddEvent(Now(), AuditEvent, cmd, original, value);

    void AddEvent(DateTime time, byte type, uint tag1, uint tag2, uint tag3) => Events.Add(new Event(time, type, tag1, tag2, tag3));

    // ---------------------------------------------------------------- compliance check
    bool StartComplianceCheck(byte[] p)
    {
        if (p.Length != (IsXdOne ? 11 : 8)) return false;
        if (p[0] == 0)
        {
            if (_checkResult == InProgress) _checkResult = AbortedByUser;
            return true;
        }
        if (IsXdOne) (_checkPm, _checkThreshold, _token, _checkDuration) = (BitConverter.ToSingle(p, 1), BitConverter.ToSingle(p, 5) * 1000, p[9], p[10]);
        else (_checkPmSize, _checkThreshold, _token, _checkDuration) = (p[1], BitConverter.ToSingle(p, 2), p[6], p[7]);
        _checkStart = Now();
        _checkResult = InProgress;
        Console.WriteLine($"{Serial}: compliance check started, {_checkDuration} s");
        return true;
    }

    byte[] ComplianceResult()
    {
        if (_checkResult == InProgress && (Now() - _checkStart).TotalSeconds >= _checkDuration)
        {
            int size = IsXdOne ? Array.IndexOf(new[] { 1f, 2.5f, 4.25f, 10f }, _checkPm) : Math.Min((int)_checkPmSize, 3);
            if (size < 0) size = 3;
            _checkMeasured = 0;
            for (int s = 0; s <= _checkDuration; s++) _checkMeasured = Math.Max(_checkMeasured, Wave(_checkStart.AddSeconds(s), true)[size]);
            _checkTolerance = (_checkMeasured - _checkThreshold) / _checkThreshold * 100f;
            _checkResult = _checkMeasured >= _checkThreshold ? Passed : Failed;
            AddEvent(Now(), _checkResult == Passed ? TestResultPass : TestResultLow, _checkResult == Passed ? 1u : 0u, 0, 0);
            Console.WriteLine($"{Serial}: compliance check {(_checkResult == Passed ? "passed" : "failed")}, peak {_checkMeasured:F0} against {_checkThreshold:F0}");
        }
        if (!IsXdOne) return [_token, _checkResult, _checkPmSize, .. F32(_checkTolerance)];
        var bins = new List<byte>();
        for (int i = 0; i < 24; i++) bins.AddRange(U16((ushort)Math.Min(65535, _checkMeasured / 4 / (1 + i * i))));
        return [_token, _checkResult, .. F32(_checkPm), .. F32(_checkTolerance), .. bins];
    }

    // ---------------------------------------------------------------- bootloader protocol
    byte[]? Bootloader(byte cmd, byte[] p)
    {
        switch (cmd)
        {
            case 0x00: return "BLD"u8.ToArray();
            case 0x01:
                var v = Firmware.Split('.').Select(x => byte.TryParse(x, out var b) ? b : (byte)0).ToArray();
                return [(byte)'B', v.ElementAtOrDefault(0), v.ElementAtOrDefault(1), v.ElementAtOrDefault(2)];
            case 0x02: _updateEnabled = true; return [1];
            case 0x03:
                if (!_updateEnabled) return [0];
                _flash.Clear();
                return [1];
            case 0x04:
                if (!_updateEnabled || p.Length < 5 || p.Length != 5 + p[4]) return [0];
                for (int i = 0; i < p[4]; i++) _flash[BitConverter.ToUInt32(p, 0) + (uint)i] = p[5 + i];
                return [1];
            case 0x05:
                if (p.Length != 5) return [0];
                uint address = BitConverter.ToUInt32(p, 0);
                return [.. p, .. Enumerable.Range(0, p[4]).Select(i => _flash.TryGetValue(address + (uint)i, out var b) ? b : (byte)0xFF)];
            case 0x06:
                _bootloader = false;
                _locked = true;
                // The application runs the image written: it reports the version that image carries.
                var version = Regex.Match(Encoding.ASCII.GetString([.. _flash.OrderBy(b => b.Key).Select(b => b.Value)]), @"\d+\.\d+\.\d+");
                if (version.Success) Firmware = version.Value;
                Console.WriteLine($"{Serial}: left bootloader, image of {_flash.Count} bytes" +
                                  (_flash.Count > 0 ? $" at 0x{_flash.Keys.Min():X8}-0x{_flash.Keys.Max():X8}" : "") + $", application {Firmware} running");
                _lastLog = Now();
                _newShift = true;
                return null;
            default: return [0];
        }
    }

    // ---------------------------------------------------------------- encodings
    TimeSpan Offset() => IsXdOne ? new TimeSpan(_hourOffset, _minuteOffset, 0)
        : _quarterHours == -128 ? TimeSpan.Zero : TimeSpan.FromMinutes(_quarterHours * 15);

    // Device timestamps count local wall-clock seconds since 1970, followed by the offset.
    byte[] Stamp(DateTime time) => IsXdOne
        ? [.. U32(Seconds(time + Offset())), (byte)_hourOffset, (byte)_minuteOffset]
        : [.. U32(Seconds(time + Offset())), (byte)_quarterHours];

    byte[] RecordBytes(Record r)
    {
        var bytes = new List<byte>(Stamp(r.Time));
        while (bytes.Count < 8) bytes.Add(0);
        bytes.AddRange(U32(r.Tsp));
        foreach (float[] values in new[] { r.Values, r.Stel, r.Twa }) bytes.AddRange(values.SelectMany(F32));
        if (!IsXdOne) bytes.AddRange([.. F32(r.Lon), .. F32(r.Lat)]);
        return [.. bytes];
    }

    byte[] EventBytes(Event e) => IsXdOne
        ? [e.Type, .. Stamp(e.Time), .. U32(e.Tag1), .. U32(e.Tag2), .. U32(e.Tag3), 0, 0, 0, 0]
        : [e.Type, .. Stamp(e.Time), .. U32(e.Tag1), .. U32(e.Tag2), .. U32(e.Tag3), 0, 0, 0, 0, 0, 0, 0, 0];

    byte[] AlarmBytes(Alarm a) => IsXdOne
        ? [a.Type, .. Stamp(a.Time), .. F32(a.Threshold), .. F32(a.Value), .. U32(a.PmSize), 0, 0, 0, 0]
        : [a.Type, .. Stamp(a.Time), .. F32(a.Threshold), .. F32(a.Value), .. U32(a.PmSize), .. F32(a.Lon), .. F32(a.Lat)];

    byte[] SummaryBytes(Summary s) =>
        [.. U32(Seconds(s.Start + Offset())), .. U32(Seconds(s.End + Offset())), (byte)_quarterHours,
         .. U16((ushort)(s.Seconds / 60)), (byte)(s.Seconds % 60), .. s.Stel.SelectMany(F32), .. s.Twa.SelectMany(F32)];

    static uint Seconds(DateTime time) => (uint)(time - DateTime.UnixEpoch).TotalSeconds;
    static byte[] U16(ushort v) => BitConverter.GetBytes(v);
    static byte[] U32(uint v) => BitConverter.GetBytes(v);
    static byte[] F32(float v) => BitConverter.GetBytes(v);

    static byte[] Ascii(string text, int size)
    {
        var bytes = new byte[size];
        Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, size), bytes, 0);
        return bytes;
    }

    static string DecodeSerial(byte[] p) => Encoding.ASCII.GetString(p).Split('\0')[0];

    public static int Sum(byte[] bytes, int count) => bytes.Take(count).Sum(b => b) & 0xFFFF;

    public static byte[] Frame(byte cookie, byte cmd, byte[] payload)
    {
        byte[] frame = [0xAA, (byte)(payload.Length + 6), cookie, cmd, .. payload, 0, 0];
        int sum = Sum(frame, frame.Length - 2);
        frame[^2] = (byte)(sum >> 8);
        frame[^1] = (byte)sum;
        return frame;
    }
}

record Record(DateTime Time, float[] Values, float[] Stel, float[] Twa, uint Tsp, float Lon, float Lat);
record Alarm(DateTime Time, byte Type, float Threshold, float Value, uint PmSize, float Lon, float Lat);
record Event(DateTime Time, byte Type, uint Tag1, uint Tag2, uint Tag3);
record Summary(DateTime Start, DateTime End, int Seconds, float[] Stel, float[] Twa);
