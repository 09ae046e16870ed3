/*
 * A card number format: one row of the terminal's HID_FORMAT table.
 */
using System;

namespace Galderex.Devices.ZK.CardFormat
{
    public class ZKCardFormat
    {
        public int ID { get; set; }
        public int Bits { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// One character per bit, so its length equals Bits.
        /// </summary>
        public string Format { get; set; }
        public string FirstEven { get; set; }
        public string SecondEven { get; set; }
        public string FirstOdd { get; set; }
        public string SecondOdd { get; set; }
        /// <summary>
        /// A ZKCardFormatType value.
        /// </summary>
        public int Type { get; set; }
        public int Status { get; set; }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Name)
                && Bits > 0
                && Format != null && Format.Length == Bits
                && Enum.IsDefined(typeof(ZKCardFormatType), Type);
        }

        /// <summary>
        /// Tab-separated Key=Value fields in the table's column order, without a line ending.
        /// </summary>
        public string ToDataRowText()
        {
            return $"ID={ID}\tBits={Bits}\tName={Name}\tFormat={Format}\tFirstEven={FirstEven}\tSecondEven={SecondEven}"
                + $"\tFirstOdd={FirstOdd}\tSecondOdd={SecondOdd}\tType={Type}\tStatus={Status}";
        }
    }
}
