/*
 * Holds battery charging settings with fixed defaults and packs them into one byte block, while
 * ToString gives a one-line readable summary. GetData writes the three ushort fields first, then
 * the four floats.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Text;

namespace SelraBex.Models
{
	internal class XdOnePlusBatteryParameters
	{
		public ushort ChargeCurrent { get; set; } = 1100;
		public ushort ChargerCurrentLimit { get; set; } = 1500;
		public ushort TopOffCurrent { get; set; } = 44;
		public float ChargeVoltage { get; set; } = 4.2f;
		/// <summary>
		/// Declared as float even though the default is a whole number, so it is packed as a 4-byte
		/// float, not an integer.
		/// </summary>
		public float DesignCap { get; set; } = 2200;
		public float VEmpty { get; set; } = 3.0f;
		public float RecoveryVoltage { get; set; } = 3.4f;

		public XdOnePlusBatteryParameters() { }

		public override string ToString()
		{
			return $"Charge Current:{ChargeCurrent} " +
				$"Charger Current Limit:{ChargerCurrentLimit} " +
				$"Top Off Current:{TopOffCurrent} " +
				$"ChargeVoltage:{ChargeVoltage} " +
				$"Design Cap:{DesignCap} V Empty:{VEmpty} " +
				$"Recovery Voltage:{RecoveryVoltage}";
		}
		/// <summary>
		/// Produces 22 bytes: three 2-byte ushorts, then four 4-byte floats, in declaration order,
		/// using BitConverter's machine byte order. Reordering the AddRange calls changes the
		/// layout that any reader of these bytes must parse.
		/// </summary>
		public byte[] GetData()
		{
			var data = new List<byte>();
			data.AddRange(BitConverter.GetBytes(ChargeCurrent));
			data.AddRange(BitConverter.GetBytes(ChargerCurrentLimit));
			data.AddRange(BitConverter.GetBytes(TopOffCurrent));
			data.AddRange(BitConverter.GetBytes(ChargeVoltage));
			data.AddRange(BitConverter.GetBytes(DesignCap));
			data.AddRange(BitConverter.GetBytes(VEmpty));
			data.AddRange(BitConverter.GetBytes(RecoveryVoltage));

			return [.. data];
		}
	}
}
