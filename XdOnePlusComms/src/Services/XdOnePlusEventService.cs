/*
 * Decodes raw device packets into event objects and reads event counts from count replies.
 * GenerateEvent takes the type byte at offset 4 and hands the packet to GenerateAudit or
 * GenerateTestResult. Those pick a field layout by exact packet length (29 or 32 bytes) and get
 * the timestamp from the injected date-time service. They turn 4-byte tag fields into strings,
 * using three lookup helpers for enum display names. Packet-parsing methods log and rethrow
 * failures, while the lookup helpers log and return "Error" so one bad tag does not abort the
 * whole event.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Extensions;

using XdOnePlusComms.Enums;
using XdOnePlusComms.Interfaces;
using XdOnePlusComms.Models;

namespace XdOnePlusComms.Services
{
   internal sealed class XdOnePlusEventService : IXdOnePlusEventService
   {
      /// <summary>
      /// Offset 4 is read three ways depending on the reply: as the event type here, as the
      /// "nothing to send" flag (NackPosition) and as the start of the new-events count
      /// (NewEventsPosition).
      /// </summary>
      private const int EventTypePosition = 4;
      /// <summary>
      /// Tags in the 29-byte layout are 4-byte unsigned values at 11, 15 and 19, so the last one
      /// spans bytes 19 to 22 and stays inside the packet.
      /// </summary>
      private const int XdOneTagOnePosition = 11;
      private const int XdOneTagTwoPosition = 15;
      private const int XdOneTagThreePosition = 19;
      /// <summary>
      /// The 32-byte layout places its tags one byte earlier, at 10 and 14.
      /// </summary>
      private const int XdOnePlusTagOnePosition = 10;
      private const int XdOnePlusTagTwoPosition = 14;
      /// <summary>
      /// Layouts are chosen by exact length equality, so a packet of any other length yields null
      /// rather than a partial decode.
      /// </summary>
      private const int XdOnePacketSize = 29;
      private const int XdOnePlusPacketSize = 32;

      /// <summary>
      /// A 7-byte reply whose byte at NackPosition is zero is treated as the device having nothing
      /// to download.
      /// </summary>
      private const int NackMessageSize = 7;
      private const int NackPosition = 4;

      /// <summary>
      /// Both counts are 4-byte unsigned values, covering bytes 4 to 7 and 8 to 11.
      /// </summary>
      private const int NewEventsPosition = 4;
      private const int TotalEventsPosition = 8;

      private readonly IXdOnePlusDateTimeService _dateTimeService;
      private readonly ILogger<XdOnePlusEventService> _logger;

      public XdOnePlusEventService(IXdOnePlusDateTimeService dateTimeService,
                                   ILogger<XdOnePlusEventService> logger)
      {
         _dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
         _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      }

      /// <summary>
      /// Returns null for null, empty or unknown-type input. An array of 1 to 4 bytes makes the
      /// type-byte read throw, which is logged and rethrown.
      /// </summary>
      public XdOnePlusDeviceEvent GenerateEvent(byte[] data)
      {
         try
         {
            return data == null || data.Length == 0
                ? null
                : data[EventTypePosition] switch
                {
                   (int)EventType.Audit => GenerateAudit(data),
                   (int)EventType.TestResultPass => GenerateTestResult(data, EventType.TestResultPass),
                   (int)EventType.TestResultError => GenerateTestResult(data, EventType.TestResultError),
                   (int)EventType.TestResultHigh => GenerateTestResult(data, EventType.TestResultHigh),
                   (int)EventType.TestResultLow => GenerateTestResult(data, EventType.TestResultLow),
                   (int)EventType.TestResultLowDiscarded => GenerateTestResult(data, EventType.TestResultLowDiscarded),
                   (int)EventType.TestResultHighDiscarded => GenerateTestResult(data, EventType.TestResultHighDiscarded),
                   _ => null
                };
         }
         catch (Exception ex)
         {
            _logger.LogError(ex, $"{nameof(XdOnePlusEventService)}.{nameof(GenerateEvent)}");
            throw;
         }
      }

      public XdOnePlusEventsCount GetEventsCount(byte[] data)
      {
         try
         {
            // The 13-byte threshold (7 + 6) covers the 12 bytes that the two reads need, since the
            // second read ends at offset 8 + 4 = 12. Shorter replies give zero counts. Null data
            // throws here, and the exception is logged and rethrown.
            return data.Length < NackMessageSize + 6
                ? new XdOnePlusEventsCount(0, 0)
                : new XdOnePlusEventsCount(
                       BitConverter.ToUInt32(data, NewEventsPosition),
                       BitConverter.ToUInt32(data, TotalEventsPosition)
                   );
         }
         catch (Exception ex)
         {
            _logger.LogError(ex, $"{nameof(XdOnePlusEventService)}.{nameof(GetEventsCount)}");
            throw;
         }
      }

      #region PRIVATE METHODS

      /// <summary>
      /// Checks run in this order: nothing-to-send reply, then the 32-byte layout, then the 29-byte
      /// layout. Any other length returns null.
      /// </summary>
      private XdOnePlusDeviceEvent GenerateAudit(byte[] data)
      {
         try
         {
            if (data.Length == NackMessageSize && data[NackPosition] == 0)
            {
               _logger.LogInformation("No audits to download");
               return null;
            }

            // The 32-byte audit carries only a timestamp, so its Events dictionary is left empty.
            if (data.Length == XdOnePlusPacketSize)
            {
               return new XdOnePlusDeviceEvent
               {
                  Event = EventType.Audit,
                  Timestamp = _dateTimeService.GenerateEventTimestamp(XdOneModels.XdOnePlus, data),
                  Events = []
               };
            }

            if (data.Length == XdOnePacketSize)
            {
               // The three tags are stored as decimal strings. On a little-endian machine, bytes
               // 11 to 14 holding 05 00 00 00 give Parameter "5".
               return new XdOnePlusDeviceEvent
               {
                  Event = EventType.Audit,
                  Timestamp = _dateTimeService.GenerateEventTimestamp(XdOneModels.XdOne, data),
                  Events = new()
                  {
                     { EventKeys.Parameter, Convert.ToString(BitConverter.ToUInt32(data, XdOneTagOnePosition)) },
                     { EventKeys.Original, Convert.ToString(BitConverter.ToUInt32(data, XdOneTagTwoPosition)) },
                     { EventKeys.New, Convert.ToString(BitConverter.ToUInt32(data, XdOneTagThreePosition)) },
                  }
               };
            }

            return null;
         }
         catch (Exception ex)
         {
            _logger.LogError(ex, $"{nameof(XdOnePlusEventService)}.{nameof(GenerateAudit)}");
            throw;
         }
      }

      /// <summary>
      /// Uses the same length rules as GenerateAudit, but a nothing-to-send reply goes to debug
      /// output instead of the logger.
      /// </summary>
      private XdOnePlusDeviceEvent GenerateTestResult(byte[] data, EventType eventType)
      {
         try
         {
            if (data.Length == NackMessageSize && data[NackPosition] == 0)
            {
               // Debug.WriteLine is conditional on DEBUG, so release builds emit nothing for this
               // case.
               Debug.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} No {eventType} to download");
               return null;
            }

            if (data.Length == XdOnePacketSize)
            {
               XdOnePlusDeviceEvent xdOneEvent = new()
               {
                  Event = eventType,
                  Timestamp = _dateTimeService.GenerateEventTimestamp(XdOneModels.XdOne, data),
                  Events = []
               };

               // High, HighDiscarded and Low decode tag one as an alarm type. LowDiscarded decodes
               // it as a pass result. Error and Pass add a pass result from tag one and an error
               // code from tag two.
               switch (eventType)
               {
                  case EventType.TestResultHigh:
                     xdOneEvent.Events.Add(EventKeys.Result, GetAlarmResult(BitConverter.ToUInt32(data, XdOneTagOnePosition)));
                     break;

                  case EventType.TestResultHighDiscarded:
                     xdOneEvent.Events.Add(EventKeys.Result, GetAlarmResult(BitConverter.ToUInt32(data, XdOneTagOnePosition)));
                     break;

                  case EventType.TestResultLow:
                     xdOneEvent.Events.Add(EventKeys.Result, GetAlarmResult(BitConverter.ToUInt32(data, XdOneTagOnePosition)));
                     break;

                  case EventType.TestResultLowDiscarded:
                     xdOneEvent.Events.Add(EventKeys.Result, GetPassResult(BitConverter.ToUInt32(data, XdOneTagOnePosition)));
                     break;

                  case EventType.TestResultError:
                     xdOneEvent.Events.Add(EventKeys.Result, GetPassResult(BitConverter.ToUInt32(data, XdOneTagOnePosition)));
                     xdOneEvent.Events.Add(EventKeys.Error, GetErrorResult(BitConverter.ToUInt32(data, XdOneTagTwoPosition)));
                     break;

                  case EventType.TestResultPass:
                     xdOneEvent.Events.Add(EventKeys.Result, GetPassResult(BitConverter.ToUInt32(data, XdOneTagOnePosition)));
                     xdOneEvent.Events.Add(EventKeys.Error, GetErrorResult(BitConverter.ToUInt32(data, XdOneTagTwoPosition)));
                     break;
               }

               return xdOneEvent;
            }

            // Same decoding as the 29-byte branch, with tags read from offsets 10 and 14.
            if (data.Length == XdOnePlusPacketSize)
            {
               XdOnePlusDeviceEvent xdOnePlusEvent = new()
               {
                  Event = eventType,
                  Timestamp = _dateTimeService.GenerateEventTimestamp(XdOneModels.XdOnePlus, data),
                  Events = []
               };

               // The case mapping must stay in step with the 29-byte switch above so both layouts
               // give the same Events keys for a given event type.
               switch (eventType)
               {
                  case EventType.TestResultHigh:
                     xdOnePlusEvent.Events.Add(EventKeys.Result, GetAlarmResult(BitConverter.ToUInt32(data, XdOnePlusTagOnePosition)));
                     break;

                  case EventType.TestResultHighDiscarded:
                     xdOnePlusEvent.Events.Add(EventKeys.Result, GetAlarmResult(BitConverter.ToUInt32(data, XdOnePlusTagOnePosition)));
                     break;

                  case EventType.TestResultLow:
                     xdOnePlusEvent.Events.Add(EventKeys.Result, GetAlarmResult(BitConverter.ToUInt32(data, XdOnePlusTagOnePosition)));
                     break;

                  case EventType.TestResultLowDiscarded:
                     xdOnePlusEvent.Events.Add(EventKeys.Result, GetPassResult(BitConverter.ToUInt32(data, XdOnePlusTagOnePosition)));
                     break;

                  case EventType.TestResultError:
                     xdOnePlusEvent.Events.Add(EventKeys.Result, GetPassResult(BitConverter.ToUInt32(data, XdOnePlusTagOnePosition)));
                     xdOnePlusEvent.Events.Add(EventKeys.Error, GetErrorResult(BitConverter.ToUInt32(data, XdOnePlusTagTwoPosition)));
                     break;

                  case EventType.TestResultPass:
                     xdOnePlusEvent.Events.Add(EventKeys.Result, GetPassResult(BitConverter.ToUInt32(data, XdOnePlusTagOnePosition)));
                     xdOnePlusEvent.Events.Add(EventKeys.Error, GetErrorResult(BitConverter.ToUInt32(data, XdOnePlusTagTwoPosition)));
                     break;
               }

               return xdOnePlusEvent;
            }

            return null;
         }
         catch (Exception ex)
         {
            _logger.LogError(ex, $"{nameof(XdOnePlusEventService)}.{nameof(GenerateTestResult)}");
            throw;
         }
      }

      /// <summary>
      /// Casting a uint to the enum does not throw for undefined values. Any exception from the
      /// display-name lookup is logged and replaced by "Error", so the caller still gets an event.
      /// </summary>
      private string GetAlarmResult(uint result)
      {
         try
         {
            return ((AlarmTypes)result).GetDisplayName();
         }
         catch (Exception ex)
         {
            _logger.LogError(ex, $"{nameof(XdOnePlusEventService)}.{nameof(GetAlarmResult)}");
            return "Error";
         }
      }

      /// <summary>
      /// Maps tag values through the Result enum, with the same fallback to "Error" as
      /// GetAlarmResult.
      /// </summary>
      private string GetPassResult(uint result)
      {
         try
         {
            return ((Enums.Result)result).GetDisplayName();
         }
         catch (Exception ex)
         {
            _logger.LogError(ex, $"{nameof(XdOnePlusEventService)}.{nameof(GetPassResult)}");
            return "Error";
         }
      }

      /// <summary>
      /// Maps tag values through the ErrorCodes enum, with the same fallback to "Error".
      /// </summary>
      private string GetErrorResult(uint result)
      {
         try
         {
            return ((ErrorCodes)result).GetDisplayName();
         }
         catch (Exception ex)
         {
            _logger.LogError(ex, $"{nameof(XdOnePlusEventService)}.{nameof(GetErrorResult)}");
            return "Error";
         }
      }

      #endregion
   }
}
