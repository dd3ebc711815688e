/*
 * Checks the frame builders, the reply checker and the event-raising decoders byte for byte
 * against hex strings. Each test gets a new instance, which xUnit creates per test, so the event
 * list starts empty. Handlers from the constructor turn every raised event into a text line, and
 * tests compare those lines. The Bytes and Hex helpers convert between the space-separated hex
 * used in the cases and byte arrays.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace MODBUS_8AI {
    /// <summary>
    /// Requests, reply checks and decoding of VelnefenModbusLib, the port settings of
    /// ComDeviceEnty, and the refusals.
    /// Frames follow the Modbus specification's examples for device 0x11.
    /// </summary>
    public class VelnefenModbusLibTests {
        /// <summary>
        /// Slave 0x11 and frame number 1, so RTU frames start 11 and TCP frames start 00 01.
        /// </summary>
        private readonly VelnefenModbusLib modbus = new VelnefenModbusLib(0x11, 0x0001);
        private readonly List<string> events = new List<string>();

        /// <summary>
        /// A line reads "RTU &lt;function&gt;: &lt;hex&gt; /&lt;length&gt;", with "null" when the
        /// event passes no array.
        /// </summary>
        public VelnefenModbusLibTests()
        {
            modbus.mMDRTU_EventCallback += (cmd, msg, len) => events.Add("RTU " + cmd + ": " + (msg == null ? "null" : Hex(msg)) + " /" + len);
            modbus.mMDTCP_EventCallback += (cmd, msg, len) => events.Add("TCP " + cmd + ": " + (msg == null ? "null" : Hex(msg)) + " /" + len);
        }

        [Fact]
        public void RtuRequestsEndWithCrcLowByteFirst()
        {
            Assert.Equal("11 03 00 6B 00 03 76 87", Hex(modbus.makeModbusRtu_Packaget(0x03, 0x6B, 3, null, 0)));
            // Coil on writes FF 00 and off writes 00 00; only the value and the CRC differ.
            Assert.Equal("11 05 00 AC FF 00 4E 8B", Hex(modbus.makeModbusRTU_05_Packaget(0xAC, true)));
            Assert.Equal("11 05 00 AC 00 00 0F 7B", Hex(modbus.makeModbusRTU_05_Packaget(0xAC, false)));
            Assert.Equal("11 06 00 01 00 03 9A 9B", Hex(modbus.makeModbuRTU_06_Packaget(1, 3)));
            // Ten coils from 0x13 need two bytes, so byte count 02 precedes the bits CD 01.
            Assert.Equal("11 0F 00 13 00 0A 02 CD 01 BF 0B", Hex(modbus.makeModbusRTU_0F_Packaget(0x13, 10, Bytes("CD 01"))));
            Assert.Equal("11 10 00 01 00 02 04 00 0A 01 02 C6 F0", Hex(modbus.makeModbusRTU_16_Packaget(1, 2, Bytes("00 0A 01 02"))));
        }

        [Fact]
        public void TcpRequestsCarryFrameNumberLengthAndUnitId()
        {
            // Length 6 counts unit, function, two address bytes and two quantity bytes; RTU CRC
            // bytes are absent.
            Assert.Equal("00 01 00 00 00 06 11 03 00 6B 00 03", Hex(modbus.makeModbusTcp_Packaget(0x03, 0x6B, 3, null, 0)));
            Assert.Equal("00 01 00 00 00 06 11 05 00 AC FF 00", Hex(modbus.makeModbusTcp_05_Packaget(0xAC, true)));
            Assert.Equal("00 01 00 00 00 06 11 06 00 01 00 03", Hex(modbus.makeModbusTcp_06_Packaget(1, 3)));
            // Length 9 = unit 1 + function 1 + address 2 + quantity 2 + count 1 + data 2.
            Assert.Equal("00 01 00 00 00 09 11 0F 00 13 00 0A 02 CD 01", Hex(modbus.makeModbusTcp_0F_Packaget(0x13, 10, Bytes("CD 01"))));
            Assert.Equal("00 01 00 00 00 0B 11 10 00 01 00 02 04 00 0A 01 02", Hex(modbus.makeModbusTcp_16_Packaget(1, 2, Bytes("00 0A 01 02"))));
        }

        /// <summary>
        /// Codes: 0 valid, 1 for another address and for a three-byte frame, 2 for the 0x83
        /// exception reply, 3 for the CRC altered in its last byte, 4 for the function 06 echo.
        /// </summary>
        [Theory]
        [InlineData("11 03 06 02 2B 00 00 00 64 C8 BA", 0)]
        [InlineData("11 42 02 00 01 AC 7B", 0)]
        [InlineData("12 03 02 00 07 7C 45", 1)]
        [InlineData("11 03 00", 1)]
        [InlineData("11 83 02 C1 34", 2)]
        [InlineData("11 03 06 02 2B 00 00 00 64 C8 BB", 3)]
        [InlineData("11 06 00 01 00 03 9A 9B", 4)]
        public void RtuReplyCheckReturnsItsCode(string reply, int code)
        {
            byte[] msg = Bytes(reply);
            Assert.Equal(code, modbus.decodeModbusRtuMsg(0x11, msg, msg.Length));
        }

        /// <summary>
        /// TCP inputs start at the unit id, without header or CRC; a two-byte frame also returns 1.
        /// </summary>
        [Theory]
        [InlineData("11 03 06 02 2B 00 00 00 64", 0)]
        [InlineData("11 28 02 00 07", 0)]
        [InlineData("12 03 02 00 07", 1)]
        [InlineData("11 03", 1)]
        [InlineData("11 83 02", 2)]
        [InlineData("11 06 00 01 00 03", 4)]
        public void TcpReplyCheckReturnsItsCode(string reply, int code)
        {
            byte[] msg = Bytes(reply);
            Assert.Equal(code, modbus.decodeModbusTcpMsg(0x11, msg, msg.Length));
        }

        /// <summary>
        /// Coil bytes expand to one byte per bit, low bit first: CD is 11001101, giving 01 00 01 01
        /// 00 00 01 01, and three bytes give 24.
        /// </summary>
        [Fact]
        public void RtuRepliesReachTheEvent()
        {
            Decode("11 01 03 CD 6B 05 40 12");
            Decode("11 03 06 02 2B 00 00 00 64 C8 BA");
            Decode("11 06 00 01 00 03 9A 9B");
            Assert.Equal(new[] {
                "RTU 1: 01 00 01 01 00 00 01 01 01 01 00 01 00 01 01 00 01 00 01 00 00 00 00 00 /24",
                "RTU 3: 02 2B 00 00 00 64 /6",
                "RTU 6: null /0" }, events);
        }

        /// <summary>
        /// The third reply declares 8 data bytes but carries only 6.
        /// </summary>
        [Fact]
        public void RtuRepliesWithBrokenCrcOtherAddressOrShortDataRaiseNothing()
        {
            Decode("11 03 06 02 2B 00 00 00 64 C8 BB");
            Decode("12 03 02 00 07 7C 45");
            Decode("11 03 08 02 2B 00 00 00 64 27 7A");
            Assert.Empty(events);
        }

        [Fact]
        public void TcpRepliesReachTheEvent()
        {
            DecodeTcp("00 01 00 00 00 06 11 01 03 CD 6B 05");
            DecodeTcp("00 01 00 00 00 09 11 03 06 02 2B 00 00 00 64");
            DecodeTcp("00 01 00 00 00 06 11 06 00 01 00 03");
            Assert.Equal(new[] {
                "TCP 1: 01 00 01 01 00 00 01 01 01 01 00 01 00 01 01 00 01 00 01 00 00 00 00 00 /24",
                "TCP 3: 02 2B 00 00 00 64 /6",
                "TCP 6: null /0" }, events);
        }

        [Fact]
        public void TcpRepliesWithWrongLengthOtherAddressOrShortDataRaiseNothing()
        {
            // Length 08 while 9 bytes follow the header; the next frame is from unit 0x12, and the
            // last has 7 bytes after a length of 9 and 4 data bytes after a count of 6.
            DecodeTcp("00 01 00 00 00 08 11 03 06 02 2B 00 00 00 64");
            DecodeTcp("00 01 00 00 00 05 12 03 02 00 07");
            DecodeTcp("00 01 00 00 00 09 11 03 06 02 2B 00 00");
            Assert.Empty(events);
        }

        [Fact]
        public void AnotherSlaveAddressIsUsedAndTheOldOneRefused()
        {
            // The new address changes the RTU CRC to 76 B4, and a check with 0x11 passed in still
            // returns 1 for a reply from 0x11.
            modbus.setSlaveAddr(0x12);
            Assert.Equal("12 03 00 6B 00 03 76 B4", Hex(modbus.makeModbusRtu_Packaget(0x03, 0x6B, 3, null, 0)));
            Assert.Equal("00 01 00 00 00 06 12 03 00 6B 00 03", Hex(modbus.makeModbusTcp_Packaget(0x03, 0x6B, 3, null, 0)));
            byte[] old = Bytes("11 03 06 02 2B 00 00 00 64 C8 BA");
            Assert.Equal(1, modbus.decodeModbusRtuMsg(0x11, old, old.Length));
            Decode("11 03 06 02 2B 00 00 00 64 C8 BA");
            Decode("12 03 02 00 07 7C 45");
            Assert.Equal(new[] { "RTU 3: 00 07 /2" }, events);
        }

        [Fact]
        public void ComDeviceEntyHoldsOnePortAndOneLabel()
        {
            ComDeviceEnty port = new ComDeviceEnty("8AI", "COM3", 19200, 8, "Even", "2");
            Assert.Equal(new object[] { "8AI", "COM3", 19200, 8, "Even", "2" },
                new object[] { port.deviceType, port.comNumber, port.comBaud, port.comDataLen, port.comChkMode, port.comStopLen });
            // deviceType and comUserName read the same value after the set.
            port.deviceType = "4-20mA";
            Assert.Equal("4-20mA", port.comUserName);
        }

        private void Decode(string reply)
        {
            byte[] msg = Bytes(reply);
            modbus.decodeModbusRTUMsg(msg, msg.Length);
        }

        private void DecodeTcp(string reply)
        {
            byte[] msg = Bytes(reply);
            modbus.decodeModbusTcpMsg(msg, msg.Length);
        }

        private static byte[] Bytes(string hex)
        {
            // Splits on single spaces, so the case strings need exactly one space between bytes.
            return Array.ConvertAll(hex.Split(' '), b => Convert.ToByte(b, 16));
        }

        private static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", " ");
        }
    }
}
