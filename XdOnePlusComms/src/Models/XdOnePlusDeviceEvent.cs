/*
 * Mutable device event record: an event type, a UTC timestamp and an open key-to-object bag of
 * details. All three start as None, now and empty.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Interfaces;

namespace XdOnePlusComms.Models
{
    public class XdOnePlusDeviceEvent : IXdOnePlusDeviceEvent, ITimestamp
    {
        public EventType Event { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        /// <summary>
        /// Values are stored as object, so readers must cast each one to the type its key is
        /// expected to hold.
        /// </summary>
        public Dictionary<EventKeys, object> Events { get; set; }

        public XdOnePlusDeviceEvent()
        {
            Event = EventType.None;
            Timestamp = DateTimeOffset.UtcNow;
            Events = new Dictionary<EventKeys, object>();
        }
    }
}
