// Stand-in for the IntelHexFormatReader package (not served): parses one Intel HEX line, ":LLAAAATT<data>CC".
using System.Globalization;
using IntelHexFormatReader.Model;

namespace IntelHexFormatReader;

public static class HexFileLineParser
{
    /// <summary>
    /// Parses one record. Throws when the line lacks ':', has a length that disagrees with LL,
    /// holds a non-hex digit, has an unknown type, or its bytes (checksum included) don't sum to 0 mod 256.
    /// </summary>
    public static IntelHexRecord ParseLine(string line)
    {
        if (string.IsNullOrEmpty(line) || line[0] != ':')
            throw new FormatException($"Intel HEX line must start with ':': '{line}'");
        if (line.Length < 11 || (line.Length - 1) % 2 != 0)
            throw new FormatException($"Intel HEX line has a bad length: '{line}'");

        var raw = new byte[(line.Length - 1) / 2];
        for (int i = 0; i < raw.Length; i++)
        {
            if (!byte.TryParse(line.AsSpan(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out raw[i]))
                throw new FormatException($"Intel HEX line holds a non-hex digit: '{line}'");
        }

        int count = raw[0];
        if (raw.Length != count + 5)
            throw new FormatException($"Intel HEX line length disagrees with its byte count {count}: '{line}'");

        int sum = 0;
        foreach (byte b in raw)
            sum += b;
        if ((sum & 0xFF) != 0)
            throw new FormatException($"Intel HEX line checksum is wrong: '{line}'");

        if (raw[3] > (byte)RecordType.StartLinearAddress)
            throw new FormatException($"Intel HEX record type {raw[3]:X2} is unknown: '{line}'");

        return new IntelHexRecord
        {
            RecordType = (RecordType)raw[3],
            Address = (raw[1] << 8) | raw[2],
            Bytes = raw.AsSpan(4, count).ToArray()
        };
    }
}
