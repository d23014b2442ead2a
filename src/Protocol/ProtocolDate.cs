/*
 * Builds fixed-layout command frames for a device. Each constructor picks a 24-bit target address
 * and fills a Data payload for one kind of content: project and mode codes with backlight and
 * relay settings, a master/slave marker, the clock, one IR code slot, raw stream data, or up to
 * four serial command slots. Address bases come from GetAddress as a little-endian int, and
 * constructors reverse its low three bytes so the most significant byte goes first. GetValue then
 * writes the header, the payload, a doubled XOR checksum byte and the FE 1F end marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;

using System.IO;
using Torbetor.Common;
using Torbetor.Model;

using System.Windows;


namespace Torbetor.Protocol
{
    /// <summary>
    /// Field order matches the byte order GetValue writes. Being a struct, each copy holds its own
    /// CalcCode values but shares the Address and Data arrays with the copy it came from.
    /// </summary>
    public struct ProtocolDate
    {
        public byte StartFlag;
        public byte Cmd;
        /// <summary>
        /// Always three bytes, most significant first, e.g. base 0x00033400 is stored as 03 34 00.
        /// </summary>
        public byte[] Address;
        /// <summary>
        /// Count of 512-byte blocks in Data. It is written twice in the frame, and Length2 always
        /// mirrors it.
        /// </summary>
        public byte Length;
        public byte Length2;
        public byte[] Data;
        /// <summary>
        /// Kept at zero by the constructors; GetValue overwrites both with the real checksum.
        /// </summary>
        public byte CalcCode;
        public byte CalcCode2;
        public byte EndFlag;
        public byte EndFlag2;

        /// <summary>
        /// Serial (RS232) key areas: keys 1 to 8 from ModelA and keys 9 to 16 from ModelB, each key
        /// 512 bytes apart.
        /// </summary>
        private const int Base_RS232_ModelA = 0x00033400;
        private const int Base_RS232_ModelB = 0x00037400;
        /// <summary>
        /// IR key areas use a stride of 1536 bytes per key, which is three 512-byte slots picked by
        /// iIndex.
        /// </summary>
        private const int Base_IR_ModelA = 0x00030000;
        private const int Base_IR_ModelB = 0x00034000;
        private const int Base_DV12_ModelA = 0x00033000;
        private const int Base_DV12_ModelB = 0x00037000;
        /// <summary>
        /// Alarm areas do not depend on the key number; for IR only iIndex moves within them.
        /// </summary>
        private const int Base_DV12_Alarm = 0x0003F000;
        private const int Base_IR_Alarm = 0x0003C000;

        /// <summary>
          /// Hex值转byte
        /// </summary>
          /// <param name="mHex">A</param>
        /// <returns></returns>
          public static byte[] HexToByte(string mHex)
          {
              try
              {
                  mHex = mHex.Replace(" ", ""); //去掉空格
                  // Blank or all-space input yields null rather than an empty array.
                  if (mHex.Length <= 0) return null;
                  byte[] vBytes = new byte[mHex.Length / 2];
                  // With an odd digit count the last Substring call throws. The catch then shows
                  // the message and the method returns null. Pairs that are not valid hex become 0
                  // instead of failing, e.g. "1G FF" gives 00 FF.
                  for (int i = 0; i < mHex.Length; i += 2)
                      if (!byte.TryParse(mHex.Substring(i, 2), System.Globalization.NumberStyles.HexNumber, null, out vBytes[i / 2]))
                          vBytes[i / 2] = 0;
                  return vBytes;
              }
              catch (Exception ex)
              {
                  MessageBox.Show(ex.Message);
              }
              return null;

          }

          //字符全转为asc码Hex值
        public static byte[] StrToHexByte(string mStr)
        {
            try
            {
                // Each char is cast to a byte, so only its low 8 bits are kept: 'A' becomes 0x41.
                // A null string ends in the catch and returns null.
                char[] value = mStr.ToCharArray();
                byte[] ret = new byte[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    ret[i] = (byte)value[i];
                }
                return ret;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Returns the four little-endian bytes of an absolute address. For DC12V, KeyName is
        /// ignored and iIndex picks ModelA (0), ModelB (1) or Alarm (2), with any other index
        /// falling back to ModelA. Example for IR, key 3, index 2: 0x30000 + 1536*2 + 512*2 =
        /// 0x31000.
        /// </summary>
        public static byte[] GetAddress(int KeyName, ControlType type, int iIndex = 0, bool bIsAlarmCode = false)
        {
            int iAddress = 0;
            if (type == ControlType.DC12V)
            {
                switch (iIndex)
                {
                    case 0:
                        return BitConverter.GetBytes(Base_DV12_ModelA);
                    case 1:
                        return BitConverter.GetBytes(Base_DV12_ModelB);
                    case 2:
                        return BitConverter.GetBytes(Base_DV12_Alarm);
                    default:
                        return BitConverter.GetBytes(Base_DV12_ModelA);
                }
            }
            // Keys 1 to 8 use the ModelA bases with offset KeyName-1; higher keys use ModelB with
            // offset KeyName-9.
            if (KeyName <= 8)
            {
                if (type == ControlType.IR)
                {
                    if (bIsAlarmCode)
                    {
                        iAddress = Base_IR_Alarm + 512 * iIndex;
                    }
                    else
                    {
                        iAddress = Base_IR_ModelA + 1536 * (KeyName - 1) + 512 * iIndex;
                    }
                }
                else 
                {
                    // Every non-IR type except DC12V lands here; iIndex is not used for serial
                    // keys.
                    iAddress = Base_RS232_ModelA + 512 * (KeyName - 1);
                }
            }
            else if (KeyName > 8)
            {
                if (type == ControlType.IR)
                {
                    if (bIsAlarmCode)
                    {
                        iAddress = Base_IR_Alarm + 512 * iIndex;
                    }
                    else
                    {
                        iAddress = Base_IR_ModelB + 1536 * (KeyName - 9) + 512 * iIndex;
                    }
                }
                else
                {
                    // Example: KeyName 10 gives 0x37400 + 512 = 0x37600.
                    iAddress = Base_RS232_ModelB + 512 * (KeyName - 9);
                }
            }
            // Callers keep only bytes 0 to 2. For 0x31000 the result is 00 10 03 00, which becomes
            // Address 03 10 00.
            return BitConverter.GetBytes(iAddress);
        }

        /// <summary>
        /// A rate's position in this table is the code GetSerialCfg writes to byte 0.
        /// </summary>
        static string[] BaudRate = new string[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" };

        /// <summary>
        /// Reads a comma-separated config of four numeric fields into four bytes. Input with fewer
        /// fields returns all zeros. A non-numeric second or third field makes Byte.Parse throw,
        /// and nothing here catches it.
        /// </summary>
        public static byte[] GetSerialCfg(string serialCfg)
        {
            // The count of 4 leaves any further commas inside the fourth field, e.g.
            // "9600,0,1,8,x" gives "8,x".
            string[] vals = serialCfg.Split(new char[] { ',' }, 4, StringSplitOptions.RemoveEmptyEntries);
            byte[] ret = new byte[4];
            if (vals.Length == 4)
            {
                // A rate not in the table leaves code 0, the same as 1200; "9600" gives 3.
                for (byte i = 0; i < BaudRate.Length; i++)
                {
                    if (BaudRate[i] == vals[0])
                    {
                        ret[0] = i;
                    }
                }
                ret[2] = Byte.Parse(vals[1]);
                // Only 0, 2 and 3 pass through; any other value is written as 0.
                if (ret[2] != 0x00 && ret[2] != 0x02 && ret[2] != 0x03) ret[2] = 0x00;

                // A third field of 2 gives 0x01; 1 or anything else gives 0x00.
                switch (Byte.Parse(vals[2]))
                {
                    case 1:
                        ret[3] = 0x00;
                        break;
                    case 2:
                        ret[3] = 0x01;
                        break;
                    default:
                        ret[3] = 0x00;
                        break;
                }

                // Byte 1 is 0x00 only when the fourth field is exactly "8"; anything else gives
                // 0x01.
                ret[1] = (vals[3] == "8" ? (byte)0x00: (byte)0x01);
            }
            return ret;
        }
        #region 发送串口数据格式
        /// <summary>
        /// Stricter than HexToByte: any invalid pair or an odd length throws. That shows the
        /// CopyFailed dialog and returns null, so the caller gets no partial result.
        /// </summary>
        private static byte[] HexStringToByteArray(string s)
        {
            try
            {
                s = s.Replace(" ", "");
                byte[] buffer = new byte[s.Length / 2];
                for (int i = 0; i < s.Length; i += 2)
                    buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
                return buffer;
            }
            catch (System.Exception)
            {

                CopyFailed failed = new CopyFailed("Please check the IR code and make sure it is right", "");
                failed.ShowDialog();

            }
            return null;
        }

        private string ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            return sb.ToString().ToUpper();
        }
        #endregion

        /// <summary>
        /// Frame for the DC12V area chosen by iIndex (see GetAddress). Only the first 8 bytes of
        /// Data carry the project code, and the other 504 stay 0xFF. prjCtrlCode must hold at least
        /// 8 bytes or Array.Copy throws.
        /// </summary>
        public ProtocolDate(byte[] prjCtrlCode, int iIndex)
        {
            StartFlag = 0xBB;
            Cmd = 0x30;

            var addr = GetAddress(0, ControlType.DC12V, iIndex);
            Address = new byte[3];
            Address[2] = addr[0];
            Address[1] = addr[1];
            Address[0] = addr[2];

            Data = new byte[512];
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = 0xFF;
            }

            Array.Copy(prjCtrlCode, 0, Data, 0, 8);
            Length = 0x01;
            Length2 = Length;
            CalcCode = 0x0;
            CalcCode2 = CalcCode;
            EndFlag = 0xFE;
            EndFlag2 = 0x1F;
        }

        /// <summary>
        /// Builds the DC12V settings block from the current app configuration. Data bytes 0-7 hold
        /// the project code, 10-17 the mode code, 20-27 the current backlight modes, 30-109 the
        /// backlight group matrix, 110-117 the state times and 120-159 the relay settings. The gaps
        /// and everything after byte 159 stay 0xFF.
        /// </summary>
        public ProtocolDate(byte[] modeSendCode, byte[] prjCtrlCode, int iIndex)
        {
            StartFlag = 0xBB;
            Cmd = 0x30;

            var addr = GetAddress(0, ControlType.DC12V, iIndex);
            Address = new byte[3];
            Address[2] = addr[0];
            Address[1] = addr[1];
            Address[0] = addr[2];

            Data = new byte[512];
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = 0xFF;
            }

            byte[] curBlAry = new byte[8];
            byte[] setBlAry = new byte[128];
            byte[] blStateTimeAry = new byte[8];

            int iKeyCurrent = 0;
            // A slave panel describes keys 9 to 16, so every key lookup below adds 8. Local
            // positions stay 1 to 8.
            if (!ConstValue.CurrentLocator.Main.bIsMaster) iKeyCurrent = 8;

            //当前背光
            for (int i = 1; i <=8; i++)
            {
                // A key with no backlight entry keeps mode 0.
                curBlAry[i - 1] = 0;
                var result8KeyBk = from v in ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights 
                                   where v.blKeyName == i + iKeyCurrent select v;
                if (result8KeyBk.Any())
                {
                    curBlAry[i - 1] = (byte)result8KeyBk.First().blMode;
                }
            }
            //设置背光
            for (int i = 0; i < 128; i++) setBlAry[i] = 0;
            // For each local key i with a nonzero group, row i (stride 10) marks itself with 1 and
            // every other key of the same group with 2. Keys in group 0 leave their row all zero.
            for (int i = 0; i < 8; i++)
            {
                int iGroup = 0;
                var result8KeyBk = from v in ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights
                                   where v.blKeyName == i + 1 + iKeyCurrent
                                   select v;
                if (result8KeyBk.Any())
                {
                    iGroup = result8KeyBk.First().blGroup;
                }
                if (iGroup != 0)
                {
                    for (int j = 1 + iKeyCurrent; j <= 8 + iKeyCurrent; j++)
                    {
                        if (j == i + 1 + iKeyCurrent)
                        {
                            // Column is j - iKeyCurrent - 1, always 0 to 7. Example on a slave:
                            // key 11 (i=2) in group 3 with key 13 gives setBlAry[22]=1 and
                            // setBlAry[24]=2.
                            setBlAry[i * 10 + j - iKeyCurrent - 1] = 1;
                        }
                        else
                        {
                            var result64KeyBk = from v in ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights
                                               where v.blKeyName == j
                                               select v;
                            if (result64KeyBk.Any() && iGroup == result64KeyBk.First().blGroup)
                            {
                                setBlAry[i * 10 + j - iKeyCurrent - 1] = 2;
                            }
                        }
                    }
                }
            }
            // State time comes from the separate LightEX list; a missing key keeps 0.
            for (int i = 1; i <= 8; i++)
            {
                blStateTimeAry[i - 1] = 0;
                var result8KeyBk = from v in ConstValue.CurrentLocator.Main.AppConfigs.LightEX.backLightEXs
                                   where v.blKeyName == i + iKeyCurrent
                                   select v;
                if (result8KeyBk.Any())
                {
                    blStateTimeAry[i - 1] = (byte)result8KeyBk.First().nStateTime;
                }
            }

            //设置继电器
            byte[] relaySetAry = new byte[40];
            // One 5-byte record per local key: a key code, then one action byte for each of relays
            // 1 to 4. Keys without a used RS232 "relay link" sub-setting keep all five bytes zero.
            for (int i = 1; i <= 8; i++)
            {
                byte[] btAry = new byte[5];
                var result8KeySet = from v in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                                    where v.KeyName == i + iKeyCurrent
                                    select v;
                if (result8KeySet.Any())
                {
                    var result8KeyRelay = from v in result8KeySet.First().SubKeySets
                                          where v.CommProtal == ControlType.RS232 && v.IsUsed == true && v.DeviceType == "relay link"
                                           select v;
                    if (result8KeyRelay.Any())
                    {
                        // Keys n and n+8 share a code. Positions 1 to 7 map to 0xD0 to 0xD6, and
                        // position 8 maps to 0xD8.
                        switch (i + iKeyCurrent)
                        {
                            case 1:
                            case 9:
                                btAry[0] = 0xD0;
                                break;
                            case 2:
                            case 10:
                                btAry[0] = 0xD1;
                                break;
                            case 3:
                            case 11:
                                btAry[0] = 0xD2;
                                break;
                            case 4:
                            case 12:
                                btAry[0] = 0xD3;
                                break;
                            case 5:
                            case 13:
                                btAry[0] = 0xD4;
                                break;
                            case 6:
                            case 14:
                                btAry[0] = 0xD5;
                                break;
                            case 7:
                            case 15:
                                btAry[0] = 0xD6;
                                break;
                            case 8:
                            case 16:
                                btAry[0] = 0xD8;
                                break;
                        }
                        // The digit in FunctionType picks the byte and the suffix the action: on
                        // 1, off 2, sustain 3, cycle 4. A later entry for the same relay
                        // overwrites an earlier one, and unknown names are ignored.
                        foreach (var v in result8KeyRelay)
                        {
                            if (v.FunctionType == "relay1_on")
                                btAry[1] = 0x01;
                            else if (v.FunctionType == "relay1_off")
                                btAry[1] = 0x02;
                            else if (v.FunctionType == "relay1_sustain")
                                btAry[1] = 0x03;
                            else if (v.FunctionType == "relay1_cycle")
                                btAry[1] = 0x04;
                            else if (v.FunctionType == "relay2_on")
                                btAry[2] = 0x01;
                            else if (v.FunctionType == "relay2_off")
                                btAry[2] = 0x02;
                            else if (v.FunctionType == "relay2_sustain")
                                btAry[2] = 0x03;
                            else if (v.FunctionType == "relay2_cycle")
                                btAry[2] = 0x04;
                            else if (v.FunctionType == "relay3_on")
                                btAry[3] = 0x01;
                            else if (v.FunctionType == "relay3_off")
                                btAry[3] = 0x02;
                            else if (v.FunctionType == "relay3_sustain")
                                btAry[3] = 0x03;
                            else if (v.FunctionType == "relay3_cycle")
                                btAry[3] = 0x04;
                            else if (v.FunctionType == "relay4_on")
                                btAry[4] = 0x01;
                            else if (v.FunctionType == "relay4_off")
                                btAry[4] = 0x02;
                            else if (v.FunctionType == "relay4_sustain")
                                btAry[4] = 0x03;
                            else if (v.FunctionType == "relay4_cycle")
                                btAry[4] = 0x04;
                        }
                    }
                }
                // Copied even when nothing matched, so the slot is explicitly zeroed rather than
                // left 0xFF.
                Array.Copy(btAry, 0, relaySetAry, (i - 1) * 5, 5);
            }

            // Both code arrays must hold at least 8 bytes or Array.Copy throws.
            Array.Copy(prjCtrlCode, 0, Data, 0, 8);//Project control code 工程控制码
            Array.Copy(modeSendCode, 0, Data, 10, 8);//Mode send code 开关机控制码
            Array.Copy(curBlAry, 0, Data, 20, 8);//当前背光
            // Only the first 80 of the 128 bytes are sent: 8 rows of 10.
            Array.Copy(setBlAry, 0, Data, 30, 80);//设置背光
            Array.Copy(blStateTimeAry, 0, Data, 30 + 80, 8);//背光状态时间
            Array.Copy(relaySetAry, 0, Data, 120, 40);//设置继电器

            Length = 0x01;
            Length2 = Length;
            CalcCode = 0x0;
            CalcCode2 = CalcCode;
            EndFlag = 0xFE;
            EndFlag2 = 0x1F;
        }

        /// <summary>
        /// Mode frame written to the device status area. Data starts with the ASCII text "master"
        /// or "slave" followed by "\n\r", and the rest stays 0xFF.
        /// </summary>
        public ProtocolDate(bool bIsMaster)
        {
            StartFlag = 0xBB;
            Cmd = 0x30;
            // The parameterless overload always returns 0x0003F200, stored as 03 F2 00.
            var addr = GetAddress();
            Address = new byte[3];
            Address[2] = addr[0];
            Address[1] = addr[1];
            Address[0] = addr[2];

            Data = new byte[512];
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = 0xFF;
            }

            if (bIsMaster)
            {   
                string modeString = "master" + "\n\r";
                // "master\n\r" is exactly 8 ASCII bytes.
                Array.Copy(Encoding.ASCII.GetBytes(modeString), 0, Data, 0, 8);
            }
            else
            {
                string modeString = "slave" + "\n\r";
                // "slave\n\r" is 7 bytes, so Data[7] stays 0xFF.
                Array.Copy(Encoding.ASCII.GetBytes(modeString), 0, Data, 0, 7);
            }
            Length = 0x01;
            Length2 = Length;
            CalcCode = 0x0;
            CalcCode2 = CalcCode;
            EndFlag = 0xFE;
            EndFlag2 = 0x1F;
        }



        /// <summary>
        /// Sits 512 bytes above the DC12V alarm base.
        /// </summary>
        private const int Base_Device_Status_Add = 0x0003F200;
        public static byte[] GetAddress()
        {
            return BitConverter.GetBytes(Base_Device_Status_Add);
        }


        /// <summary>
        /// Clock frame for the fixed address 04 18 00. Bytes 0-6 hold the year offset, month, day,
        /// hour, minute, second and weekday in packed decimal (BCD).
        /// </summary>
        public ProtocolDate(DateTime dtNow)
        {
            StartFlag = 0xBB;
            Cmd = 0x30;
            Address = new byte[3];
            Address[2] = 0x00;
            Address[1] = 0x18;
            Address[0] = 0x04;
            Data = new byte[512];
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = 0xFF;
            }
            // Each field is printed in decimal and read back as hex, so minute 45 becomes 0x45. A
            // year offset above 99 prints three digits, which exceeds a byte and makes
            // Convert.ToByte throw.
            Data[0] = Convert.ToByte((((byte)(dtNow.Year - 2000)) & 0xFF).ToString(), 16);
            Data[1] = Convert.ToByte((((byte)dtNow.Month) & 0xFF).ToString(), 16);
            Data[2] = Convert.ToByte((((byte)dtNow.Day) & 0xFF).ToString(), 16);
            Data[3] = Convert.ToByte((((byte)dtNow.Hour) & 0xFF).ToString(), 16);
            Data[4] = Convert.ToByte((((byte)dtNow.Minute) & 0xFF).ToString(), 16);
            Data[5] = Convert.ToByte((((byte)dtNow.Second) & 0xFF).ToString(), 16);
            // DayOfWeek counts Sunday as 0; the device gets 7 for Sunday and 1 to 6 for Monday to
            // Saturday.
            if (dtNow.DayOfWeek == DayOfWeek.Sunday)
            {
                Data[6] = 0x07;
            }
            else
            {
                Data[6] = Convert.ToByte((((byte)dtNow.DayOfWeek) & 0xFF).ToString(), 16);
            }
            Length = 0x01;
            Length2 = Length;
            CalcCode = 0x0;
            CalcCode2 = CalcCode;
            EndFlag = 0xFE;
            EndFlag2 = 0x1F;
        }

        #region 发送红外数据格式
        /// <summary>
        /// One IR code slot at the area GetAddress picks from KeyName, iIndex and the alarm flag.
        /// With a null keyInfo the payload is all 0xFF. Otherwise bytes 0-3 and 10 hold mode
        /// fields, 4 and 5 two flags, the Id starts at byte 6, and the code fills from byte 16.
        /// </summary>
        public ProtocolDate(int KeyName, int iIndex, TransmitMode mode, KeySetItem keyInfo, bool bIsAlarmData = false)
        {
            StartFlag = 0xBB;
            Cmd = 0x30;

            var addr = GetAddress(KeyName, ControlType.IR, iIndex, bIsAlarmData);
            Address = new byte[3];
            Address[2] = addr[0];
            Address[1] = addr[1];
            Address[0] = addr[2];

            Data = new byte[512];
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = 0xFF;
            }

            if (keyInfo != null)
            {
                if (mode == TransmitMode.Simultaneous)
                {
                    Data[0] = 0x01;
                    Data[1] = 0x00;
                    // The delay is capped at 60. Other modes send 0.
                    Data[2] = Convert.ToByte(Math.Min(60, keyInfo.DelayTime));
                    Data[3] = 0x00;
                    Data[10] = 0x01;
                }
                else if (mode ==TransmitMode.Sequential)
                {
                    Data[0] = 0x01;
                    Data[1] = 0x00;
                    Data[2] = 0x00;
                    Data[3] = 0x00;
                    Data[10] = 0x00;
                }
                else if (mode == TransmitMode.Teaching)
                {
                    Data[0] = 0xFE;
                    Data[1] = 0x00;
                    Data[2] = 0x00;
                    Data[3] = 0x00;
                    Data[10] = 0x02;
                }
                else
                {
                    Data[0] = 0x01;
                    Data[1] = 0x00;
                    Data[2] = 0x00;
                    Data[3] = 0x00;
                    Data[10] = 0x01;
                }
                Data[4] = Convert.ToByte(keyInfo.IsUserDefined);
                Data[5] = Convert.ToByte(keyInfo.IsShared);
                // The Id's bytes are written little-endian from byte 6, ahead of the code region
                // starting at byte 16.
                BitConverter.GetBytes(keyInfo.Id).CopyTo(Data, 6);
                // A malformed code shows the CopyFailed dialog and yields null, so only the header
                // fields above are sent.
                byte[] ircode = HexStringToByteArray(keyInfo.ControlCode);
                // The first 16 bytes of the decoded code are skipped and the rest is copied to the
                // same offsets, clipped at 512. A code of exactly 16 bytes copies nothing.
                if (ircode != null && ircode.Length >= 16)
                    Array.Copy(ircode, 16, Data, 16, Math.Min(ircode.Length - 16, 512 - 16));
            }

            Length = 0x01;
            Length2 = Length;
            CalcCode = 0x0;
            CalcCode2 = CalcCode;
            EndFlag = 0xFE;
            EndFlag2 = 0x1F;
        }
        #endregion

        /// <summary>
        /// Sends a prepared stream as-is. SDG833 uses the serial ModelA or ModelB base. IR uses the
        /// alarm area at index iModel, or the key area for key number iModel with index 0. Any
        /// other type keeps address 00 00 00.
        /// </summary>
        public ProtocolDate(MemoryStream ms, ControlType type, int iModel, bool bIsAlarm = false)
        {
            StartFlag = 0xBB;
            Cmd = 0x30;
            Address = new byte[3];
            if (type == ControlType.SDG833)
            {
                if (iModel == 0)
                {
                    // Equals Base_RS232_ModelA written most significant byte first; the other
                    // branch matches ModelB.
                    Address = new byte[3] { 0x03, 0x34, 0x00 };
                }
                else
                {
                    Address = new byte[3] { 0x03, 0x74, 0x00 };
                }
            }
            else if (type == ControlType.IR)
            {
                if (bIsAlarm)
                {
                    var addr = GetAddress(iModel, ControlType.IR, iModel, bIsAlarm);
                    Address = new byte[3];
                    Address[2] = addr[0];
                    Address[1] = addr[1];
                    Address[0] = addr[2];
                }
                else
                {
                    var addr = GetAddress(iModel, ControlType.IR, 0, bIsAlarm);
                    Address = new byte[3];
                    Address[2] = addr[0];
                    Address[1] = addr[1];
                    Address[0] = addr[2];
                }
            }
            // The payload length is whatever the stream holds, not fixed at 512.
            Data = ms.ToArray();
            // Integer division: 1536 bytes gives 3, and a partial trailing block is not counted
            // but GetValue still sends it. More than 255 blocks makes Convert.ToByte throw.
            Length = Convert.ToByte(Data.Length / 512);
            Length2 = Length;
            CalcCode = 0x0;
            CalcCode2 = CalcCode;
            EndFlag = 0xFE;
            EndFlag2 = 0x1F;
        }

        /// <summary>
        /// Serial command table for one key. Data is 384 zero bytes in 64-byte slots. Each used
        /// slot holds: mode flag at 0, serial config at 1-4, delay at 5, code length twice at 8-9,
        /// the code from 10 followed by FE 1F, user-defined flag at 52, mode code at 53, shared
        /// flag at 54 and the Id from 55.
        /// </summary>
        public ProtocolDate(int KeyName, TransmitMode mode, ObservableCollection<KeySetItem> keyInfo)
        {
            StartFlag = 0xBB;
            Cmd = 0x30;

            var addr = GetAddress(KeyName, ControlType.RS232);
            Address = new byte[3];
            Address[2] = addr[0];
            Address[1] = addr[1];
            Address[0] = addr[2];


            // Unlike the other frames this payload starts as zeros. Length stays 1 even though
            // Data is 384 bytes.
            Data = new byte[3 * 128];
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = 0x00;
            }

            // Only the first four items are encoded; later slots and bytes 256-383 stay zero.
            for (int i = 0; i < Math.Min(4, keyInfo.Count); i++)
            {
                if (mode == TransmitMode.Sequential)
                {
                    Data[i * 64 + 0] = 0x01;
                    Data[i * 64 + 5] = 0x00;
                    Data[i * 64 + 53] = 0x00;
                }
                else if (mode == TransmitMode.Simultaneous)
                {
                    Data[i * 64 + 0] = 0x01;
                    Data[i * 64 + 5] = (byte)keyInfo[i].DelayTime;
                    Data[i * 64 + 53] = 0x01;
                }
                else if (mode == TransmitMode.Teaching)
                {
                    Data[i * 64 + 0] = 0xFE;
                    Data[i * 64 + 5] = 0x00;
                    Data[i * 64 + 53] = 0x02;
                }
                else
                {
                    Data[i * 64 + 0] = 0x01;
                    Data[i * 64 + 5] = 0x00;
                    Data[i * 64 + 53] = 0x01;
                }

                // The four config bytes land at offsets 1 to 4 of the slot.
                GetSerialCfg(keyInfo[i].SerialPortCfg).CopyTo(Data, i * 64 + 1);
                byte[] ctrlAry = new byte[keyInfo[i].ControlCode.ToCharArray().Length];
                if (!keyInfo[i].IsHEX)
                {
                    ctrlAry = StrToHexByte(keyInfo[i].ControlCode);
                }
                else
                {
                    ctrlAry = HexToByte(keyInfo[i].ControlCode);
                }
                // A failed conversion leaves an empty code, so the slot gets length 0 and the end
                // marker right at offset 10.
                if (ctrlAry == null) ctrlAry = new byte[0];
                // Codes are clipped to 40 bytes, so a 50-byte code sends its first 40.
                Data[i * 64 + 8] = (byte)Math.Min(40, ctrlAry.Length);
                Data[i * 64 + 9] = Data[i * 64 + 8];
                Array.Copy(ctrlAry, 0, Data, i * 64 + 10, Math.Min(40, ctrlAry.Length));
                // With the 40-byte maximum the marker lands at offsets 50 and 51, just before the
                // flag at 52.
                Data[i * 64 + 10 + Math.Min(40, ctrlAry.Length)] = 0xFE;
                Data[i * 64 + 10 + Math.Min(40, ctrlAry.Length) + 1] = 0x1F;

                Data[i * 64 + 52] = Convert.ToByte(keyInfo[i].IsUserDefined);
                Data[i * 64 + 54] = Convert.ToByte(keyInfo[i].IsShared);
                BitConverter.GetBytes(keyInfo[i].Id).CopyTo(Data, i * 64 + 55);
            }

            Length = 0x01;
            Length2 = Length;
            CalcCode = 0x0;
            CalcCode2 = CalcCode;
            EndFlag = 0xFE;
            EndFlag2 = 0x1F;
        }

        /// <summary>
        /// Serializes the frame as BB 30, three address bytes, Length twice, the payload, the
        /// checksum twice, then FE 1F. This also stores the checksum in this instance's CalcCode
        /// fields.
        /// </summary>
        public byte[] GetValue()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.WriteByte(StartFlag);
                ms.WriteByte(Cmd);
                ms.Write(Address, 0, 3);
                ms.WriteByte(Length);
                ms.WriteByte(Length2);
                ms.Write(Data, 0, Data.Length);

                byte[] buffer = ms.ToArray();
                // The checksum covers every byte written so far, header and payload, and only the
                // first byte of the result is used.
                byte[] chks = XORChksum.ComputeChkSum(buffer, 0, buffer.Length);

                CalcCode = chks[0];
                CalcCode2 = CalcCode;
                ms.WriteByte(CalcCode);
                ms.WriteByte(CalcCode2);
                ms.WriteByte(EndFlag);
                ms.WriteByte(EndFlag2);

                // The checksum is computed before the trailer is appended, so the trailer is not
                // part of it.
                return ms.ToArray();
            }
        }
    }
}
