/*
 * Builds three-byte sensor readings in the same bit layout that SensorDataParser.ParseSensorData
 * decodes, so test readings can be run through the real parser. ConstructSensorData puts the
 * configuration in bits 7–6 of byte 0 and the alarm state in bits 5–3. It then fills the value
 * fields: for a gateway, a big-endian 16-bit value in bytes 1–2; otherwise a 9-bit current value
 * and a 10-bit average spread across all three bytes.
 */
using GarreTro.Core.DataParser;
using GarreTro.Core.SensorContract;

namespace GarreTro.Core.Debug
{
    public class SensorMockData
    {
        /// <summary>
        /// A config or state outside the listed cases leaves its bits at zero, so config 4 reads
        /// back like config 0 and state 5 sets no alarm bit. Example: config 1, state 0,
        /// sensorValue 300 and twa 500 give {0x43, 0xE9, 0x2C}, which the parser turns into a
        /// current value of 3.0 and an average of 5000.
        /// </summary>
        public static byte[] ConstructSensorData(int config, int state, int sensorValue, int twa)
        {
            byte[] bytes = new byte[3];

            if (config == 0)
            {
                bytes[0] = BitOperator.SetBit(bytes[0], 7, false);
                bytes[0] = BitOperator.SetBit(bytes[0], 6, false);
            }
            if (config == 1)
            {
                bytes[0] = BitOperator.SetBit(bytes[0], 7, false);
                bytes[0] = BitOperator.SetBit(bytes[0], 6, true);
            }
            if (config == 2)
            {
                bytes[0] = BitOperator.SetBit(bytes[0], 7, true);
                bytes[0] = BitOperator.SetBit(bytes[0], 6, false);
            }
            if (config == 3)
            {
                bytes[0] = BitOperator.SetBit(bytes[0], 7, true);
                bytes[0] = BitOperator.SetBit(bytes[0], 6, true);
            }
            
            
            if (state == 0) // NORMAL
            {
                bytes[0] = BitOperator.SetBit(bytes[0], 5, false);
                bytes[0] = BitOperator.SetBit(bytes[0], 4, false);
                bytes[0] = BitOperator.SetBit(bytes[0], 3, false);
            }
            if (state == 1) // PRE
            {
                bytes[0] = BitOperator.SetBit(bytes[0], 5, false);
                bytes[0] = BitOperator.SetBit(bytes[0], 4, true);
                bytes[0] = BitOperator.SetBit(bytes[0], 3, false);
            }
            if (state == 2) // HIGH
            {
                bytes[0] = BitOperator.SetBit(bytes[0], 5, true);
                bytes[0] = BitOperator.SetBit(bytes[0], 4, false);
                bytes[0] = BitOperator.SetBit(bytes[0], 3, false);
            }
            if (state == 3) // TWA
            {
                bytes[0] = BitOperator.SetBit(bytes[0], 5, false);
                bytes[0] = BitOperator.SetBit(bytes[0], 4, false);
                bytes[0] = BitOperator.SetBit(bytes[0], 3, true);
            }
            if (state == 4) // SENSOR LOST
            {
                bytes[0] = BitOperator.SetBit(bytes[0], 5, false);
                bytes[0] = BitOperator.SetBit(bytes[0], 4, false);
                bytes[0] = BitOperator.SetBit(bytes[0], 3, false);
            }

            // The parser reads a gateway value only when the low nibble of byte 0 is exactly 0x1,
            // and this block sets it to that. Clearing bit 3 here also removes any TWA alarm bit
            // set above. The value is written high byte first, so 1500 gives bytes[1]=0x05 and
            // bytes[2]=0xDC.
            if (config == 2) // GATEWAY SENSOR
            {
                bytes[0] = BitOperator.SetBit(bytes[0], 0, true);
                bytes[0] = BitOperator.SetBit(bytes[0], 1, false);
                bytes[0] = BitOperator.SetBit(bytes[0], 2, false);
                bytes[0] = BitOperator.SetBit(bytes[0], 3, false);

                bytes[2] = (byte)(sensorValue & 0xFF);
                bytes[1] = (byte)(sensorValue >> 8);
            }
            else
            {             

                // TWA
                for (int i = 0; i < 9; ++i)
                {
                    // Bits 0–7 of sensorValue go to byte 2 and bit 8 goes to bit 0 of byte 1, so
                    // only the low nine bits survive and the value is effectively taken modulo
                    // 512.
                    if (i < 8)
                    {
                        bytes[2] = BitOperator.SetBit(bytes[2], i, BitOperator.GetBit((byte)sensorValue, i));
                    }
                    else
                    {
                        int checkValue = (sensorValue >> 8) & 0xFF;
                        bytes[1] = BitOperator.SetBit(bytes[1], 0, BitOperator.GetBit((byte)checkValue, i - 8));
                    }
                }

                // Average 
                // 10 BITS
                for (int i = 0; i < 10; i++)
                {
                    // Average bits 0–6 fill bits 1–7 of byte 1, just above the current value's top
                    // bit. Bits 7–9 go to bits 0–2 of byte 0, just below the alarm bits, so twa is
                    // kept modulo 1024.
                    if (i < 7)
                    {
                        bytes[1] = BitOperator.SetBit(bytes[1], 1+i, BitOperator.GetBit((byte)twa, i));
                    }
                    else if (i < 8)
                    {
                        bytes[0] = BitOperator.SetBit(bytes[0], i-7, BitOperator.GetBit((byte)twa, i));
                    }
                    else
                    {
                        int checkValue = (twa >> 8) & 0xFF;
                        bytes[0] = BitOperator.SetBit(bytes[0], i-7, BitOperator.GetBit((byte)checkValue, i - 8));
                    }
                }
            }            

            return bytes;
        }
    }
}
