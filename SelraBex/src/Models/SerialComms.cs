using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using SelraBex.Interfaces;

namespace SelraBex.Models
{
    /// <summary>
    /// Class that lets you open, close, send and receive serial data
    /// </summary>
    public class SerialComms : IComms
    {
        /// <summary>
        /// DataReceived eventhandler
        /// </summary>
        public event EventHandler<byte[]>? DataReceived;

        // serialport object
        private SerialPort serialPort;

        // logger
        private readonly ILogger<SerialComms> _logger;

        /// <summary>
        /// One SerialPort instance is reused across Open calls, so the DataReceived handler is
        /// attached only once.
        /// </summary>
        public SerialComms(ILogger<SerialComms> logger)
        {
            _logger = logger;
            // All port settings stay at the SerialPort defaults; only PortName is set later.
            this.serialPort = new()
            {
            };
            // Received data arrives on a thread-pool thread, so DataReceived subscribers run off
            // the caller's thread.
            this.serialPort.DataReceived += Port_DataReceived;
        }

        /// <summary>
        /// Raises data received event
        /// </summary>
        /// <param name="eventArgs">byte[]</param>
        private void RaiseDataReceived(byte[] eventArgs)
        {
            DataReceived?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Closes the serialport connection
        /// </summary>
        /// <returns>bool</returns>
        public bool Close()
        {
            try
            {
                // Close on a port that is already closed does not throw, so this returns true in
                // that case too.
                this.serialPort.Close();
                this._logger.LogInformation("{SerialPort} has been closed", this.serialPort.PortName);
                return true;
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(Close));
                return false;
            }
        }

        /// <summary>
        /// Gets a list of comports to open the serialport on
        /// </summary>
        /// <returns>List of strings</returns>
        public List<string> GetComPorts()
        {
            try
            {
                // On macOS only /dev/tty.usbmodem* devices are listed, since GetPortNames there
                // does not return the USB serial devices wanted.
                if (OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst())
                {
                    List<string> ports = [];
                    DirectoryInfo dir = new("/dev");

                    foreach (FileInfo file in dir.GetFiles())
                    {
                        if (file.Name.StartsWith("tty.usbmodem"))
                        {
                            ports.Add("/dev/" + file.Name);
                        }
                    }

                    return ports;
                }

                // On other platforms the framework's list is used as is; it can contain duplicates
                // and is not sorted.
                return SerialPort.GetPortNames().ToList();
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(GetComPorts));
                // Failure gives an empty list, not an exception.
                return [];
            }
        }

        /// <summary>
        /// Opens the serialport connection
        /// </summary>
        /// <param name="port">string</param>
        /// <returns>bool</returns>
        public bool Open(string port)
        {
            try
            {
                if (string.IsNullOrEmpty(port))
                {
                    return false;
                }

                // The previous port is closed before PortName changes, because PortName cannot be
                // set while the port is open.
                this.serialPort.Close();

                this.serialPort.PortName = port;
                this._logger.LogInformation("{Port} trying to open", port);

                this.serialPort.Open();
                this._logger.LogInformation("{Port} has been opened", port);

                return true;
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(Open));
                // On failure the port is left closed, so a later Open starts from a known state.
                serialPort.Close();
                return false;
            }
        }

        /// <summary>
        /// Sends a List of bytes
        /// </summary>
        /// <param name="data">List of byte</param>
        /// <returns>bool</returns>
        public bool Send(List<byte> data)
        {
            try
            {
                // Writing to a closed port returns false without logging; only exceptions are
                // logged.
                if (this.serialPort.IsOpen)
                {
                    // Write blocks until the bytes are handed to the driver, or throws on timeout,
                    // which is caught and turns into false.
                    this.serialPort.Write(data.ToArray(), 0, data.Count);
                    this._logger.LogInformation("TX: {PortName} {Data}", this.serialPort.PortName, BitConverter.ToString(data.ToArray()));
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(Send));
                return false;
            }
        }

        /// <summary>
        /// Handles the receive event of the serial port connection
        /// Reads everything that is in the serial buffer and raises the dataReceived event
        /// The received data is sent via a byte array
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">SerialDataReceivedEventArg</param>
        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // sender is the same instance created in the constructor, so this assignment does
                // not change which port is used.
                this.serialPort = (SerialPort)sender;
                // Only bytes already buffered are read, so one device reply can arrive split
                // across several events; subscribers must put frames back together.
                var bytes = new byte[this.serialPort.BytesToRead];

                // reads the incomming serial data into a buffer with length of the serial buffer
                this.serialPort.Read(bytes, 0, bytes.Length);

                // sends the buffer to any subscibers
                this.RaiseDataReceived(bytes);
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "{Method}", nameof(Port_DataReceived));
            }
        }
    }
}
