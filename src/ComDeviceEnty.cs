/*
 * Holds one serial-port setup (port name, baud rate, data bits, parity mode, stop bits and a type
 * string) in a private struct and exposes each item through a get/set property. The constructor
 * fills every field from its arguments, so all six values are set when the object exists.
 * comUserName and deviceType read and write the same comType field, so they are two names for one
 * value.
 */
using System;

namespace MODBUS_8AI {
    class ComDeviceEnty {

        /// <summary>
        /// 自定义设备站表结构体
        /// </summary>
        struct _SysComRxRegs {
            public string comName; /*串口号*/
            public string chkMode; //校验方式
            public string stopLen; //停止位

            public int buad;  /*波特率                             */
            public int dataLen; /*数据位                             */

            public string comType;
        };
        /// <summary>
        /// Because this is a struct held in a field, not in a property, each setter below changes
        /// the stored copy in place instead of changing a temporary copy.
        /// </summary>
        private _SysComRxRegs gSysComRxRegs = new _SysComRxRegs();

        public ComDeviceEnty(string userName, string comName, int uBaud, int uDataLen, string uChksum, string uStopMode) {
            gSysComRxRegs.buad = 9600;
            gSysComRxRegs.chkMode = "None";
            gSysComRxRegs.comName = "";
            gSysComRxRegs.dataLen = 8;
            gSysComRxRegs.stopLen = "1";

            // userName goes into comType, which comUserName and deviceType both return.
            gSysComRxRegs.comType = userName;
            gSysComRxRegs.comName = comName; //串口号
            gSysComRxRegs.buad = uBaud;
            gSysComRxRegs.dataLen = uDataLen;
            gSysComRxRegs.chkMode = uChksum; //校验方式
            gSysComRxRegs.stopLen = uStopMode; //停止位
        }

        public String comUserName {
            get { return gSysComRxRegs.comType; }
            set {
                gSysComRxRegs.comType = value;
            }
        }

        public String comNumber {
            get { return gSysComRxRegs.comName; }
            set {
                gSysComRxRegs.comName = value;
            }
        }

        public String comChkMode {
            get { return gSysComRxRegs.chkMode; }
            set {
                gSysComRxRegs.chkMode = value;
            }
        }

        public String comStopLen {
            get { return gSysComRxRegs.stopLen; }
            set {
                gSysComRxRegs.stopLen = value;
            }
        }

        public Int32 comBaud {
            get { return gSysComRxRegs.buad; }
            set {
                gSysComRxRegs.buad = value;
            }
        }

        public Int32 comDataLen {
            get { return gSysComRxRegs.dataLen; }
            set {
                gSysComRxRegs.dataLen = value;
            }
        }

        public String deviceType {
            get { return gSysComRxRegs.comType; }
            set {
                gSysComRxRegs.comType = value;
            }
        }
    }
}
