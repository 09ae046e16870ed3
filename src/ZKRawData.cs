/*
 * Raw records of a ZK terminal: the fixed binary layouts of its data files, mapped onto packed
 * structs by Raw.RawDeserialize, and rows of its device tables, mapped through ZKDataTableAttribute.
 */
using System;
using System.Runtime.InteropServices;

namespace Galderex.Devices.ZK
{
    public static class Raw
    {
        /// <summary>
        /// Copies the first Marshal.SizeOf(type) bytes onto a new instance of the struct type.
        /// </summary>
        public static object RawDeserialize(byte[] rawData, Type type)
        {
            int size = Marshal.SizeOf(type);
            if (rawData.Length < size)
                throw new ArgumentException($"{type.Name} needs {size} bytes, got {rawData.Length}.", nameof(rawData));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(rawData, 0, buffer, size);
                return Marshal.PtrToStructure(buffer, type);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }

    /// <summary>
    /// A 72-byte record of the user data file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SSR_User
    {
        public ushort PIN;
        public byte Privilege;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Password;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] Name;
        public uint Card;
        public byte Group;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] TimeZones;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] UserId;
    }

    /// <summary>
    /// A 332-byte record of the message file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SSR_SMS
    {
        public byte Tag;
        public ushort ID;
        public ushort ValidMinutes;
        public ushort Reserved;
        public uint StartTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 321)]
        public byte[] Content;
    }

    /// <summary>
    /// A 608-byte record of the version 9 fingerprint template file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RawFpTemplate9
    {
        public ushort Size;
        public ushort PIN;
        public byte FingerID;
        public byte Valid;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 602)]
        public byte[] Template;
    }

    /// <summary>
    /// One fingerprint template from the template file; InternalId is the user's InternalId.
    /// </summary>
    public class RawFpTemplate10
    {
        public int InternalId { get; set; }
        public int Index { get; set; }
        public int Valid { get; set; }
        public string Template { get; set; }
    }

    /// <summary>
    /// Names the device table column a property is read from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ZKDataTableAttribute : Attribute
    {
        public ZKDataTableAttribute(string columnName)
        {
            ColumnName = columnName;
        }

        public string ColumnName { get; }
    }

    /// <summary>
    /// A row of the Pers_Biotemplate table.
    /// </summary>
    public class RawBioTemplate
    {
        [ZKDataTable("Pin")]
        public string UserId { get; set; }
        [ZKDataTable("Valid")]
        public bool Valid { get; set; }
        [ZKDataTable("Duress")]
        public bool Duress { get; set; }
        [ZKDataTable("MajorVer")]
        public string MajorVersion { get; set; }
        [ZKDataTable("MinorVer")]
        public string MinorVersion { get; set; }
        [ZKDataTable("Format")]
        public int Format { get; set; }
        [ZKDataTable("No")]
        public int TemplateNo { get; set; }
        [ZKDataTable("Index")]
        public int TemplateIndex { get; set; }
        [ZKDataTable("Tmp")]
        public string Template { get; set; }
    }
}
