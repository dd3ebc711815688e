/*
 * Builds Modbus RTU and TCP request frames for device 1 and prints them as hex, then feeds
 * hand-made replies to the library. Replies that pass the checks are printed by the two event
 * handlers registered first. An RTU reply is decoded a second time after its last CRC byte is
 * flipped. The last lines build a serial-port description and print its settings.
 */
using System;

namespace MODBUS_8AI {
    /// <summary>
    /// The library's example: frames for device 1, replies decoded through the two events.
    /// </summary>
    class Program {
        static void Main()
        {
            VelnefenModbusLib modbus = new VelnefenModbusLib(1, 1); //设备地址 1, 数据包编号 1
            // Each handler prints the function code, the data length and the decoded bytes, or
            // "none" when the event carries a null array, as the tests show for a function 06
            // echo.
            modbus.mMDRTU_EventCallback += (cmd, msg, len) => Show("RTU event", cmd, msg, len);
            modbus.mMDTCP_EventCallback += (cmd, msg, len) => Show("TCP event", cmd, msg, len);

            //生成数据包: read 10 holding registers from 0, write 3 to register 1
            Console.WriteLine("RTU read 03:  " + Hex(modbus.makeModbusRtu_Packaget(0x03, 0, 10, null, 0)));
            // The same read as a TCP frame: a header whose first two bytes are the frame number 1
            // from the constructor, no CRC.
            Console.WriteLine("TCP read 03:  " + Hex(modbus.makeModbusTcp_Packaget(0x03, 0, 10, null, 0)));
            Console.WriteLine("RTU write 06: " + Hex(modbus.makeModbuRTU_06_Packaget(1, 3)));

            //解析应答: two registers, 0x000A and 0x0102
            byte[] rtuReply = { 0x01, 0x03, 0x04, 0x00, 0x0A, 0x01, 0x02, 0x5A, 0x60 };
            // decodeModbusRtuMsg only returns a check code, with 0 for a valid reply;
            // decodeModbusRTUMsg, with different case, decodes the reply and raises the RTU event.
            Console.WriteLine("RTU reply " + Hex(rtuReply) + " check: " + modbus.decodeModbusRtuMsg(1, rtuReply, rtuReply.Length));
            modbus.decodeModbusRTUMsg(rtuReply, rtuReply.Length);
            // Header 00 01 00 00 00 07: frame number 1, protocol 0, then length 7 = unit 1 +
            // function 1 + byte count 1 + four data bytes.
            byte[] tcpReply = { 0x00, 0x01, 0x00, 0x00, 0x00, 0x07, 0x01, 0x03, 0x04, 0x00, 0x0A, 0x01, 0x02 };
            modbus.decodeModbusTcpMsg(tcpReply, tcpReply.Length);

            //CRC 错误: refused, no event
            rtuReply[8] ^= 0xFF;
            // The line above inverted the second CRC byte, so the check reports 3 and the decode
            // below raises no event.
            Console.WriteLine("RTU reply " + Hex(rtuReply) + " check: " + modbus.decodeModbusRtuMsg(1, rtuReply, rtuReply.Length) + " (3 = CRC mismatch)");
            modbus.decodeModbusRTUMsg(rtuReply, rtuReply.Length);

            // Arguments in order: label, port name, baud, data bits, parity text, stop-bit text.
            ComDeviceEnty port = new ComDeviceEnty("8AI", "COM1", 9600, 8, "None", "1");
            Console.WriteLine("Port: " + port.deviceType + " " + port.comNumber + " " + port.comBaud + " " + port.comDataLen + " " + port.comChkMode + " " + port.comStopLen);
        }

        static void Show(string name, byte cmd, byte[] msg, int len)
        {
            Console.WriteLine(name + ": function " + cmd + ", " + len + " bytes: " + (msg == null ? "none" : Hex(msg)));
        }

        /// <summary>
        /// "01-03-04" becomes "01 03 04", the form used in every printed frame.
        /// </summary>
        static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", " ");
        }
    }
}
