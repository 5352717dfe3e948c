/*
 * Wraps one System.IO.Ports SerialPort behind async open, close, write and read calls, all
 * serialized through a single-slot semaphore so only one operation touches the port at a time.
 * OpenAsync must succeed before WriteAsync or ReadAsync do any I/O; while the port is closed they
 * log a warning and return false or 0. Failures are logged and reported through the return value
 * rather than thrown, except cancellation of the lock wait and, in ReadAsync, cancellation
 * requested by the caller. A failed open or read also closes the port.
 */
using System.IO.Ports;
using Microsoft.Extensions.Logging;
using SelraBex.Interfaces;

namespace SelraBex.Services;

public sealed class SerialPortTransportService : ITransportService, IDisposable
{
    private readonly SerialPort _serialPort;
    private readonly ILogger<SerialPortTransportService> _logger;

    /// <summary>
    /// The lock is held for the whole of each open, close, write and read, so a read awaiting data
    /// also holds off writes until it returns.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);

    public bool IsOpen => _serialPort.IsOpen;

    public SerialPortTransportService(
        ILogger<SerialPortTransportService> logger)
    {
        _logger = logger;

        _serialPort = new SerialPort();
    }

    public async Task<bool> OpenAsync(string port, CancellationToken ct = default)
    {
        await _lock.WaitAsync(ct);

        try
        {
            // A port still open for another device is closed first, so the caller talks to the port it asked for.
            if (_serialPort.IsOpen && _serialPort.PortName != port)
            {
                _serialPort.Close();
            }

            // A port already open under the requested name is left as is and reported as success,
            // without discarding its buffers.
            if (!_serialPort.IsOpen)
            {
                // Cancelling during this delay lands in the catch below, so the caller gets false
                // instead of an exception.
                await Task.Delay(50, ct);
                _logger.LogInformation("{Port} opening", port);
                _serialPort.PortName = port;
                _serialPort.Open();
                _logger.LogInformation("{Port} opened", port);
                // Dropping buffered bytes right after opening keeps stale data from being returned
                // by the first read.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                return true;
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(OpenAsync));

            // Closing here means a half-completed open does not leave the port open for later
            // calls.
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }

            return false;
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<bool> CloseAsync(CancellationToken ct = default)
    {
        await _lock.WaitAsync(ct);

        try
        {
            if (_serialPort.IsOpen)
            {
                _logger.LogInformation("{Port} closing", _serialPort.PortName);
                _serialPort.Close();
                _logger.LogInformation("{Port} closed", _serialPort.PortName);
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(CloseAsync));
            return false;
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<bool> WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken ct = default)
    {
        await _lock.WaitAsync(ct);

        try
        {
            if (!IsOpen)
            {
                _logger.LogWarning("{Port} is closed", _serialPort.PortName);
                return false;
            }

            _logger.LogInformation("{Port} TX: {Data}", _serialPort.PortName, Convert.ToHexString(buffer.Span));
            // The flush runs before the lock is released, so the whole transmit happens inside
            // this one locked operation.
            await _serialPort.BaseStream.WriteAsync(buffer, ct);
            await _serialPort.BaseStream.FlushAsync(ct);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(WriteAsync));
            return false;
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
    {
        await _lock.WaitAsync(ct);

        try
        {
            if (!IsOpen)
            {
                _logger.LogWarning("{Port} is closed", _serialPort.PortName);
                return 0;
            }

            // This can return as soon as some bytes arrive, possibly fewer than the buffer holds,
            // so callers needing a full frame must keep reading.
            int bytesRead = await _serialPort.BaseStream.ReadAsync(buffer, ct);

            if (bytesRead > 0)
            {
                _logger.LogInformation("{Port} RX: {Data}", _serialPort.PortName, Convert.ToHexString(buffer.Span));
            }

            return bytesRead;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(ReadAsync));

            // Any read failure closes the port, so later calls see IsOpen false until OpenAsync
            // runs again; a return of 0 therefore means closed, failed or nothing read.
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }

            return 0;
        }
        finally
        {
            _lock.Release();
        }
    }

    public List<string> GetAvailablePorts()
        => SerialPort.GetPortNames().ToList();

    public void Dispose()
    {
        _serialPort?.Dispose();
        _lock?.Dispose();
    }
}
