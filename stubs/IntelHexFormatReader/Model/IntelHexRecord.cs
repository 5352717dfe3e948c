// Stand-in for the IntelHexFormatReader package (not served): only the record shape the project reads.
namespace IntelHexFormatReader.Model;

/// <summary>Intel HEX record types, numbered as on the wire (00..05).</summary>
public enum RecordType
{
    Data,
    EndOfFile,
    ExtendedSegmentAddress,
    StartSegmentAddress,
    ExtendedLinearAddress,
    StartLinearAddress
}

/// <summary>One parsed line: its type, the raw 16-bit address field and the data field.</summary>
public class IntelHexRecord
{
    public RecordType RecordType { get; set; }
    public int Address { get; set; }
    public byte[] Bytes { get; set; } = [];
}
