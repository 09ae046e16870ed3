/*
 * The exceptions device operations throw. Code is the library's error code (an enum value cast to
 * int); DeviceErrorCode is the code the device itself reported, 0 when none was read.
 */
using System;

namespace Galderex.Devices
{
    public enum ConnectionErrorCode
    {
        Serial485NotSupported = 1,
        UnableToSetTimeZone = 2
    }

    public class DeviceException : Exception
    {
        public DeviceException(int code, string message) : base(message)
        {
            Code = code;
        }

        public DeviceException(int code, int deviceErrorCode, string message) : base(message)
        {
            Code = code;
            DeviceErrorCode = deviceErrorCode;
        }

        public DeviceException(int code, string message, Exception inner) : base(message, inner)
        {
            Code = code;
        }

        public int Code { get; }
        public int DeviceErrorCode { get; }
    }

    public class DeviceConnectionException : DeviceException
    {
        public DeviceConnectionException(int code, string message) : base(code, message)
        {
        }
    }
}
