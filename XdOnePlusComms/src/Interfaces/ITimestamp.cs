/*
 * Timestamp contract shared by compliance checks and device events, which both extend it.
 */
using System;

namespace XdOnePlusComms.Interfaces;

public interface ITimestamp
{
    DateTimeOffset Timestamp { get; set; }
}
