namespace SelraBex.Interfaces;

/// <summary>
/// Defines methods for opening, closing, reading from, and writing to a
/// communication port asynchronously.
/// </summary>
/// <remarks>Implementations of this interface are responsible for managing the lifecycle of the
/// communication port. Methods are designed for asynchronous operation and support cancellation via the provided
/// <see cref="CancellationToken"/> parameter.</remarks>
public interface ITransportService : IDisposable
{
	/// <summary>
	/// Gets a value indicating whether the component is currently open and
	/// available for use.
	/// </summary>
	bool IsOpen { get; }

	/// <summary>
	/// Opens the specified port asynchronously.
	/// </summary>
	/// <param name="port"></param>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> OpenAsync(
		string port,
		CancellationToken ct = default
		);

	/// <summary>
	/// Close the port asynchronously.
	/// </summary>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> CloseAsync(CancellationToken ct = default);

	/// <summary>
	/// Write a memory buffer to the device.
	/// </summary>
	/// <param name="buffer"></param>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<bool> WriteAsync(
		ReadOnlyMemory<byte> buffer,
		CancellationToken ct = default
		);

	/// <summary>
	/// Read bytes from the device.
	/// </summary>
	/// <param name="buffer"></param>
	/// <param name="ct"></param>
	/// <returns></returns>
	Task<int> ReadAsync(
		Memory<byte> buffer,
		CancellationToken ct = default
		);

	/// <summary>
	/// Retrieve all available ports.
	/// </summary>
	/// <returns></returns>
	List<string> GetAvailablePorts();
}
