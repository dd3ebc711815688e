/*
 * Builds and parses Modbus RTU and Modbus TCP frames for the one slave address held in deviceAddr.
 * The make* methods pack a function code, register address, count and data into a byte array; RTU
 * frames get the address in front and a CRC at the end, and TCP frames get a 7-byte header in
 * front and no CRC. The small wrappers set the value bytes for single and multiple coil and
 * register writes, then call the general builders. The decode methods check incoming bytes against
 * deviceAddr: the int-returning ones only classify a reply, while the void ones also unpack read
 * data and raise mMDRTU_EventCallback or mMDTCP_EventCallback with the function code, the payload
 * and its length.
 */
using System;
using System.Windows.Forms;

namespace MODBUS_8AI {
    class VelnefenModbusLib {
        /// <summary>
        /// Written as the first byte of every RTU frame and as the unit id of every TCP frame, and
        /// compared with the address byte of each reply, so changing it through setSlaveAddr also
        /// changes which replies are accepted.
        /// </summary>
        private byte deviceAddr; //设备地址
        /// <summary>
        /// Used as the TCP transaction number; the builder reads it but does not change it, so
        /// frames carry the value given to the constructor.
        /// </summary>
        private UInt16 packageNum; //tcp协议是用的数据包编号

        /// <summary>
        /// cmd is the function code of the reply; msg holds unpacked bits or raw register bytes, or
        /// is null with len 0 for write acknowledgements.
        /// </summary>
        public delegate void MDTCP_EventHandler(Byte cmd, Byte[] msg, Int32 len);
        /// <summary>
        /// 设置回调函数
        /// </summary>
        public event MDTCP_EventHandler mMDTCP_EventCallback;

        public delegate void MDRTU_EventHandler(Byte cmd, Byte[] msg, Int32 len);
        /// <summary>
        /// 设置回调函数
        /// </summary>
        public event MDRTU_EventHandler mMDRTU_EventCallback;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="tempAddr">设备地址</param>
        /// <param name="tempNum">数据包编号</param>
        public VelnefenModbusLib(Byte tempAddr, UInt16 tempNum)
        {
            deviceAddr = tempAddr; //初始化设备地址
            packageNum = tempNum;  //初始化数据包的编号
        }
        /// <summary>
        /// 设置設备地址
        /// </summary>
        /// <param name="value"></param>
        public void setSlaveAddr(byte value)
        {
            deviceAddr = value;
        }

