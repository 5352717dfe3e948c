using Microsoft.Extensions.Logging;
using System.IO.Ports;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace XdOnePlusComms
{
    /// <summary>
    /// Handles serial communication with the XD instrument, including port discovery and data transmission.
    /// </summary>
    public sealed class SerialComms : IComms, IDisposable
    {
        #region Fields & Props

        /// <summary>
        /// Fixed link settings applied on every Open: 115200 baud, 8 data bits, no parity, one stop
        /// bit, no handshake.
        /// </summary>
        private const int BaudRate = 115200;
        private const int DataBits = 8;
        /// <summary>
        /// Compared as four-character text against the four characters after "VID_" and "PID_" in a
        /// WMI DeviceID, so these must stay exactly four characters.
        /// </summary>
        private const string UsbVid = "0483";
        private const string UsbPid = "5740";

        /// <summary>
        /// Not readonly because Port_DataReceived reassigns it to the event sender; the same
        /// instance is reused across Open and Close calls.
        /// </summary>
        private SerialPort _serialPort;
        private readonly ILogger<SerialComms> _logger;

        /// <summary>
        /// Gets the name of the currently connected serial port.
        /// </summary>
        public string PortName => _serialPort.PortName;

        #endregion
        #region Events

        /// <summary>
        /// Occurs when data is received from the serial port.
        /// </summary>
        public event EventHandler<byte[]>? DataReceived;

        /// <summary>
        /// Raises the DataReceived event.
        /// </summary>
        /// <param name="eventArgs">The received byte data.</param>
        private void RaiseDataReceived(byte[] eventArgs)
        {
            DataReceived?.Invoke(this, eventArgs);
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialComms"/> class.
        /// </summary>
        /// <param name="logger">The logger instance for this class.</param>
        public SerialComms(ILogger<SerialComms> logger)
        {
            _logger = logger;
            // Created without a port name, so the first log line reports the SerialPort default
            // name, not a real device.
            _serialPort = new SerialPort();
            // Subscribed once here; later Open calls reuse this instance, so the handler is never
            // attached twice.
            _serialPort.DataReceived += Port_DataReceived;
            
            _logger.LogInformation("SerialComms created: {Port}", _serialPort.PortName);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Closes the currently open serial port.
        /// </summary>
        /// <returns>True if the port was closed successfully; otherwise, false.</returns>
        public bool Close()
        {
            try
            {
                // Closing a port that is not open does not throw, so this returns true even when
                // nothing was open.
                _serialPort.Close();
                _logger.LogInformation("{PortName} has been closed", _serialPort.PortName);
                return true;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception,  "SerialComms.Close");
                return false;
            }
        }

        /// <summary>
        /// Retrieves a list of available COM ports based on the operating system.
        /// </summary>
        /// <returns>A list of port names.</returns>
        public List<string> GetComPorts()
        {
            try
            {
                // Any platform other than Windows takes the macOS/Linux path, which only keeps
                // "/dev/cu.usbmodem" and "/dev/ttyACM" names.
                return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? GetWindowsComPorts() : GetMacComPorts();
            }
            catch (Exception exception)
            {
                _logger.LogError(exception,  "SerialComms.GetComPorts");
                return new List<string>();
            }
        }

        /// <summary>
        /// Opens a serial connection to the specified port.
        /// </summary>
        /// <param name="port">The port name (e.g., COM3).</param>
        /// <returns>True if successfully opened; otherwise, false.</returns>
        public bool Open(string port)
        {
            try
            {
                // Only names that the OS currently lists are accepted; a null or empty name, or an
                // unplugged device, returns false before the open port is touched.
                if (string.IsNullOrEmpty(port) || !SerialPort.GetPortNames().Any(x => x == port))
                {
                    _logger.LogError("{Port} does not exist", port);
                    return false;
                }

                // The current port is closed first because SerialPort refuses to change PortName
                // while open.
                _serialPort.Close();
                _serialPort.PortName = port;
                _serialPort.BaudRate = BaudRate;
                _serialPort.Parity = Parity.None;
                _serialPort.DataBits = DataBits;
                _serialPort.StopBits = StopBits.One;
                _serialPort.Handshake = Handshake.None;
                // Timeouts are in milliseconds: a Write that blocks for one second throws and Send
                // returns false.
                _serialPort.WriteTimeout = 1000;
                _serialPort.ReadTimeout = 1000;

                _logger.LogInformation("Trying to open {Port}", port);
                _serialPort.Open();
                _logger.LogInformation("{Port} has been opened", port);
                return true;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "SerialComms.Open");
                // Leaves the port closed after any failure, so IsOpen is false and Send will
                // refuse to write.
                _serialPort.Close();
                return false;
            }
        }

        /// <summary>
        /// Sends a list of bytes over the serial port.
        /// </summary>
        /// <param name="data">The byte data to send.</param>
        /// <returns>True if sent successfully; otherwise, false.</returns>
        public bool Send(List<byte> data)
        {
            try
            {
                // Returns false without throwing when the port is closed, so callers must check
                // the result.
                if (_serialPort.IsOpen)
                {
                    var transmittedBytes = data.ToArray();
                    _serialPort.Write(transmittedBytes, 0, transmittedBytes.Length);
                    
                    // Logged only after Write returns, so a timed-out write produces an error
                    // entry and no TX line.
                    _logger.LogInformation("TX: {PortName} {Data}", _serialPort.PortName, BitConverter.ToString(transmittedBytes));
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception,  "SerialComms.Send");
                return false;
            }
        }

        #endregion
        #region Event Handlers

        /// <summary>
        /// Handles the DataReceived event of the serial port.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event data.</param>
        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(sender);

                // Points the field at the instance that raised the event; with the one
                // subscription made in the constructor, this is the same port.
                _serialPort = (SerialPort)sender;
                // Reads only what is buffered now; a device reply may arrive split over several
                // events, and each piece is raised on its own.
                var receivedBytes = new byte[_serialPort.BytesToRead];
                _serialPort.Read(receivedBytes, 0, receivedBytes.Length);

                _logger.LogInformation("RX: {PortName} {Rx}", _serialPort.PortName, BitConverter.ToString(receivedBytes));
                // Runs on the SerialPort event thread, not the caller's thread; exceptions from
                // subscribers are caught and logged below.
                RaiseDataReceived(receivedBytes);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "SerialComms.Port_DataReceived");
            }
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Discovers available serial ports on macOS/Linux.
        /// </summary>
        /// <returns>A list of potential serial ports.</returns>
        private List<string> GetMacComPorts()
        {
            var comPorts = new List<string>();
            try
            {
                comPorts.AddRange(SerialPort.GetPortNames().Where(comPort => comPort.StartsWith("/dev/cu.usbmodem") || comPort.StartsWith("/dev/ttyACM")));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception,  "SerialComms.GetMacComPorts");
            }

            return comPorts;
        }

        /// <summary>
        /// Discovers available serial ports on Windows using WMI.
        /// </summary>
        /// <returns>A list of identified Windows COM ports.</returns>
        [SupportedOSPlatform("windows")]
        private List<string> GetWindowsComPorts()
        {
            try
            {
                var managementObjects = FindPortsUsingWmiService();

                if (managementObjects is null)
                {
                    // A null result means the WMI query itself failed, so every port the OS
                    // reports is returned without VID/PID filtering.
                    return SerialPort.GetPortNames().ToList();
                }

                var comPorts = new List<string>();
                foreach (var managementObject in managementObjects)
                {
                    var devIdObj = managementObject["DeviceID"];
                    var descriptionObj = managementObject["Description"];
                    
                    if (devIdObj is not null && descriptionObj is not null)
                    {
                        var deviceID = devIdObj.ToString();
                        // LastIndexOf returns -1 when the marker is missing; Substring then reads
                        // from index 3, and a DeviceID shorter than seven characters throws, which
                        // ends the whole scan through the catch below.
                        var vidLoc = deviceID.LastIndexOf("VID_");
                        var pidLoc = deviceID.LastIndexOf("PID_");

                        if (deviceID is not null)
                        {
                            var vid = deviceID.Substring(vidLoc + 4, 4);
                            var pid = deviceID.Substring(pidLoc + 4, 4);

                            if (pid is not null && vid is not null && pid == UsbPid && vid == UsbVid)
                            {
                                // A matching device whose Name has no "(COMn)" part adds an empty
                                // string to the list.
                                comPorts.Add(ParseComName(managementObject));
                            }
                        }
                    }
                }

                return comPorts;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception,  "SerialComms.GetWindowsComPorts");
                // On any exception during the scan, all OS ports are returned, including devices
                // that are not the instrument.
                return SerialPort.GetPortNames().ToList();
            }
        }

        /// <summary>
        /// Uses WMI to search for PNP entities representing serial ports.
        /// </summary>
        /// <returns>A list of relevant management objects.</returns>
        [SupportedOSPlatform("windows")]
        private List<ManagementObject>? FindPortsUsingWmiService()
        {
            try
            {
                // Lists every Plug and Play device, not only serial ports; filtering by VID and
                // PID happens in the caller.
                var objectSearcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity");

                return objectSearcher is not null ? objectSearcher.Get().Cast<ManagementObject>().ToList() : null;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception,  "SerialComms.FindPorts");
                return null;
            }
        }

        /// <summary>
        /// Parses the COM port name from the management object's Name property.
        /// </summary>
        /// <param name="managementObject">The WMI object to parse.</param>
        /// <returns>The extracted COM port name.</returns>
        [SupportedOSPlatform("windows")]
        private string ParseComName(ManagementObject managementObject)
        {
            try
            {
                var name = managementObject["Name"].ToString();
                if (name is not null)
                {
                    // Uses the last bracket pair, so "USB Serial Device (COM5)" yields "COM5".
                    var openBracketIndex = name.LastIndexOf("(");
                    var closeBracketIndex = name.LastIndexOf(")");

                    return (openBracketIndex != -1 && closeBracketIndex != -1) ? name.Substring(openBracketIndex + 1, closeBracketIndex - openBracketIndex - 1) : string.Empty;
                }
                return string.Empty;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception,  "SerialComms.ParseComName");
                return string.Empty;
            }
        }

        #endregion

        #region IDisposable
        public void Dispose()
        {
            // After Dispose the same instance cannot be reopened; a new SerialComms is needed.
            _serialPort.Dispose();
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
