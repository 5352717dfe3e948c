/*
 * A timestamped device event: an EventType plus extra values keyed by EventKeys, stored as objects
 * that readers must cast.
 */
using System.Collections.Generic;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;

namespace XdOnePlusComms.Interfaces;

public interface IXdOnePlusDeviceEvent : ITimestamp
{
    EventType Event { get; set; }

    Dictionary<EventKeys, object> Events { get; set; } 
}
