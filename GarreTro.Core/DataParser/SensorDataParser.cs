/*
 * Decodes one three-byte sensor reading into a DeviceReadData. The top two bits of byte 0 select
 * the configuration and bits 5–3 the alarm. The remaining bits hold either a big-endian gateway
 * value or, for a CO2 sensor, a 9-bit current value and a 10-bit average spread over all three
 * bytes. The balanceValues flag chosen at construction decides whether raw counts are scaled.
 */
using System;
using GarreTro.Core.SensorContract;

namespace GarreTro.Core.DataParser
{
    public class SensorDataParser
    {
        /// <summary>
        /// When true, gateway values are divided by 1000, CO2 current values by 100 and averages
        /// multiplied by 10; when false, the raw integers are stored.
        /// </summary>
        private bool balanceValues;
        public SensorDataParser(bool balanceValues = true)
        {
            this.balanceValues = balanceValues;
        }

        public DeviceReadData ParseSensorData(byte[] bytedata)
        {
            DeviceReadData data = new DeviceReadData();

            // Bits 7 and 6 combine into a 0–3 code with bit 7 as the high bit. Code 0 matches no
            // branch and leaves SensorConfig unassigned.
            byte configCode = 0;
            configCode = BitOperator.SetBit(configCode, 0, BitOperator.GetBit(bytedata[0], 6));
            configCode = BitOperator.SetBit(configCode, 1, BitOperator.GetBit(bytedata[0], 7));

            if(configCode == 1)
            {
                data.SensorConfig = SensorConfiguration.CO2Sensor;
            }
            else if(configCode == 2)
            {
                data.SensorConfig = SensorConfiguration.GatewaySensor;
            }
            else if(configCode == 3)
            {
                data.SensorConfig = SensorConfiguration.Lost; //SensorLost
            }
            

            // The checks run from bit 5 down, so when several alarm bits are set the highest wins:
            // High over Pre over TWA. With none set, AlarmState stays unassigned.
            if (BitOperator.GetBit(bytedata[0], 5))
            {
                data.AlarmState = AlarmState.High;
            }
            else if (BitOperator.GetBit(bytedata[0], 4))
            {
                data.AlarmState = AlarmState.Pre;
            }
            else if (BitOperator.GetBit(bytedata[0], 3))
            {
                data.AlarmState = AlarmState.TWA;
            }

            if (data.SensorConfig == SensorConfiguration.GatewaySensor)
            {
                // A value is read only when the low nibble of byte 0 is exactly 0x1, so a gateway
                // byte with bit 3 (TWA) also set gets no SensorValue.
                if ((bytedata[0] & 0xF) == 0x01)
                {
                    int sensorValue = 0;

                    byte[] SensorValueBytes = new byte[2];
                    SensorValueBytes[0] = bytedata[1];
                    SensorValueBytes[1] = bytedata[2];
                    // Bytes 1–2 arrive high byte first, so they are reversed on a little-endian
                    // host before ToInt16. For example, 0x05, 0xDC gives 1500, stored as 1.5 when
                    // scaling; values above 0x7FFF come out negative.
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(SensorValueBytes);

                    sensorValue = BitConverter.ToInt16(SensorValueBytes, 0);
                    data.SensorValue = balanceValues ? sensorValue / 1000f : sensorValue;
                }
            }
            else if (data.SensorConfig == SensorConfiguration.CO2Sensor)
            {
                // The current value gathers bits 0–7 of byte 2 and bit 0 of byte 1, giving 0–511,
                // which scales to 0–5.11.
                int currentValue = 0;

                // Sensor value t_ppm_v (low byte)
                if (BitOperator.GetBit(bytedata[2], 0))
                {
                    currentValue |= 0x1;
                }
                if (BitOperator.GetBit(bytedata[2], 1))
                {
                    currentValue |= 0x2;
                }
                if (BitOperator.GetBit(bytedata[2], 2))
                {
                    currentValue |= 0x4;
                }
                if (BitOperator.GetBit(bytedata[2], 3))
                {
                    currentValue |= 0x8;
                }
                if (BitOperator.GetBit(bytedata[2], 4))
                {
                    currentValue |= 0x10;
                }
                if (BitOperator.GetBit(bytedata[2], 5))
                {
                    currentValue |= 0x20;
                }
                if (BitOperator.GetBit(bytedata[2], 6))
                {
                    currentValue |= 0x40;
                }
                if (BitOperator.GetBit(bytedata[2], 7))
                {
                    currentValue |= 0x80;
                }
                if (BitOperator.GetBit(bytedata[1], 0))
                {
                    currentValue |= 0x100;
                }

                // The average takes its low seven bits from bits 1–7 of byte 1 and its bits 7–9
                // from bits 0–2 of byte 0, giving 0–1023, which scales to 0–10230. Example: {0x43,
                // 0xE9, 0x2C} gives 300 → 3.0 and 500 → 5000.
                int averageValue = 0;

                // Average ppm t_ave (high byte)
                if (BitOperator.GetBit(bytedata[1], 1))
                {
                    averageValue |= 0x1;
                }
                if (BitOperator.GetBit(bytedata[1], 2))
                {
                    averageValue |= 0x2;
                }
                if (BitOperator.GetBit(bytedata[1], 3))
                {
                    averageValue |= 0x4;
                }
                if (BitOperator.GetBit(bytedata[1], 4))
                {
                    averageValue |= 0x8;
                }
                if (BitOperator.GetBit(bytedata[1], 5))
                {
                    averageValue |= 0x10;
                }
                if (BitOperator.GetBit(bytedata[1], 6))
                {
                    averageValue |= 0x20;
                }
                if (BitOperator.GetBit(bytedata[1], 7))
                {
                    averageValue |= 0x40;
                }
                if (BitOperator.GetBit(bytedata[0], 0))
                {
                    averageValue |= 0x80;
                }
                if (BitOperator.GetBit(bytedata[0], 1))
                {
                    averageValue |= 0x100;
                }
                if (BitOperator.GetBit(bytedata[0], 2))
                {
                    averageValue |= 0x200;
                }
                                
                data.SensorValue = balanceValues ? currentValue / 100f : currentValue;
                data.SensorAverage = balanceValues ? averageValue * 10f : averageValue;
                

            }
            
            return data;
        }        
    }
}
