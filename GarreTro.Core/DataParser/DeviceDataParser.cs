/*
 * Splits a device frame into up to eight three-byte sensor slots and decodes each one with a
 * SensorDataParser that scales values. Only slots with a configuration are collected into a
 * ModbusData. When the two-byte manufacturer prefix is included, it must be 0x77 0x00, or an
 * ArgumentException is thrown before any slot is read.
 */
using System;
using System.Collections.Generic;
using GarreTro.Core.SensorContract;

namespace GarreTro.Core.DataParser
{
    public class DeviceDataParser
    {
        public ModbusData ParseData(byte[] bytedata, int offset, bool includeManufacturer)
        {
            ModbusData data = new ModbusData();

            SensorDataParser parser = new SensorDataParser(true);

            List<byte[]> sensorDataList = new List<byte[]>();

            int index = offset;
            if(includeManufacturer == true)
            {
                byte[] ManufacturerBytes = new byte[2];
                ManufacturerBytes[0] = bytedata[offset];
                ManufacturerBytes[1] = bytedata[offset+1];

                if(ManufacturerBytes[0] != 0x77 || ManufacturerBytes[1] != 0x00)
                {
                    throw new ArgumentException("Not correct manufacturer ID");
                }

                index += 2;
            }
            
            // A slot is read only while its three bytes are inside the array, so a shorter frame
            // yields fewer slots; with the prefix, 26 bytes from offset 0 fill all eight.
            for (int i = 0; i < 8; i++)
            {
                byte[] bytes = new byte[3];

                if(index + 2 < bytedata.Length)
                {
                    bytes[0] = bytedata[index++];
                    bytes[1] = bytedata[index++];
                    bytes[2] = bytedata[index++];
                    
                    sensorDataList.Add(bytes);
                }
                
            }

            data.DeviceData = new List<DeviceReadData>();

            for (int i = 0; i < sensorDataList.Count; i++)
            {
                DeviceReadData deviceData = parser.ParseSensorData(sensorDataList[i]);
                // Slot is set before filtering, so it keeps the slot's position in the frame even
                // when earlier slots are dropped. Time is the local clock at the moment of
                // parsing.
                deviceData.Slot = i;                
                if(deviceData.SensorConfig != SensorConfiguration.NoSensor)
                {
                    deviceData.Time = DateTime.Now;
                    data.DeviceData.Add(deviceData);
                }
            }

            return data;
        }
      
    }
}
