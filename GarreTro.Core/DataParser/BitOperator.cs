/*
 * Sets, clears and tests single bits of a byte, with bit 0 the least significant; the sensor
 * packing and unpacking code goes through these.
 */
namespace GarreTro.Core.DataParser
{
    public class BitOperator
    {
        public static byte SetBit(byte b, int bit, bool value)
        {
            if (value)
                return (byte)(b | (1 << bit));
            else
                return (byte)(b & ~(1 << bit));
        }
        public static bool GetBit(byte b, int bitNumber)
        {
            return (b & (1 << bitNumber)) != 0;
        }
    }
}
