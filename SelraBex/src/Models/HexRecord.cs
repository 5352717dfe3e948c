#nullable enable

using System;
using System.Diagnostics.CodeAnalysis;

namespace SelraBex.Models
{
	[SuppressMessage("Style", "IDE0028:Simplify collection initialization", Justification = "<Pending>")]
	public class HexRecord
	{
		public int Address { get; set; }
		public int Length { get; set; }
		public byte[] Data { get; set; }

		public HexRecord()
		{
			Data = Array.Empty<byte>();
		}

		/// <summary>
		/// offset supplies the upper 16 address bits: offset 0x0800 with address 0x1234 gives
		/// 0x08001234. Length always equals data.Length.
		/// </summary>
		public HexRecord(byte[] data, int address, int offset)
		{
			// Shift the upper 16-bits from the offset entry
			offset <<= 16;

			// This will combine the 16 bit record address
			// and the upper 16-bits from the offset to 
			// create the correct 32-bit address
			address = offset | address;

			Address = address;
			Data = data;
			Length = data.Length;
		}
	}
}
