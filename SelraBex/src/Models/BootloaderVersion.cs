/*
 * Immutable record of four version bytes, compared by value.
 */
#nullable enable


namespace SelraBex.Models
{
	public record BootloaderVersion(
		byte Prefix,
		byte Major,
		byte Minor,
		byte Patch)
	{
		/// <summary>
		/// Prefix prints as two uppercase hex digits; for example (0x0A, 1, 2, 3) gives "0A
		/// v1.2.3".
		/// </summary>
		public override string ToString() => $"{Prefix:X2} v{Major}.{Minor}.{Patch}";
	}
}
