/*
 * Abstracts a byte link: open a named port, send bytes, and receive incoming bytes through
 * DataReceived.
 */
using System;
using System.Collections.Generic;

namespace XdOnePlusComms;

public interface IComms
{
    bool Open(string port);
    bool Close();
    bool Send(List<byte> data);

    List<string> GetComPorts();

    event EventHandler<byte[]> DataReceived;

    string PortName { get; }
}
