/*
 * Defines three card format kinds, numbered one to three.
 */
namespace Galderex.Devices.ZK.CardFormat
{
    public enum ZKCardFormatType
    {
        Output = 0x1,
        Internal = 0x2,
        External = 0x3
    }
}
