namespace MODBUS_8AI {
    /// <summary>
    /// Data conversion helpers for the Modbus frames.
    /// </summary>
    class MY_DataChange {
        /// <summary>
        /// Modbus RTU CRC-16 (start 0xFFFF, reflected polynomial 0xA001)
        /// </summary>
        /// <param name="data">数据包</param>
        /// <param name="len">参与校验的字节数</param>
        /// <returns>CRC, sent low byte first</returns>
        public static int CRCCalc(byte[] data, int len)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x0001) != 0)
                        crc = (crc >> 1) ^ 0xA001;
                    else
                        crc >>= 1;
                }
            }
            return (crc);
        }
    }
}