        /// <summary>
        /// 生成 modbus rtu 协议 数据包
        /// </summary>
        /// <param name="cmdTe">modbus指令</param>
        /// <param name="addrTe">寄存器编号</param>
        /// <param name="lenTe">数据长度</param>
        /// <param name="msgBuf">数据包</param>
        /// <param name="msgLen">数据长度</param>
        /// <returns>生成的数据包</returns>
        public byte[] makeModbusRtu_Packaget(int cmdTe, int addrTe, int lenTe, byte[] msgBuf, int msgLen)
        {
            // Fixed 300-byte scratch area; a frame whose address, PDU and CRC exceed 300 bytes
            // throws IndexOutOfRangeException.
            byte[] buffer = new byte[300];//新建数组
            UInt16 bufferPtr = 0; //索引号
            buffer[bufferPtr++] = deviceAddr; //设置设备地址

            // A code that matches no case writes nothing here, so the frame is only the address
            // byte followed by the CRC.
            switch (cmdTe)
            {
                case 0x01:
                case 0x02:
                case 0x03:
                case 0x04:
                // 40 and 41 are decimal (0x28 and 0x29), unlike the hex codes beside them.
                case 40://ATCA命令
                case 0x42://ATCA命令
                    //组建数据包
                    buffer[bufferPtr++] = (byte)(cmdTe & 0xff);
                    buffer[bufferPtr++] = (byte)((addrTe >> 8) & 0xff);
                    buffer[bufferPtr++] = (byte)((addrTe >> 0) & 0xff);
                    buffer[bufferPtr++] = (byte)((lenTe >> 8) & 0xff);
                    buffer[bufferPtr++] = (byte)((lenTe >> 0) & 0xff);
                    break;

                case 0x05:
                case 0x06:
                case 41://ATCA命令
                case 0x41://ATCA命令
                    //组建数据包
                    buffer[bufferPtr++] = (byte)(cmdTe & 0xff);
                    buffer[bufferPtr++] = (byte)((addrTe >> 8) & 0xff);
                    buffer[bufferPtr++] = (byte)((addrTe >> 0) & 0xff);
                    // The two value bytes are appended only when msgLen is 1; the 05 and 06
                    // wrappers always pass 1 with a 2-byte msgBuf.
                    if (msgLen == 1) //组建数据包
                    {
                        buffer[bufferPtr++] = msgBuf[0];
                        buffer[bufferPtr++] = msgBuf[1];
                    }
                    break;

                case 0x0F:
                case 0x43://ATCA命令
                    //组建数据包
                    buffer[bufferPtr++] = (byte)(cmdTe & 0xff);
                    buffer[bufferPtr++] = (byte)((addrTe >> 8) & 0xff);
                    buffer[bufferPtr++] = (byte)((addrTe >> 0) & 0xff);
                    buffer[bufferPtr++] = (byte)((lenTe >> 8) & 0xff);
                    buffer[bufferPtr++] = (byte)((lenTe >> 0) & 0xff);
                    // For 0x0F msgLen counts bytes: it becomes the byte-count field and that many
                    // bytes of msgBuf are copied.
                    buffer[bufferPtr++] = (byte)msgLen;
                    for (int i = 0; i < msgLen; i++)
                        buffer[bufferPtr++] = msgBuf[i];
                    break;

                case 0x10:
                case 0x33://ATCA命令
                    //组建数据包
                    buffer[bufferPtr++] = (byte)(cmdTe & 0xff);
                    buffer[bufferPtr++] = (byte)((addrTe >> 8) & 0xff);
                    buffer[bufferPtr++] = (byte)((addrTe >> 0) & 0xff);
                    buffer[bufferPtr++] = (byte)((lenTe >> 8) & 0xff);
                    buffer[bufferPtr++] = (byte)((lenTe >> 0) & 0xff);
                    // For 0x10 msgLen counts 16-bit registers: msgLen 2 gives byte count 4 and
                    // copies msgBuf[0..3], so msgBuf must hold at least 2*msgLen bytes.
                    buffer[bufferPtr++] = (byte)((msgLen << 1) & (0xff));
                    for (int i = 0; i < (msgLen << 1); i++)
                        buffer[bufferPtr++] = msgBuf[i];

                    break;
            }

            //获取校验码
            int crc = MY_DataChange.CRCCalc(buffer, bufferPtr);
            // The check value covers everything from the address byte onward and is stored low
            // byte first: 0x1234 is appended as 0x34, 0x12.
            buffer[bufferPtr++] = (byte)((crc >> 0) & 0xff);
            buffer[bufferPtr++] = (byte)((crc >> 8) & 0xff);

            //新建数组
            byte[] tempBuf = new byte[bufferPtr];
            //拷贝数据
            Array.Copy(buffer, tempBuf, bufferPtr);
            //返回生成的数组
            return (tempBuf);
        }

        /// <summary>
        /// 生成 modbus rtu 写单个线圈协议 数据包
        /// </summary>
        /// <param name="addrTe">要写入的地址</param>
        /// <param name="onoff">开关值</param>
        /// <returns>生成的数据包</returns>
        public byte[] makeModbusRTU_05_Packaget(int addrTe, bool onoff)
        {
            byte[] sendTxdBytes;
            //动态分配数据数组
            byte[] msgBuf = new byte[2];

            //写单个线圈功能码转换
            if (onoff)
            {
                // ON is sent as 0xFF00 and OFF as 0x0000 in the value field.
                msgBuf[0] = 0xFF;
                msgBuf[1] = 0x00;
            }
            else
            {
                msgBuf[0] = 0x00;
                msgBuf[1] = 0x00;
            }

            //数据打包
            sendTxdBytes = makeModbusRtu_Packaget(0x05, addrTe, 1, msgBuf, 1);

            //返回数组
            return (sendTxdBytes);
        }

