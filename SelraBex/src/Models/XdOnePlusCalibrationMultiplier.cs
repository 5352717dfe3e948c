/*
 * Four float multipliers, each defaulting to 1, that the record can render as text or pack into
 * bytes.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Text;

namespace SelraBex.Models
{
	internal record XdOnePlusCalibrationMultiplier(
		float CalibrationOne = 1f,
		float CalibrationTwo = 1f,
		float CalibrationThree = 1f,
		float CalibrationFour = 1f)
	{
		public override string ToString()
		{
			return $"Cal One:{CalibrationOne} Cal Two:{CalibrationTwo}, Cal Three:{CalibrationThree}, Cal Four:{CalibrationFour}";
		}
		/// <summary>
		/// Yields 16 bytes: each multiplier as a 4-byte float in parameter order, using
		/// BitConverter's machine byte order.
		/// </summary>
		public byte[] GetData()
		{
			var data = new List<byte>();
			data.AddRange(BitConverter.GetBytes(CalibrationOne));
			data.AddRange(BitConverter.GetBytes(CalibrationTwo));
			data.AddRange(BitConverter.GetBytes(CalibrationThree));
			data.AddRange(BitConverter.GetBytes(CalibrationFour));

			return [.. data];
		}
	}
}
