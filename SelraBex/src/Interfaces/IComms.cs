using System;
using System.Collections.Generic;

namespace SelraBex.Interfaces
{
    /// <summary>
    /// Interface for communication to open, close and send and receive data using a serialport
    /// </summary>
    public interface IComms
    {
        bool Open(string port);
        bool Close();
        /// <summary>
        /// Returns false, rather than throwing, when the port is closed or the write fails.
        /// </summary>
        bool Send(List<byte> data);

        List<string> GetComPorts();

        /// <summary>
        /// Raised once per serial receive event with whatever bytes were buffered; a reply can span
        /// several events.
        /// </summary>
        event EventHandler<byte[]>? DataReceived;
    }
}
