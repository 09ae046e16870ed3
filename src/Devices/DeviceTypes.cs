/*
 * Small types shared by device classes: the IDevice marker, the IP address mode and a pair of
 * date-times.
 */
using System;

namespace Galderex.Devices
{
    /// <summary>
    /// Marks a class that drives a device; it declares no members.
    /// </summary>
    public interface IDevice
    {
    }

    public enum IpType
    {
        Unknow,
        Static,
        Dynamic
    }

    public class DateTimePair
    {
        public DateTimePair(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; }
        public DateTime End { get; }
    }
}
