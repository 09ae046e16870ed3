/*
 * Identifies a ZK terminal's model and generation from its serial number, by a table of serial
 * number prefixes.
 */
using System;
using System.Collections.Generic;

namespace Galderex.Devices.ZK
{
    public class ZKDeviceModelInfo
    {
        public ZKDeviceModelInfo(ZKDeviceModel deviceModel, ZKDeviceGeneration deviceGeneration)
        {
            DeviceModel = deviceModel;
            DeviceGeneration = deviceGeneration;
        }

        public ZKDeviceModel DeviceModel { get; }
        public ZKDeviceGeneration DeviceGeneration { get; }
    }

    public static class ZKDeviceModelDictionary
    {
        private static readonly Dictionary<string, ZKDeviceModelInfo> _Models = new Dictionary<string, ZKDeviceModelInfo>
        {
            { "US10C", new ZKDeviceModelInfo(ZKDeviceModel.US10C, ZKDeviceGeneration.ZKTechnologyOld) },
            { "IF800", new ZKDeviceModelInfo(ZKDeviceModel.iFace800, ZKDeviceGeneration.ZKTechnologyNew) },
            { "MF900", new ZKDeviceModelInfo(ZKDeviceModel.mFace900, ZKDeviceGeneration.Galderex) },
            { "F300", new ZKDeviceModelInfo(ZKDeviceModel.F300, ZKDeviceGeneration.ZKTechnologyNew) },
            { "MP500", new ZKDeviceModelInfo(ZKDeviceModel.mPalm500, ZKDeviceGeneration.Galderex) },
        };

        private static readonly ZKDeviceModelInfo _Unknown = new ZKDeviceModelInfo(ZKDeviceModel.ZKDevice, ZKDeviceGeneration.Unknown);

        /// <summary>
        /// The entry of the longest prefix the serial number starts with (case-sensitive); a null
        /// or unmatched serial number gives ZKDevice with generation Unknown.
        /// </summary>
        public static ZKDeviceModelInfo GetDeviceModel(string serialNumber)
        {
            if (serialNumber == null)
                return _Unknown;
            string bestPrefix = null;
            foreach (string prefix in _Models.Keys)
            {
                if (serialNumber.StartsWith(prefix, StringComparison.Ordinal)
                    && (bestPrefix == null || prefix.Length > bestPrefix.Length))
                    bestPrefix = prefix;
            }
            return bestPrefix == null ? _Unknown : _Models[bestPrefix];
        }
    }
}