        /// <summary>
        /// 生成 modbus rtu 写单个寄存器协议 数据包
        /// </summary>
        /// <param name="addrTe">设备寄存器的地址</param>
        /// <param name="valueRe">要写入的数据</param>
        /// <returns>生成的数组</returns>
        public byte[] makeModbuRTU_06_Packaget(int addrTe, short valueRe)
        {
            //动态分配内存
            byte[] msgBuf = new byte[2];
            //设置数组
            msgBuf[0] = (byte)((valueRe >> 8) & 0xff);
            msgBuf[1] = (byte)((valueRe >> 0) & 0xff);
            //数据打包
            byte[] sendTxdBytes = makeModbusRtu_Packaget(0x06, addrTe, 1, msgBuf, 1);
            //返回生成的数据
            return (sendTxdBytes);
        }

        /// <summary>
        ///生成 modbus rtu 写多个线圈协议 数据包
        /// </summary>
        /// <param name="addrTe">要写入的地址</param>
        /// <param name="len">长度</param>
        /// <param name="msgBuf">数据包</param>
        /// <returns>生成的数据包</returns>
        public byte[] makeModbusRTU_0F_Packaget(int addrTe, int len, byte[] msgBuf)
        {
            //数据打包
            byte[] sendTxdBytes = makeModbusRtu_Packaget(0x0F, addrTe, len, msgBuf, msgBuf.Length);
            //返回数组
            return (sendTxdBytes);
        }

