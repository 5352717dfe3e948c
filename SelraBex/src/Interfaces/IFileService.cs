namespace SelraBex.Interfaces;

/// <summary>
/// Provides methods for accessing and managing file operations within the
/// application.
/// </summary>
/// <remarks>Implementations of this interface handle reading files and validating file extensions, typically for
/// firmware files. This interface abstracts file system access to facilitate testing and support different platform
/// requirements.</remarks>
public interface IFileService
{
	/// <summary>
	/// Reads the contents of a file asynchronously and returns the result as
	/// an array of strings, with each string representing a line from the
	/// file.
	/// </summary>
	/// <param name="filename"></param>
	/// <returns></returns>
	Task<string[]> ReadFileAsync(string filename);

	/// <summary>
	/// Checks to see valid meter firmware filename exists.
	/// </summary>
	/// <param name="filename"></param>
	/// <returns></returns>
	bool VerifyFileExtension(string filename);
}
