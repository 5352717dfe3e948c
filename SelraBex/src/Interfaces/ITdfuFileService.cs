using SelraBex.Models;

namespace SelraBex.Interfaces;

/// <summary>
/// Provides methods for accessing and managing TDFU (Jalmebex firmware format)
/// files, including extracting program metadata and retrieving the original
/// Intel HEX records from TDFU containers.
/// </summary>
/// <remarks>Use this service to decode TDFU files, extract program metadata such as program header and
/// version, and obtain the underlying HEX records for programming or analysis purposes. All file operations are
/// performed asynchronously.</remarks>
public interface ITdfuFileService
{
	/// <summary>
	/// Read program metadata.
	/// </summary>
	/// <param name="filename"></param>
	/// <returns></returns>
	Task<ProgramMetaData> GetMetaDataAsync(string filename);

	/// <summary>
	/// Returns the original HEX file records.
	/// </summary>
	/// <param name="filename"></param>
	/// <returns></returns>
	/// <exception cref="ArgumentException"></exception>
	Task<List<HexRecord>> GetHexRecordsAsync(string filename);

	/// <summary>
	/// Verify the data write succeeded.
	/// </summary>
	/// <param name="data"></param>
	/// <param name="hexRecord"></param>
	/// <returns></returns>
	/// <exception cref="ArgumentException"></exception>
	bool VerifyHexRecord(
		ReadOnlyMemory<byte> data,
		HexRecord hexRecord
		);
}
