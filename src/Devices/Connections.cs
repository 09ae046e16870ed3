/*
 * How a device is reached: the IConnection contract and the network and RS-232 connections the
 * library knows, plus the serial baud rates. Callers may implement IConnection themselves.
 */
namespace Galderex.Devices
{
    public enum ConnectionType
    {
        NETWORK,
        SERIAL232,
        SERIAL485
    }

    /// <summary>
    /// Each member's value is the rate itself, so (int)BR9600 is 9600.
    /// </summary>
    public enum BaudRates
    {
        BR9600 = 9600,
        BR19200 = 19200,
        BR38400 = 38400,
        BR57600 = 57600,
        BR115200 = 115200
    }

    public interface IConnection
    {
        ConnectionType TypeOfConnection { get; }

        /// <summary>
        /// The machine number passed to the device with each call.
        /// </summary>
        int DeviceNumber { get; }
    }

    public class NetworkConnection : IConnection
    {
        public ConnectionType TypeOfConnection => ConnectionType.NETWORK;
        /// <summary>
        /// A dotted IPv4 address or a host name.
        /// </summary>
        public string Host { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// The device's communication password.
        /// </summary>
        public int Password { get; set; }
        public int DeviceNumber { get; set; }
    }

    public class Serial232Connection : IConnection
    {
        public ConnectionType TypeOfConnection => ConnectionType.SERIAL232;
        /// <summary>
        /// The COM port number.
        /// </summary>
        public int SerialPort { get; set; }
        public BaudRates BoudRate { get; set; }
        public int DeviceNumber { get; set; }
    }
}
