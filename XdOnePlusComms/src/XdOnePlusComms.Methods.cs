/*
 * Carries out the request and reply exchange with the device, and the multi-record downloads built
 * on it. SendAsync takes the expected cookie byte from the outgoing command, clears the receive
 * state and sends. It then waits in TaskCompletionAsync until one of two things happens: the
 * timer's Elapsed handler sets _timeout, or ProcessIncomingData, fed by the comms DataReceived
 * event, finds a whole valid frame and sets _dataReceived. The accepted frame is left in
 * _receivedData, which callers read right after SendAsync returns true and before the next send.
 * The download loops repeat that exchange once per record, raising a progress event on each pass
 * and handing each reply to a decoding service.
 */
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;

namespace XdOnePlusComms;

public sealed partial class XdOnePlusComms
{
    /// <summary>
    /// Requests one record per loop pass, up to telemetryCount passes. Cancellation returns
    /// Status.None with the records gathered so far. A Nack (no more data) reply ends the loop early
    /// with NoMoreData. If a request gets no reply or the record fails to decode, that pass is skipped
    /// but still counts toward the total.
    /// </summary>
    internal async Task<(Status, List<XdOnePlusTelemetry>)> DownloadTelemetryAsync(XdOneModels model, uint telemetryCount, CancellationToken cancellationToken)
    {
        // Created outside the try so that the catch can still return whatever records were
        // gathered before an exception.
        List<XdOnePlusTelemetry> deviceTelemetries = [];
        try
        {
            // A count of zero returns NoMoreData with an empty list, and no request is sent.
            if (telemetryCount < 1)
            {
                return (Status.NoMoreData, deviceTelemetries);
            }

            for (uint i = 1; i <= telemetryCount; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return (Status.None, deviceTelemetries);
                }
                
                // Progress carries the 1-based pass number, so a count of three reports 1, 2 and
                // 3. A subscriber that throws here sends control to the catch below, which returns
                // Error.
                RaiseTelemetryDownloadProgress(i);
                
                // The command carries no record index, so every pass sends the same request and
                // the device's reply decides which record comes back.
                List<byte> buffer = _xdOnePlusCommandService.GetNewTelemetry();
                
                if (await SendAsync(buffer, GetTimeout))
                {
                    // _receivedData holds the frame that ProcessIncomingData accepted for this
                    // send. It must be read before the next SendAsync, because that call clears
                    // the wait state and lets a new frame overwrite it.
                    XdOnePlusTelemetry telemetry = _telemetryService.GenerateTelemetry(model, _receivedData);
                    // Any status other than the three listed is dropped without a log entry, and
                    // the pass still counts.
                    switch (telemetry.Status)
                    {
                        case Status.OK:
                            _logger.LogInformation("{Telemetry}", telemetry.ToString());
                            deviceTelemetries.Add(telemetry);
                            break;
                        case Status.Nack:
                            _logger.LogInformation("No more telemetry to download");
                            return (Status.NoMoreData, deviceTelemetries);
                        case Status.Error:
                            _logger.LogInformation("Error decoding telemetry: {Telemetry}", telemetry.ToString());
                            break;
                    }
                }
            }

            // Running through the whole count is also reported as NoMoreData, even when some
            // passes got no reply.
            return (Status.NoMoreData, deviceTelemetries);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.DownloadTelemetryAsync");
            return (Status.Error, deviceTelemetries);
        }
    }

    internal async Task<(Status, List<XdOnePlusShiftSummary>)> DownloadShiftSummariesAsync(XdOneModels model, uint newShiftSummariesCount, CancellationToken cancellationToken)
    {
        List<XdOnePlusShiftSummary> shiftSummaries = [];
        try
        {
            if (newShiftSummariesCount < 1)
            {
                return (Status.NoMoreData, shiftSummaries);
            }

            for (uint i = 1; i <= newShiftSummariesCount; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return (Status.None, shiftSummaries);
                }
                
                RaiseShiftSummariesDownloadProgress(i);
                
                List<byte> buffer = _xdOnePlusCommandService.GetShiftSummary();
            
                if (await SendAsync(buffer, GetTimeout))
                {
                    // A null result means the reply could not be turned into a summary. It is
                    // skipped, and the pass still counts toward the total.
                    XdOnePlusShiftSummary? shiftSummary = _shiftSummaryService.GenerateShiftSummary(_receivedData);
                    if (shiftSummary != null)
                    {
                        shiftSummaries.Add(shiftSummary);
                    }
                }
            }

            return (Status.NoMoreData, shiftSummaries);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.DownloadShiftSummariesAsync");
            return (Status.Error, shiftSummaries);
        }
    }

    internal async Task<(Status, List<XdOnePlusDeviceEvent>)> DownloadEventsAsync(uint newEventsCount, CancellationToken cancellationToken)
    {
        List<XdOnePlusDeviceEvent> events = [];
        try
        {
            if (newEventsCount < 1)
            {
                return (Status.NoMoreData, events);
            }
            
            for (uint i = 1; i <= newEventsCount; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return (Status.None, events);
                }
                
                RaiseEventsDownloadProgress(i);
                
                List<byte> buffer = _xdOnePlusCommandService.GetNewEvents();
            
                if (await SendAsync(buffer, GetTimeout))
                {
                    // As with shift summaries, a null decode is skipped without a log entry.
                    XdOnePlusDeviceEvent? deviceEvent = _eventService.GenerateEvent(_receivedData);
                    if (deviceEvent != null)
                    {
                        events.Add(deviceEvent);
                    }
                }
            }
            
            return (Status.NoMoreData, events);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.DownloadEventsAsync");
            return (Status.Error, events);
        }
    }

    internal async Task<(Status, List<XdOnePlusDeviceEvent>)> DownloadAlarmsAsync(XdOneModels model, AlarmTypes alarmType, uint itemsToDownload, uint counterOffset, CancellationToken cancellationToken)
    {
        List<XdOnePlusDeviceEvent> alarmEvents = [];
        try
        {
            // This loop has no zero-count guard. With itemsToDownload of 0 the loop does not run,
            // and NoMoreData comes back with an empty list.
            for (uint i = 1; i <= itemsToDownload; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return (Status.None, alarmEvents);
                }
                
                // counterOffset shifts the progress numbers. With an offset of 3 and two items,
                // the event reports 4 and then 5.
                RaiseAlarmsDownloadProgress(counterOffset + i);
                
                List<byte> buffer = _xdOnePlusCommandService.GetNewAlarms(alarmType);
            
                if (await SendAsync(buffer, GetTimeout))
                {
                    XdOnePlusDeviceEvent? alarmEvent = _alarmService.GenerateAlarm(_receivedData, model);
                    if (alarmEvent != null)
                    {
                        alarmEvents.Add(alarmEvent);
                    }
                }
            }
            
            return (Status.NoMoreData, alarmEvents);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.DownloadAlarmsAsync");
            return (Status.Error, alarmEvents);
        }
    }

    internal void Reset()
    {
        // Clearing the flag and swapping in an empty buffer before each attempt stops leftover
        // bytes or a stale success from satisfying the next wait. _receivedData is not cleared.
        _dataReceived = false;
        _receiveBuffer = [];
    }

    internal async Task<bool> SendAsync(List<byte> data, int timeoutInterval = GetTimeout)
    {
        try
        {
            // The byte at index 2 of the command is the value a reply must echo at the same index.
            // A command shorter than three bytes throws here, and the exception is logged and
            // rethrown.
            _magicCookie = data[MagicCookiePosition];
            
            // Makes up to MaxRetries (5) send-and-wait attempts. A failed Send skips the wait, so
            // the longest total wait is about five timeouts, for example 5 × 350 ms with
            // GetTimeout.
            for (int i = 0; i < MaxRetries; i++)
            {
                Reset();
                
                if (_comms.Send(data))
                {
                    if (await TaskCompletionAsync(timeoutInterval))
                    {
                        return true;
                    }
                }
            }

            _logger.LogError("SendAsync: No data received: {Id} - {ComPort}", _id, _comms.PortName);
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.SendAsync");
            throw;
        }
    }

    internal async Task<bool> TaskCompletionAsync(int timeoutInterval = GetTimeout) 
    {
        try
        {
            // Interval is in milliseconds. It is set on each call because reads, writes and
            // ClearMemoryAsync use different waits.
            _timeoutTimer.Interval = timeoutInterval;
            _timeoutTimer.Start();
            _timeout = false;
            // Polls both flags in steps of about 1 ms. The flags are set from the timer and comms
            // handlers, and whichever is set first ends the wait.
            while (!_timeout && !_dataReceived)
            {
                await Task.Delay(1); //Prevent busy waiting
            }
            _timeoutTimer.Stop();
            // A frame that lands after the timer fires but before this line is still reported as
            // success.
            return _dataReceived;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in TaskCompletionAsync");
            // Any failure, such as an Interval of zero or less, reaches SendAsync as a
            // TimeoutException.
            throw new TimeoutException("TaskCompletion error");
        }
    }
    
    internal bool ProcessIncomingData(byte[] incomingData)
    {
        try
        {
            if (incomingData == null || incomingData.Length == 0)
            {
                return false;
            }

            // Bytes build up across calls, so a reply split over several DataReceived events is
            // joined here until a whole frame is present.
            _receiveBuffer.AddRange(incomingData);

            // Fewer than MinimumPacketSize (6) buffered bytes cannot hold a frame, so the method
            // returns and waits for more.
            if (_receiveBuffer.Count < MinimumPacketSize)
            {
                return false;
            }

            // A frame begins with StartCommand (0xAA). Byte i+1 gives its total length counted
            // from that start byte, and byte i+2 must equal _magicCookie. Example: a 7-byte buffer
            // 00 AA 06 cookie … at i = 1 passes 7 ≥ 1 + 6, so the six bytes from index 1 become
            // the candidate.
            for (int i = 0; i <= _receiveBuffer.Count - 3; i++)
            {
                if (_receiveBuffer[i] == StartCommand && _receiveBuffer.Count >= (i + _receiveBuffer[i + 1]))
                {
                    if (_receiveBuffer[i + 2] == _magicCookie)
                    {
                        _receivedData = _receiveBuffer.GetRange(i, _receiveBuffer[i + 1]).ToArray();
                        // The CRC service checks the candidate as a whole. A failed check only
                        // logs, and the scan goes on from the next index.
                        if (_crcService.IsValid(_receivedData))
                        {
                            _dataReceived = true;
                            // Removes the frame and any bytes before it, keeping only what
                            // follows. In the example above all 7 bytes go and the buffer ends up
                            // empty.
                            _receiveBuffer.RemoveRange(0, i + _receivedData.Length);
                            return true;
                        }
                        _logger.LogInformation("Bad checksum on data packet");
                    }
                }
            }

            // No valid frame was found yet. The bytes stay buffered for the next event, and the
            // log shows them in hex beside the cookie service's value.
            _logger.LogInformation("Processing error: Id:{Id} - Message:{Message} MagicCookie:{MagicCookie}",
                _id,
                BitConverter.ToString(_receiveBuffer.ToArray()),
                _magicCookieService.MagicCookie);

            return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in ProcessIncomingData");
            return false;
        }
    }

    internal bool GetAck()
    {
        try
        {
            // Byte 4 of the reply is the status. A reply too short to contain it throws, and that
            // exception is caught and treated as no ack.
            return _receivedData[AckPosition] == (byte)CommsStatus.Ack;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.GetAck");
            return false;
        }
    }
    
    #region -- Private Methods --
    private void Comms_DataReceived(object? sender, byte[] data)
    {
        try
        {
            // Every chunk the comms layer delivers goes through the frame scan, on whatever thread
            // raises DataReceived, while TaskCompletionAsync polls.
            ProcessIncomingData(data);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOnePlusComms.Comms_DataReceived");
            throw;
        }
    }
    
    private void Timeout_Elapsed(object? sender, EventArgs e)
    {
        try
        {
            // The stop is needed because AutoReset is left at its default of true, so the timer
            // would otherwise keep firing.
            _timeout = true;
            _timeoutTimer.Stop();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "XdOnePlusComms.Timeout_Elapsed");
            throw;
        }
    }

    private void RaiseTelemetryDownloadProgress(uint eventArgs)
    {
        try
        {
            // Subscribers run synchronously inside the download loop. One that throws is logged
            // and rethrown here, and the loop's catch turns it into Status.Error.
            TelemetryDownloadProgress?.Invoke(this, eventArgs);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOnePlusComms.RaiseTelemetryDownloadProgress");
            throw;
        }
    }

    private void RaiseAlarmsDownloadProgress(uint eventArgs)
    {
        try
        {
            // Same rethrow path as the telemetry progress event, feeding DownloadAlarmsAsync's
            // catch.
            AlarmsDownloadProgress?.Invoke(this, eventArgs);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOnePlusComms.RaiseAlarmsDownloadProgress");
            throw;
        }
    }

    private void RaiseEventsDownloadProgress(uint eventArgs)
    {
        try
        {
            EventsDownloadProgress?.Invoke(this, eventArgs);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOnePlusComms.RaiseEventsDownloadProgress");
            throw;
        }
    }

    private void RaiseShiftSummariesDownloadProgress(uint eventArgs)
    {
        try
        {
            ShiftSummariesDownloadProgress?.Invoke(this, eventArgs);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOnePlusComms.RaiseShiftSummariesDownloadProgress");
            throw;
        }
    }
    #endregion
}