        /// <summary>
        /// 生成 modbus rtu 写多个寄存器协议 数据包
        /// </summary>
        /// <param name="addrTe">设备寄存器的地址</param>
        /// <param name="len">写入数据的长度</param>
        /// <param name="msgBuf">数据包</param>
        /// <returns>生成的数据包</returns>
        public byte[] makeModbusRTU_16_Packaget(int addrTe, int len, byte[] msgBuf)
        {
            //数据打包
            byte[] sendTxdBytes = makeModbusRtu_Packaget(0x10, addrTe, len, msgBuf, len);
            //返回数组
            return (sendTxdBytes);
        }
        /// <summary>
        /// 生成 modbustcp 协议 数据包
        /// </summary>
        /// <param name="cmdTe">modbus指令</param>
        /// <param name="addrTe">寄存器编号</param>
        /// <param name="lenTe">数据长度</param>
        /// <param name="msgBuf">数据包</param>
        /// <param name="msgLen">数据长度</param>
        /// <returns>生成的数据包</returns>
        public byte[] makeModbusTcp_Packaget(int cmdTe, int addrTe, int lenTe, byte[] msgBuf, int msgLen)
        {
            //新建临时队列
            byte[] buffer = new byte[300];
            //设置数组索引为0
            UInt16 bufferPtr = 0;

            // The PDU is written from offset 7 so that the 7-byte header can be filled afterwards
            // once the PDU length is known; bufferPtr counts only PDU bytes.
            switch (cmdTe)
            {
                case 0x01:
                case 0x02:
                case 0x03:
                case 0x04:
                // This switch has cases for 40, 41, 0x0F, 0x10 and 0x33 but none for 0x41, 0x42 or
                // 0x43, so those codes produce a header with an empty PDU.
                case 40:
                    //组建tcp协议数据报
                    buffer[bufferPtr++ + 7] = (byte)(cmdTe & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((addrTe >> 8) & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((addrTe >> 0) & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((lenTe >> 8) & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((lenTe >> 0) & 0xff);
                    break;
                case 0x05:
                case 0x06:
                case 41:
                    //组建tcp协议数据报
                    buffer[bufferPtr++ + 7] = (byte)(cmdTe & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((addrTe >> 8) & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((addrTe >> 0) & 0xff);
                    if (msgLen == 1)
                    {
                        buffer[bufferPtr++ + 7] = msgBuf[0];
                        buffer[bufferPtr++ + 7] = msgBuf[1];
                    }
                    break;

                case 0x0F:
                    //组建tcp协议数据报
                    buffer[bufferPtr++ + 7] = (byte)(cmdTe & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((addrTe >> 8) & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((addrTe >> 0) & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((lenTe >> 8) & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((lenTe >> 0) & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)msgLen;
                    for (int i = 0; i < msgLen; i++)
                        buffer[bufferPtr++ + 7] = msgBuf[i];
                    break;

                case 0x10:
                case 0x33:
                    //组建tcp协议数据报
                    buffer[bufferPtr++ + 7] = (byte)(cmdTe & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((addrTe >> 8) & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((addrTe >> 0) & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((lenTe >> 8) & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((lenTe >> 0) & 0xff);
                    buffer[bufferPtr++ + 7] = (byte)((msgLen << 1) & (0xff));
                    for (int i = 0; i < (msgLen << 1); i++)
                        buffer[bufferPtr++ + 7] = msgBuf[i];
                    break;
            }
            //组建tcp协议数据报
            buffer[0] = (byte)((packageNum >> 8) & 0xff); //包编号前半段
            buffer[1] = (byte)((packageNum >> 0) & 0xff); //包编号后半段

            buffer[2] = 0x00; //tcp协议固定为 0x0000
            buffer[3] = 0x00; //tcp协议固定为 0x0000

            // The length field counts the unit id byte plus the PDU: a 5-byte read request gives
            // 6, i.e. 0x00 0x06.
            buffer[4] = (byte)(((bufferPtr + 1) >> 8) & 0xff);
            buffer[5] = (byte)(((bufferPtr + 1) >> 0) & 0xff);

            buffer[6] = deviceAddr; //设置设备 modbus地址

            // Adds the header, so a read request is 7 + 5 = 12 bytes in total.
            bufferPtr += 7;
            //新建临时数组
            byte[] tempBuf = new byte[bufferPtr];
            //拷贝数据
            Array.Copy(buffer, tempBuf, bufferPtr);
            //返回临时数组
            return (tempBuf);
        }
        /// <summary>
        /// 生成 modbus tcp 写单个线圈协议 数据包
        /// </summary>
        /// <param name="addrTe">要写入的地址</param>
        /// <param name="onoff">开关值</param>
        /// <returns>生成的数据包</returns>
        public byte[] makeModbusTcp_05_Packaget(int addrTe, bool onoff)
        {
            //生成数组
            byte[] sendTxdBytes; //设备需要发送的数组
            byte[] msgBuf = new byte[2];////需要写如的数组

            if (onoff)
            {
                // Same ON/OFF encoding as the RTU coil write: 0xFF00 or 0x0000.
                msgBuf[0] = 0xFF;  //需要写入值
                msgBuf[1] = 0x00;  //需要写入值
            }
            else
            {
                msgBuf[0] = 0x00;  //需要写入值
                msgBuf[1] = 0x00;  //需要写入值
            }
            //获取数据包
            sendTxdBytes = makeModbusTcp_Packaget(0x05, addrTe, 1, msgBuf, 1);

            return (sendTxdBytes);
        }
        /// <summary>
        /// 生成 modbus tcp 写单个寄存器协议 数据包
        /// </summary>
        /// <param name="addrTe">设备寄存器的地址</param>
        /// <param name="valueRe">要写入的数据</param>
        /// <returns>生成的数据包</returns>
        public byte[] makeModbusTcp_06_Packaget(int addrTe, short valueRe)
        {
            //生成数组
            byte[] msgBuf = new byte[2];
            //设置要写入的数组
            msgBuf[0] = (byte)((valueRe >> 8) & 0xff);
            // Value bytes are big-endian, high byte in msgBuf[0].
            msgBuf[1] = (byte)((valueRe >> 0) & 0xff);
            //生成modbus tcp数据包
            byte[] sendTxdBytes = makeModbusTcp_Packaget(0x06, addrTe, 1, msgBuf, 1);

            return (sendTxdBytes);
        }
        /// <summary>
        ///生成 modbus tcp 写多个线圈协议 数据包
        /// </summary>
        /// <param name="addrTe">设备寄存器的地址</param>
        /// <param name="len">需要写入的数据长度</param>
        /// <param name="msgBuf">需要写入的数据包</param>
        /// <returns>生成的数据包</returns>
        public byte[] makeModbusTcp_0F_Packaget(int addrTe, int len, byte[] msgBuf)
        {
            //modbus tcp数据包
            byte[] sendTxdBytes = makeModbusTcp_Packaget(0x0F, addrTe, len, msgBuf, msgBuf.Length);

            // msgBuf.Length is passed as msgLen, so every byte of msgBuf is sent and becomes the
            // byte-count field.
            return (sendTxdBytes);
        }

        /// <summary>
        /// 生成 modbus tcp 写多个寄存器协议 数据包
        /// </summary>
        /// <param name="addrTe">设备寄存器的地址</param>
        /// <param name="len">需要写入的数据长度</param>
        /// <param name="msgBuf">需要写入的数据包</param>
        /// <returns>生成的数据包</returns>
        public byte[] makeModbusTcp_16_Packaget(int addrTe, int len, byte[] msgBuf)
        {
            //modbus tcp数据包
            byte[] sendTxdBytes = makeModbusTcp_Packaget(0x10, addrTe, len, msgBuf, len);

            // len is passed as msgLen and counts registers, so 2*len bytes of msgBuf are sent.
            return (sendTxdBytes);
        }
        /// <summary>
        /// 解析 modbus rtu 协议
        /// </summary>
        /// <param name="addrTe">设备地址</param>
        /// <param name="msgBuf">数据包</param>
        /// <param name="msgLen">数据包长度</param>
        public int decodeModbusRtuMsg(int addrTe, byte[] msgBuf, int msgLen)
        {
            // Return codes: 0 ok, 1 wrong address or fewer than 4 bytes, 2 exception reply, 3 CRC
            // mismatch, 4 unexpected function code.
            //协议头不对
            if ((deviceAddr != msgBuf[0]) || (msgLen < 4))
                return (1);
            //协议错误
            if (msgBuf[1] > 0x80)
                return (2);
            //Crc校验错误
            int crc = MY_DataChange.CRCCalc(msgBuf, msgLen - 2);
            //rtu协议的crc 最后的高 8 位是前低8位 crc
            int recvCrc = msgBuf[msgLen - 1];//取出前8位
            // The received check bytes are read with the later byte as the high half: trailing
            // bytes 0x34, 0x12 give 0x1234, matching the order the RTU builder writes.
            recvCrc <<= 8; //在前面补 8位 0 高8位
            recvCrc += msgBuf[msgLen - 2]; //获取后八位
            if (crc != recvCrc)
                return (3);
            //读取数据
            if (msgBuf[1] > 0x04)
            {
                // Above 0x04 only 0x41, 0x42 and 0x43 pass, so replies to 0x05, 0x06, 0x0F, 0x10
                // and to code 40 all return 4 here.
                if ((msgBuf[1] != 0x41) && (msgBuf[1] != 0x42) && (msgBuf[1] != 0x43))
                    return (4);
            }
            // The frame's address, check bytes and function code passed; the data bytes are not
            // looked at.
            return (0);
        }

        /// <summary>
        /// 解析 modbustcp 协议 数据包
        /// </summary>
        /// <param name="addrTe">解析地址</param>
        /// <param name="msgBuf">数据包</param>
        /// <param name="msgLen">数据长度</param>
        /// <returns>判断结果</returns>
        public int decodeModbusTcpMsg(int addrTe, byte[] msgBuf, int msgLen)
        {

            // Here msgBuf[0] is compared with the address, so the caller passes bytes starting at
            // the unit id rather than the whole TCP frame; no check value exists in TCP, so none
            // is verified.
            if ((deviceAddr != msgBuf[0]) || (msgLen < 3)) //协议头不对
                return (1);
            if (msgBuf[1] > 0x80)
                return (2);
            // Code 40 is accepted before the range check below, which would otherwise return 4 for
            // it.
            if (msgBuf[1] == 40)
                return (0);
            //读取数据
            if (msgBuf[1] > 0x04)
                return (4);
            // Only function codes 0x01 to 0x04 and 40 reach here.
            return (0);
        }
        /// <summary>
        /// 数据处理 modbus tcp 协议 数据包
        /// </summary>
        /// <param name="msgBuf">数据包</param>
        /// <param name="msgLen">数据长度</param>
        public void decodeModbusTcpMsg(byte[] msgBuf, int msgLen)
        {

            // Expects a whole TCP frame: unit id at index 6, function code at 7, byte count at 8,
            // data from 9. Frames for another address are ignored without any callback.
            if ((deviceAddr != msgBuf[6]) || (msgLen < 8)) //同样直接return
                return;

            // No subscriber check is made before the callbacks, so mMDTCP_EventCallback must have
            // a handler before a matching reply is decoded.
            switch (msgBuf[7])
            {
                case 0x01:
                case 0x02:
                    int bitByteCount = msgBuf[8];
                    // Rebuilds the header length field from bytes 4 and 5, big-endian.
                    int bitHeaderLen = msgBuf[4];
                    bitHeaderLen = (bitHeaderLen << 8) + msgBuf[5];
                    // The header length must equal unit id + function code + byte count + data,
                    // i.e. 3 + byte count; a mismatch drops the frame.
                    if (bitHeaderLen != (3 + bitByteCount)) return;
                    if (msgLen < (9 + bitByteCount)) return;

                    // Every bit of every data byte is unpacked, so reading 10 coils gives 2 bytes
                    // and 16 entries, and the padding bits come along.
                    int bitCount = bitByteCount * 8;
                    //动态分配内存
                    byte[] bitReadBuf = new byte[bitCount];
                    //临时队列索引
                    int bitIndex = 0;
                    //读取数据
                    for (int i = 0; i < bitByteCount; i++)
                    {
                        //临时操作值
                        int bitMask = 1;
                        //temp移位操作
                        UInt32 tempIO = msgBuf[9 + i];
                        //临时数组分配
                        for (int j = 0; j < 8; j++)
                        {
                            // Bits are taken lowest first: data byte 0x05 becomes 1, 0, 1, 0, 0,
                            // 0, 0, 0.
                            if ((bitMask & tempIO) > 0)//与或处理
                                bitReadBuf[bitIndex++] = 1;
                            else
                                bitReadBuf[bitIndex++] = 0;
                            bitMask <<= 1;	//移位操作
                        }
                    }
                    if (msgBuf[7] == 0x01)
                        mMDTCP_EventCallback(1, bitReadBuf, bitCount);
                    else
                        mMDTCP_EventCallback(2, bitReadBuf, bitCount);
                    break;
                case 0x03:
                case 0x04:
                case 40:
                    // Register replies are passed on as raw bytes, two per register and high byte
                    // first as received; reading 2 registers gives byte count 4, header length 7
                    // and a frame of at least 13 bytes.
                    int regByteCount = msgBuf[8];
                    int regHeaderLen = msgBuf[4];
                    regHeaderLen = (regHeaderLen << 8) + msgBuf[5];
                    if (regHeaderLen != (3 + regByteCount)) return;
                    if (msgLen < (9 + regByteCount)) return;
                    
                    //动态分配内存
                    byte[] regReadBuf = new byte[regByteCount];
                    //读取数据
                    for (int i = 0; i < regByteCount; i++)
                    {
                        regReadBuf[i] = msgBuf[9 + i];
                    }
                    if (msgBuf[7] == 0x03) mMDTCP_EventCallback(3, regReadBuf, regByteCount);
                    else if (msgBuf[7] == 0x04) mMDTCP_EventCallback(4, regReadBuf, regByteCount);
                    else if (msgBuf[7] == 40) mMDTCP_EventCallback(40, regReadBuf, regByteCount);
                    break;
                case 0x05:
                case 0x0F:
                    // Write acknowledgements carry no payload; only the function code is reported.
                    mMDTCP_EventCallback(msgBuf[7], null, 0);
                    break;
                case 0x06:
                    mMDTCP_EventCallback(msgBuf[7], null, 0);
                    break;
                case 0x10:
                    mMDTCP_EventCallback(msgBuf[7], null, 0);
                    break;
                case 41:
                    mMDTCP_EventCallback(msgBuf[7], null, 0);
                    break;
                case 0x33:
                    mMDTCP_EventCallback(msgBuf[7], null, 0);
                    break;
                // Exception replies, whose codes are above 0x80, and any other codes fall here and
                // raise no callback.
                default:
                    break;
            }
        }
        /// <summary>
        /// modbus rtu协议 数据转换处理
        /// </summary>
        /// <param name="msgBuf">数据包</param>
        /// <param name="msgLen">数据长度</param>
        public void decodeModbusRTUMsg(byte[] msgBuf, int msgLen)
        {

            // The RTU frame starts with the address; a full reply needs at least address, function
            // code, one data byte and two check bytes.
            if ((deviceAddr != msgBuf[0]) || (msgLen < 6))
            {
                // When the first byte is 41, the callback is still raised with 41 and no payload,
                // even though the address check failed.
                if (msgBuf[0] == 41) mMDRTU_EventCallback(msgBuf[0], null, 0);
                return;
            }
            // Same check value and byte order as decodeModbusRtuMsg; a mismatch drops the frame
            // without a callback.
            int crc = MY_DataChange.CRCCalc(msgBuf, msgLen - 2);
            //rtu协议的crc 最后的高 8 位是前低8位 crc
            int recvCrc = msgBuf[msgLen - 1];//取出前8位
            recvCrc <<= 8; //在前面补 8位 0 高8位
            recvCrc += msgBuf[msgLen - 2]; //获取后八位
            if (crc != recvCrc)//校验码CRC值比较
                return;
            // Function code sits at index 1 and the byte count at index 2, with data from index 3.
            switch (msgBuf[1])
            {
                case 0x01:
                case 0x02:
                    int bitByteCount = msgBuf[2];
                    // The data must end before the two check bytes: a read of 4 bytes needs 3 + 4
                    // = 7 bytes plus 2, so at least 9 in total.
                    if ((3 + bitByteCount) > (msgLen - 2)) return;
                    int bitCount = bitByteCount * 8;
                    //新建数组
                    byte[] bitReadBuf = new byte[bitCount];
                    //索引处理
                    int bitIndex = 0;
                    // Bits are unpacked lowest first, eight per byte, the same way as in the TCP
                    // decoder.
                    for (int i = 0; i < bitByteCount; i++)
                    {
                        int bitMask = 1;			//临时操作值
                        UInt32 tempIO = msgBuf[3 + i];	//temp移位操作
                        //数据数组分配
                        for (int j = 0; j < 8; j++)
                        {
                            if ((bitMask & tempIO) > 0)
                                bitReadBuf[bitIndex++] = 1;
                            else
                                bitReadBuf[bitIndex++] = 0;
                            bitMask <<= 1;	//移位操作
                        }
                    }
                    if (msgBuf[1] == 0x01)
                        mMDRTU_EventCallback(1, bitReadBuf, bitCount);
                    else
                        mMDRTU_EventCallback(2, bitReadBuf, bitCount);
                    break;
                case 0x03:
                case 0x04:
                case 40:	//ATCA命令
                    int regByteCount = msgBuf[2];
                    // A 0x03 reply with byte count 4 in a 9-byte frame passes, since 3 + 4 equals
                    // 9 - 2.
                    if ((3 + regByteCount) > (msgLen - 2)) return;
                    //数据数组分配
                    byte[] regReadBuf = new byte[regByteCount];
                    for (int i = 0; i < regByteCount; i++)
                    {
                        regReadBuf[i] = msgBuf[3 + i];
                    }
                    if (msgBuf[1] == 0x03) mMDRTU_EventCallback(3, regReadBuf, regByteCount);
                    else if (msgBuf[1] == 0x04) mMDRTU_EventCallback(4, regReadBuf, regByteCount);
                    else if (msgBuf[1] == 40) mMDRTU_EventCallback(40, regReadBuf, regByteCount);
                    break;
                // 41 is reported here through mMDRTU_EventCallback, as with the other write
                // acknowledgements.
                case 0x05:
                case 0x0F:
                case 41:	//ATCA命令
                    mMDRTU_EventCallback(msgBuf[1], null, 0);
                    break;
                case 0x06:
                    mMDRTU_EventCallback(msgBuf[1], null, 0);
                    break;
                case 0x10:
                    mMDRTU_EventCallback(msgBuf[1], null, 0);
                    break;
                case 0x33:
                    mMDRTU_EventCallback(msgBuf[1], null, 0);
                    break;
                // Exception and unrecognised codes produce no callback.
                default:
                    break;
            }
        }
    }
}
