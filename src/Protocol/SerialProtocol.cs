/*
 * Reads a control device's per-key IR, RS232 and DC12V commands, backlight settings, schedules,
 * firmware text, master/slave status and clock over one shared SerialComm into the application's
 * model, and writes the model back. Every read follows one pattern: send a 9-byte request frame,
 * retry up to m_retryTimes with pauses until the reply is long enough, skip the first 7 reply
 * bytes, and slice the payload into fixed-size records. Records are then merged with SQLite
 * lookups by the little-endian ID they hold, and new entries reach observable collections through
 * the WPF dispatcher. WriteToDevice and ReadFromDevice order these steps into whole sequences.
 * ReadDeviceStatus must run before the per-key reads, because bIsMaster decides whether device
 * slots 1-8 map to key names 1-8 or 9-16. ProtocolCancel sets a static flag that both sequences
 * clear at start and poll between stages, and m_iCountOfCode counts written keys for progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using Torbetor.Common;
using Torbetor.Model;
using Torbetor.Database;
using System.Windows.Controls;

namespace Torbetor.Protocol
{
    /// <summary>
    /// All members are static, so every caller shares one port wrapper, one cancel flag and one
    /// progress counter; there is no locking here, so two overlapping sequences would use the same
    /// port and flag.
    /// </summary>
    public class SerialProtocol
    {
        /// <summary>
        /// Progress counter raised by one per key in each stage of WriteToDevice; a write that is
        /// not cancelled adds 24 (8 RS232, 8 IR, 8 DC12V). CloseSerialPort resets it to zero,
        /// WriteToDevice does not, so a second write without a close keeps counting from the
        /// previous total.
        /// </summary>
        public static double m_iCountOfCode = 0f;

        /// <summary>
        /// Shared port wrapper. IsSerialPortOk, ReadCurrentTime, LearnIRCode, WriteToDevice and
        /// ReadFromDevice replace it with a fresh instance when it reports closed; most other
        /// methods check IsOpen and do nothing when it is closed.
        /// </summary>
        private static SerialComm m_Serial = new SerialComm(); //Instance for the serial port

        //constant parameters
        private const int m_retryTimes = 5; //receive the times of the command code

        /// <summary>
        /// Set by ProtocolCancel and cleared at the start of WriteToDevice and ReadFromDevice, so a
        /// cancel issued before a sequence starts is lost; a cancel only takes effect where those
        /// sequences poll it.
        /// </summary>
        private static bool IsCancel { get; set; }
        /// <summary>
        /// Only raises the flag; a running sequence stops at its next poll and returns its stage
        /// counter, and CloseSerialPort uses the same flag to decide whether to close the port.
        /// </summary>
        public static void ProtocolCancel()
        {
            IsCancel = true;
        }
        /// <summary>
        /// close SerialPort
        /// </summary>
        public static void CloseSerialPort()
        {
            // The progress counter is reset whether or not the port is closed.
            m_iCountOfCode = 0;
            // The port is closed and disposed only after a cancel; otherwise it stays open for the
            // next sequence.
            if (IsCancel)
            {
                m_Serial.Close();

                m_Serial.Dispose();
            }
        }

        /// <summary>
        /// Get the status of the serial port
        /// </summary>
        public static bool IsSerialPortOk
        {
            // Reading this property has a side effect: a closed port is disposed and, after a 200
            // ms pause, replaced with a new SerialComm, and the returned value is whether the
            // instance now in m_Serial reports open.
            get
            {
                try
                {
                    if (m_Serial.IsOpen() == false)
                    {
                        m_Serial.Dispose();

                        Thread.Sleep(200);

                        m_Serial = new SerialComm();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions during the rebuild are shown to the user and swallowed; the
                    // return below then queries whichever instance m_Serial still holds, which is
                    // the old one if construction threw.
                    MessageBox.Show("读取端口出现异常" + ex.StackTrace);
                }

                return m_Serial.IsOpen();
            }
        }

        /// <summary>
        /// generate all serial port's code with one key 
        /// </summary>
        /// <param name="keyName"> key number</param>
        /// <param name="mode"> send mode;1-sql 2-sili 3-repeat</param>
        /// <param name="keyInfo"> serial port code info </param>
        /// <returns>all serial port's code with one key</returns>
        private static byte[] SerialSetting(int KeyName, TransmitMode mode, ObservableCollection<KeySetItem> keyInfo)
        {
            // Returns the raw RS232 block for one key from ProtocolDate.Data rather than a framed
            // message; WriteToDevice copies exactly 384 bytes of it into its 8-key stream, so Data
            // must be at least that long or MemoryStream.Write throws.
            return (new ProtocolDate(KeyName, mode, keyInfo).Data);
        }
        /// <summary>
        /// send RS232 code
        /// </summary>
        /// <param name="ms">steam whith all RS232 code</param>
        /// <returns>操作结果</returns>
        private static bool SendKeySetting(MemoryStream ms)
        {
            try
            {
                if (m_Serial.IsOpen())
                {
                    // 6 × 512 = 3072 bytes, equal to the 8 keys × 384 bytes WriteToDevice writes,
                    // so the whole RS232 table goes out in one message.
                    Int32 iCountOfWrite = 6 * 512;
                    using (MemoryStream objMemory = new MemoryStream(iCountOfWrite))
                    {
                        // ms.ToArray copies the caller's whole stream; if it holds fewer than 3072
                        // bytes Write throws and the catch below turns that into false.
                        objMemory.Write(ms.ToArray(), 0, iCountOfWrite);
                        byte[] data = new ProtocolDate(objMemory, ControlType.SDG833, 0, false).GetValue();

                        m_Serial.SendData(data, "Send RS232 Model A Code", true, false);
                    }

                    // Returns true once the send was made, without looking at SendData's result,
                    // unlike the single-key overload further down.
                    return true;
                }
                
            }
            catch (Exception)
            {
                
            }
            // Reached when the port is closed or any exception was thrown while copying or
            // sending.
            return false;
        }

        /// <summary>
        /// generate one IR code of a key
        /// </summary>
        /// <param name="keyName"> key number</param>
        /// <param name="mode"> send mode;1-sql 2-sili 3-repeat</param>
        /// <param name="keyInfo"> IR code info </param>
        /// <returns>one IR code of the key</returns>
        private static byte[] IRSetting(int KeyName, int iIndex, TransmitMode mode, KeySetItem keyInfo, bool bIsAlarmData = false)
        {
            // Counterpart of SerialSetting for one 512-byte IR slot: iIndex is the slot (0-2)
            // within a key in WriteToDevice, or the alarm slot (0-23) with bIsAlarmData true in
            // SendSchedules; callers write exactly 512 bytes of the result.
            return (new ProtocolDate(KeyName, iIndex, mode, keyInfo, bIsAlarmData).Data);
        }
        /// <summary>
        /// send IR code
        /// </summary>
        /// <param name="ms">steam whith all IR code</param>
        /// <returns>操作结果</returns>
        private static bool SendIRKeySetting(MemoryStream ms)
        {
            if (m_Serial.IsOpen())
            {
                // 512 × 3 × 4 = 6144 bytes: three slots for each of four keys, so the 12288-byte
                // stream from WriteToDevice is sent as two messages.
                int iCountOfWrite = 512 * 3 * 4;
                // Key number passed with each chunk: 1 for the chunk holding keys 1-4, then 5 for
                // keys 5-8.
                int iKeyCurrent = 1;
                using (MemoryStream objMemory = new MemoryStream(iCountOfWrite))
                {
                    for (int i = 0; i < 2; i++)
                    {
                        // Copies chunk i, at offset 0 and then 6144, from the full stream; ms must
                        // hold at least 12288 bytes or Write throws, and nothing in this method
                        // catches it.
                        objMemory.Write(ms.ToArray(), i * iCountOfWrite, iCountOfWrite);

                        byte[] data = new ProtocolDate(objMemory, ControlType.IR, iKeyCurrent, false).GetValue();
                        m_Serial.SendData(data, string.Format("Send Key {0} To {1} IR Code", iKeyCurrent, i * 3 + 3), true, false);

                        // Rewinding lets the second chunk overwrite the first in place; the stream
                        // length stays 6144 because both chunks are the same size.
                        objMemory.Seek(0, SeekOrigin.Begin);//move to the front and write again

                        iKeyCurrent = iKeyCurrent + 4;
                    }
                }
                // Returns true after both sends without checking SendData's results.
                return true;
            }
            return false;
        }
        /// <summary>
        /// send alarm IR code
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        private static bool SendAlarmIRKey(MemoryStream ms)
        {
            if (m_Serial.IsOpen())
            {
                // 512 × 12 = 6144 bytes: half of the 24 alarm IR slots SendSchedules builds, so
                // two sends cover slots 0-11 and 12-23.
                int iCountOfWrite = 512 * 12;
                // Zero-based slot offset passed to ProtocolDate: 0 for the first chunk and 12 for
                // the second; the log label shows them one-based, 1 to 12 and 13 to 24.
                int iKeyCurrent = 0;
                using (MemoryStream objMemory = new MemoryStream(iCountOfWrite))
                {
                    for (int i = 0; i < 2; i++)
                    {
                        // ms must hold at least 12288 bytes; SendSchedules always writes 24 × 512.
                        objMemory.Write(ms.ToArray(), i * iCountOfWrite, iCountOfWrite);

                        byte[] data = new ProtocolDate(objMemory, ControlType.IR, iKeyCurrent, true).GetValue();
                        m_Serial.SendData(data, string.Format("Send Key {0} To {1} Alarm IR Code", iKeyCurrent + 1, iKeyCurrent + 12), true, false);

                        objMemory.Seek(0, SeekOrigin.Begin);//move to the front and write again

                        iKeyCurrent = iKeyCurrent + 12;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Send three kinds of alarm control code
        /// </summary>
        /// <param name="alarmIR"></param>
        /// <param name="alarmRS232"></param>
        /// <returns></returns>
        private static bool SendAlarmSetting(List<AlarmDate> alarmIR, List<AlarmDate> alarmRS232, List<AlarmDate> alarmDV12, List<string> alarmFuncID, List<ControlType> lstControlType)
        {
            if (m_Serial.IsOpen())
            {
                // The lists come from SendSchedules: alarm times per control type, plus
                // alarmFuncID and lstControlType, which are parallel lists of distinct function
                // IDs and their types; AlarmProDate packs all of them into one message.
                byte[] data = AlarmProDate.GetAlarmProDate(alarmIR, alarmRS232, alarmDV12, alarmFuncID, lstControlType);
                return m_Serial.SendData(data, "Send Alarm Date\n", true, false);
            }
            return false;
        }
        /// <summary>
        /// send RS232 code
        /// </summary>
        /// <param name="KeyName"></param>
        /// <param name="mode"></param>
        /// <param name="keyInfo"></param>
        /// <returns></returns>
        private static bool SendKeySetting(int KeyName, TransmitMode mode, ObservableCollection<KeySetItem> keyInfo)
        {
            if (m_Serial.IsOpen())
            {
                // Sends one key's RS232 settings as a framed message from GetValue, unlike the
                // batched stream overload above, and returns SendData's own result.
                byte[] data = new ProtocolDate(KeyName, mode, keyInfo).GetValue();
                return m_Serial.SendData(data, string.Format("Send Key {0} Mode {1} RS232 Code", KeyName, mode.ToString()), true, false);
            }
            return false;
        }
        /// <summary>
        /// send alarm RS232 code
        /// </summary>
        /// <param name="keySetItems"></param>
        /// <returns></returns>
        private static bool SendAlarmRS232Code(ObservableCollection<KeySetItem> keySetItems)
        {
            if (m_Serial.IsOpen())
            {
                // Commands are passed in the order SendSchedules numbered them, so the n-th item
                // is the one whose alarms carry FuncID "RS232n".
                byte[] data = AlarmProDate.GetAlarmRS232Code(keySetItems);
                return m_Serial.SendData(data, "Send Alarm RS232 Code", true, false);
            }
            return false;
        }
        /// <summary>
        /// send IR code
        /// </summary>
        /// <param name="KeyName"></param>
        /// <param name="iIndex"></param>
        /// <param name="mode"></param>
        /// <param name="keyInfo"></param>
        /// <param name="bIsAlarmData"></param>
        /// <returns></returns>
        private static bool SendIRKeySetting(int KeyName, int iIndex, TransmitMode mode, KeySetItem keyInfo, bool bIsAlarmData = false)
        {
            if (m_Serial.IsOpen())
            {
                // Single-slot form of the IR send: one key's slot iIndex is framed and sent on its
                // own, and SendData's result is returned.
                byte[] data = new ProtocolDate(KeyName, iIndex, mode, keyInfo, bIsAlarmData).GetValue();
                return m_Serial.SendData(data, string.Format("Send Key {0} Mode {1} Of {2} IR Code", KeyName, mode.ToString(), iIndex), true, false);
            }
            return false;
        }
        /// <summary>
        /// send DV12-trigger-action code
        /// </summary>
        /// <param name="ctrlCode"></param>
        /// <param name="iIndex"></param>
        /// <returns></returns>
        private static bool SendDV12Code(byte[] ctrlCode, int iIndex)
        {
            if (m_Serial.IsOpen())
            {
                // Sends only the DC12V control bytes; SendDV12CodeAndMode below also sends the
                // per-key mode array and is the one WriteToDevice uses.
                byte[] data = new ProtocolDate(ctrlCode, iIndex).GetValue();
                return m_Serial.SendData(data, string.Format("Send Model {0} DV12 Code:", iIndex), true, false);
            }
            return false;
        }
        /// <summary>
        /// send DV12-trigger-action code
        /// </summary>
        /// <param name="modeSendCode"></param>
        /// <param name="ctrlCode"></param>
        /// <param name="iIndex"></param>
        /// <returns></returns>
        private static bool SendDV12CodeAndMode(byte[] modeSendCode, byte[] ctrlCode, int iIndex)
        {
            if (m_Serial.IsOpen())
            {
                // modeSendCode and ctrlCode are the two 8-byte arrays built in WriteToDevice, one
                // byte per key: 0xA5 or 0x00 for the mode, 0x02, 0x01 or 0x00 for the control
                // byte.
                byte[] data = new ProtocolDate(modeSendCode, ctrlCode, iIndex).GetValue();
                return m_Serial.SendData(data, string.Format("Send Model {0} DV12 Code:", iIndex), true, false);
            }
            return false;
        }
        /// <summary>
        /// Send decive status
        /// </summary>
        /// <returns></returns>
        private static bool SendDeviceStatus()
        {
            if (m_Serial.IsOpen())
            {
                // Writes the application's current master/slave choice to the device;
                // WriteToDevice sends it before any key data.
                byte[] data = new ProtocolDate(ConstValue.CurrentLocator.Main.bIsMaster).GetValue();
                return m_Serial.SendData(data, "Send decive status", true, false);
            }
            return false;
        }

        /// <summary>
        /// send current date and time
        /// </summary>
        /// <returns></returns>
        private static bool SendCurrentDateTime()
        {
            if (m_Serial.IsOpen())
            {
                // The PC's local time at the moment of sending is written, and the same value
                // appears in the log label.
                DateTime dt = DateTime.Now;
                byte[] data = new ProtocolDate(dt).GetValue();
                return m_Serial.SendData(data, "Send Current Date And Time :" + dt.ToString(), true, false);
            }
            return false;
        }

        /// <summary>
        /// read RS232 code
        /// </summary>
        public static void ReadRS232Code(int iKey)
        {
            if (true == m_Serial.IsOpen())
            {
                // The device address uses iKey as passed in; the slave offset below only changes
                // the key name stored in the model and shown in the log.
                byte[] addr = ProtocolDate.GetAddress(iKey, ControlType.RS232, 0, false);
                // The three address bytes go into the frame in reverse order of the array
                // GetAddress returns; the other bytes are fixed.
                byte[] src = new byte[] { 0xBB, 0x23, addr[2], addr[1], addr[0], 0x01, 0x01, 0xFE, 0x1F };

                // Starts at 4 bytes so the length checks below fail if every attempt throws before
                // a reply is read.
                byte[] buffer = new byte[4];

                // A slave's keys are stored as names 9-16 in CurKeySets, so lookups and the log
                // use iKey + 8.
                if (ConstValue.CurrentLocator.Main.bIsMaster == false)
                {
                    iKey += 8;
                }
                // A reply of at least 521 bytes (7 leading bytes + 512 payload) ends the loop
                // early; anything shorter waits 500 ms and asks again.
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    try
                    {
                        m_Serial.SendData(src, "Read Key " + iKey + " RS232 Code", false, false);
                        buffer = m_Serial.ReadData(0).ToArray();
                        if (buffer.Length >= 521)
                        {
                            break;
                        }

                        Thread.Sleep(500);
                    }
                    catch (Exception)
                    {
                        // A thrown send or read shows a message box and retries at once, without
                        // the 500 ms pause.
                        MessageBox.Show("读取数据的时候出现usb设备断连");
                    }

                }
                // A reply still short after all attempts leaves the model unchanged.
                if (buffer.Length < 521)
                {

                    return;
                }

                // The payload view starts after the first 7 reply bytes; only its first 256 bytes,
                // four 64-byte records, are read below.
                using (MemoryStream sr = new MemoryStream(buffer, 7, 512))
                {
                    if ((null != sr) && (512 == sr.Length))
                    {
                        AllKeyDetails keyDetail;
                        // An existing entry for the key is reused and new items are appended to
                        // its SubKeySets without clearing earlier ones; a new entry is added to
                        // the collection only at the end, on the UI thread, and only if it
                        // received items.
                        var query = from v in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                                    where v.KeyName == iKey
                                    select v;
                        if (query.Any())
                        {
                            keyDetail = query.First();
                        }
                        else
                        {
                            keyDetail = new AllKeyDetails();
                        }
                        keyDetail.KeyName = iKey;
                        // Each 64-byte record describes one RS232 command; a zero first byte marks
                        // an empty record, which is skipped.
                        for (int index = 0; index < 4; index++)
                        {
                            byte[] rsCode = new byte[64];
                            Buffer.BlockCopy(sr.ToArray(), index * 64, rsCode, 0, 64);
                            if (rsCode[0] == 0)
                            {
                                continue;
                            }
                            // Byte 53 is the transmit mode: 1 Simultaneous, 0 Sequential, any
                            // other value Repeat; every non-empty record overwrites TranMode, so
                            // the last one decides.
                            if (rsCode[53] == 1)
                            {
                                keyDetail.TranMode = TransmitMode.Simultaneous;
                            }
                            else if (rsCode[53] == 0)
                            {
                                keyDetail.TranMode = TransmitMode.Sequential;
                            }
                            else
                            {
                                keyDetail.TranMode = TransmitMode.Repeat;
                            }
                            KeySetItem ksItem = new KeySetItem();
                            // Byte 5 is kept as the delay only in Simultaneous mode; the other
                            // modes store 0.
                            if (rsCode[53] == 1)
                            {
                                ksItem.DelayTime = rsCode[5];
                            }
                            else
                            {
                                ksItem.DelayTime = 0;
                            }
                            // Bytes 52 and 54 are flags; Convert.ToBoolean treats any nonzero byte
                            // as true.
                            ksItem.IsUserDefined = Convert.ToBoolean(rsCode[52]);
                            ksItem.IsShared = Convert.ToBoolean(rsCode[54]);
                            ksItem.IsUsed = true;
                            ksItem.IsHEX = true;
                            // Bytes 55-58 hold the command ID little-endian: bytes 10 27 00 00
                            // give 0x2710 = 10000. ID 0 skips the database lookup and leaves the
                            // item without serial settings or control code.
                            int iKeyId = rsCode[58] << 24 | rsCode[57] << 16 | rsCode[56] << 8 | rsCode[55];
                            if (iKeyId == 0)
                            {
                                ksItem.Id = 0;
                                ksItem.DeviceType = "Unknown";
                                ksItem.ModelName = "Unknown";
                                ksItem.BrandName = "Unknown";
                                ksItem.FunctionType = "Unknown";
                                ksItem.UpLoadInfo = string.Empty;
                                ksItem.UpLoadIP = string.Empty;
                            }
                            else
                            {
                                // Looked up with the record's own user-defined and shared flags; a
                                // hit replaces the labels, serial settings and control code with
                                // the stored ones.
                                KeySetItem dbKeySetItem = SQLiteDBInterface.GetKeyInfoFromDB(iKeyId, ControlType.RS232, ksItem.IsUserDefined, ksItem.IsShared);
                                // Without a database match, the settings are rebuilt from the
                                // record's bytes.
                                if (null == dbKeySetItem)
                                {
                                    int iBaud = 0;
                                    // Byte 1 selects one of eight baud rates; any other value
                                    // drops the whole record, because continue inside this switch
                                    // applies to the enclosing for loop, so the command is never
                                    // added to the key.
                                    switch (rsCode[1])//BuadRate
                                    {
                                        case 0:
                                            iBaud = 1200;
                                            break;
                                        case 1:
                                            iBaud = 2400;
                                            break;
                                        case 2:
                                            iBaud = 4800;
                                            break;
                                        case 3:
                                            iBaud = 9600;
                                            break;
                                        case 4:
                                            iBaud = 19200;
                                            break;
                                        case 5:
                                            iBaud = 38400;
                                            break;
                                        case 6:
                                            iBaud = 57600;
                                            break;
                                        case 7:
                                            iBaud = 115200;
                                            break;
                                        default:
                                            continue;
                                    }
                                    // Format is baud, byte 3 as stored, stop bits, data bits: byte
                                    // 4 = 1 gives 2 stop bits, byte 2 = 0 gives 8 data bits and
                                    // anything else 7. Bytes 1-4 = 03 00 00 00 give "9600,0,1,8".
                                    ksItem.SerialPortCfg = string.Format("{0},{1},{2},{3}", iBaud, rsCode[3], (1 == rsCode[4] ? 2 : 1), (0 == rsCode[2] ? 8 : 7));
                                    ksItem.CommProtal = ControlType.RS232;
                                    byte[] ctrlCode = new byte[40];
                                    // The control code is bytes 10-49 read as ASCII with every NUL
                                    // removed, so a shorter string padded with zeros comes back
                                    // without the padding.
                                    Buffer.BlockCopy(rsCode, 10, ctrlCode, 0, 40);
                                    ksItem.ControlCode = Encoding.ASCII.GetString(ctrlCode).Replace("\0", "");
                                }
                                // The same null test then sets the labels: an unmatched ID is
                                // stored as Id 0 with "Unknown" labels even though its settings
                                // came from the record.
                                if (null == dbKeySetItem)
                                {
                                    ksItem.Id = 0;
                                    ksItem.DeviceType = "Unknown";
                                    ksItem.ModelName = "Unknown";
                                    ksItem.BrandName = "Unknown";
                                    ksItem.FunctionType = "Unknown";
                                }
                                else
                                {
                                    // A match keeps the device's ID and takes serial settings and
                                    // control code from the database, not from the bytes read.
                                    ksItem.Id = iKeyId;
                                    ksItem.CommProtal = ControlType.RS232;
                                    ksItem.DeviceType = dbKeySetItem.DeviceType;
                                    ksItem.ModelName = dbKeySetItem.ModelName;
                                    ksItem.BrandName = dbKeySetItem.BrandName;
                                    ksItem.FunctionType = dbKeySetItem.FunctionType;
                                    ksItem.SerialPortCfg = dbKeySetItem.SerialPortCfg;
                                    ksItem.ControlCode = dbKeySetItem.ControlCode;
                                    ksItem.UpLoadInfo = dbKeySetItem.UpLoadInfo;
                                    ksItem.UpLoadIP = dbKeySetItem.UpLoadIP;
                                    ksItem.IsHEX = dbKeySetItem.IsHEX;
                                }
                            }

                            keyDetail.SubKeySets.Add(ksItem);
                        }
                        // The collection change runs on the dispatcher thread, and Invoke blocks
                        // this reader until it has run; the Contains test keeps a reused entry
                        // from being added twice.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (keyDetail.SubKeySets.Any() && !ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Contains(keyDetail))
                            {
                                ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Add(keyDetail);
                            }
                        }
                            ));
                    }
                }
            }
        }

        /// <summary>
        /// parse RS232 code
        /// </summary>
        public static void AnalyzeRS232Code(byte[] Code, int iKey)
        {
            // Parses one key's block of six 64-byte RS232 records (384 bytes from the bulk read)
            // into the model under key name iKey, so Code must hold at least 384 bytes. Layout and
            // database merge match ReadRS232Code(int), except that IsHEX is set here only when a
            // database match supplies it.
            AllKeyDetails keyDetail;
            var query = from v in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                        where v.KeyName == iKey
                        select v;
            if (query.Any())
            {
                keyDetail = query.First();
            }
            else
            {
                keyDetail = new AllKeyDetails();
            }
            keyDetail.KeyName = iKey;
            // Six records per key here, against four in the single-key read.
            for (int index = 0; index < 6; index++)
            {
                byte[] rsCode = new byte[64];
                Buffer.BlockCopy(Code, index * 64, rsCode, 0, 64);
                if (rsCode[0] == 0)
                {
                    continue;
                }
                if (rsCode[53] == 1)
                {
                    keyDetail.TranMode = TransmitMode.Simultaneous;
                }
                else if (rsCode[53] == 0)
                {
                    keyDetail.TranMode = TransmitMode.Sequential;
                }
                else
                {
                    keyDetail.TranMode = TransmitMode.Repeat;
                }
                KeySetItem ksItem = new KeySetItem();
                if (rsCode[53] == 1)
                {
                    ksItem.DelayTime = rsCode[5];
                }
                else
                {
                    ksItem.DelayTime = 0;
                }
                ksItem.IsUserDefined = Convert.ToBoolean(rsCode[52]);
                ksItem.IsShared = Convert.ToBoolean(rsCode[54]);
                ksItem.IsUsed = true;

                int iKeyId = rsCode[58] << 24 | rsCode[57] << 16 | rsCode[56] << 8 | rsCode[55];

                if (iKeyId == 0)
                {
                    ksItem.Id = 0;
                    ksItem.DeviceType = "Unknown";
                    ksItem.ModelName = "Unknown";
                    ksItem.BrandName = "Unknown";
                    ksItem.FunctionType = "Unknown";
                    ksItem.UpLoadInfo = string.Empty;
                    ksItem.UpLoadIP = string.Empty;
                }
                else
                {
                    KeySetItem dbKeySetItem = SQLiteDBInterface.GetKeyInfoFromDB(iKeyId, ControlType.RS232, ksItem.IsUserDefined,ksItem.IsShared);
                    if (null == dbKeySetItem)
                    {
                        int iBaud = 0;
                        switch (rsCode[1])//BuadRate
                        {
                            case 0:
                                iBaud = 1200;
                                break;
                            case 1:
                                iBaud = 2400;
                                break;
                            case 2:
                                iBaud = 4800;
                                break;
                            case 3:
                                iBaud = 9600;
                                break;
                            case 4:
                                iBaud = 19200;
                                break;
                            case 5:
                                iBaud = 38400;
                                break;
                            case 6:
                                iBaud = 57600;
                                break;
                            case 7:
                                iBaud = 115200;
                                break;
                            default:
                                // An unknown baud code drops the record, as in the single-key
                                // read.
                                continue;
                        }
                        ksItem.SerialPortCfg = string.Format("{0},{1},{2},{3}", iBaud, rsCode[3], (1 == rsCode[4] ? 2 : 1), (0 == rsCode[2] ? 8 : 7));
                        ksItem.CommProtal = ControlType.RS232;
                        byte[] ctrlCode = new byte[40];
                        Buffer.BlockCopy(rsCode, 10, ctrlCode, 0, 40);
                        ksItem.ControlCode = Encoding.ASCII.GetString(ctrlCode).Replace("\0", "");
                    }
                    if (null == dbKeySetItem)
                    {
                        ksItem.Id = 0;
                        ksItem.DeviceType = "Unknown";
                        ksItem.ModelName = "Unknown";
                        ksItem.BrandName = "Unknown";
                        ksItem.FunctionType = "Unknown";
                    }
                    else
                    {
                        ksItem.Id = iKeyId;
                        ksItem.CommProtal = ControlType.RS232;
                        ksItem.DeviceType = dbKeySetItem.DeviceType;
                        ksItem.ModelName = dbKeySetItem.ModelName;
                        ksItem.BrandName = dbKeySetItem.BrandName;
                        ksItem.FunctionType = dbKeySetItem.FunctionType;
                        ksItem.SerialPortCfg = dbKeySetItem.SerialPortCfg;
                        ksItem.ControlCode = dbKeySetItem.ControlCode;
                        ksItem.UpLoadInfo = dbKeySetItem.UpLoadInfo;
                        ksItem.UpLoadIP = dbKeySetItem.UpLoadIP;
                        ksItem.IsHEX = dbKeySetItem.IsHEX;
                    }
                }
                keyDetail.SubKeySets.Add(ksItem);
            }
            // Added on the UI thread only when the entry is new and got at least one item; a
            // reused entry was already changed in place above, on the calling thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (keyDetail.SubKeySets.Any() && !ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Contains(keyDetail))
                    {
                        ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Add(keyDetail);
                    }
                }
            ));
        }

        /// <summary>
        /// read RS232 code
        /// </summary>
        public static void ReadRS232Code()
        {
            if (m_Serial.IsOpen())
            {
                // One request for all keys, addressed from key 1; the reply is expected to carry
                // every key's records at once.
                byte[] addr = ProtocolDate.GetAddress(1, ControlType.RS232, 0, false);
                byte[] src = new byte[] { 0xBB, 0x23, addr[2], addr[1], addr[0], 0x06, 0x06, 0xFE, 0x1F };

                byte[] buffer = new byte[4];

                // Key names 1-8 on a master, 9-16 on a slave.
                int iKeyStart = 1;
                if (ConstValue.CurrentLocator.Main.bIsMaster == false)
                {
                    iKeyStart += 8;
                }
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    try
                    {
                        m_Serial.SendData(src, "Read Key All RS232 Code", false, false);
                        buffer = m_Serial.ReadData(0).ToArray();
                        // 3081 = 7 leading bytes + 3072 payload, that is 8 keys × 6 records × 64
                        // bytes.
                        if (buffer.Length >= 3081)
                        {
                            break;
                        }

                        Thread.Sleep(500);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("读取数据的时候出现usb设备断连");
                    }

                }
                if (buffer.Length < 3081)
                {
                    return;
                }

                using (MemoryStream sr = new MemoryStream(buffer, 7, 3072))
                {
                    if ((null != sr) && (3072 == sr.Length))
                    {
                        // Reused for every key; AnalyzeRS232Code copies each record out before the
                        // next slice overwrites this buffer.
                        byte[] preRsCode = new byte[6 * 64];
                        for (int indexi = 0; indexi < 8; indexi++)
                        {
                            // Key k's slice starts at (k - 1) × 384, so the third key starts at
                            // 768.
                            Buffer.BlockCopy(sr.ToArray(), indexi * (6 * 64), preRsCode, 0, 6 * 64);
                            AnalyzeRS232Code(preRsCode, indexi + iKeyStart);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// read alarm IR code
        /// </summary>
        /// <returns></returns>
        public static KeySetItem ReadAlarmIRCode(int iIndex)
        {
            if (m_Serial.IsOpen())
            {
                // Address of alarm IR slot iIndex, which ReadSchedule passes as 0-23, with the
                // alarm flag set; the key argument is fixed at 1.
                byte[] addr = ProtocolDate.GetAddress(1, ControlType.IR, iIndex, true);
                byte[] src = new byte[] { 0xBB, 0x23, addr[2], addr[1], addr[0], 0x01, 0x01, 0xFE, 0x1F };

                byte[] buffer = new byte[4];
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    // A failed send ends the read at once with null instead of retrying.
                    if (false == m_Serial.SendData(src, "Read Alarm Key " + iIndex + " IR Code", false, false))
                    {
                        return null;
                    }

                    buffer = m_Serial.ReadData(0).ToArray();
                    // Unlike most reads, the reply must be exactly 521 bytes (7 + 512); a longer
                    // reply also counts as a failure.
                    if (521 == buffer.Length)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }

                if (521 != buffer.Length)
                {
                    return null;
                }
                using (MemoryStream sr = new MemoryStream(buffer, 7, 512))
                {
                    if ((null != sr) && (512 == sr.Length))
                    {
                        byte[] irCode = new byte[512];
                        Buffer.BlockCopy(sr.ToArray(), 0, irCode, 0, 512);

                        // A slot whose first two bytes sum to zero is treated as empty and gives
                        // null, which ReadSchedule uses to skip the slot's times.
                        if (irCode[0] + irCode[1] == 0)
                        {
                            return null;
                        }

                        KeySetItem ksItem = new KeySetItem();
                        // Byte 10 is the transmit mode; only mode 1 keeps byte 2 as the delay.
                        if (irCode[10] == 1)
                        {
                            ksItem.DelayTime = irCode[2];
                        }
                        else
                        {
                            ksItem.DelayTime = 0;
                        }

                        ksItem.IsUserDefined = Convert.ToBoolean(irCode[4]);
                        ksItem.IsUsed = true;
                        ksItem.IsHEX = true;
                        ksItem.IsShared = Convert.ToBoolean(irCode[5]) ;
                        // Bytes 6-9 hold the command ID little-endian, as bytes 55-58 do in an
                        // RS232 key record.
                        int iKeyId = irCode[9] << 24 | irCode[8] << 16 | irCode[7] << 8 | irCode[6];
                        ksItem.SerialPortCfg = "";
                        ksItem.CommProtal = ControlType.IR;
                        // The whole 512-byte slot becomes the control code as two-digit hex pairs
                        // joined by spaces: bytes 0A 1F give "0A 1F", and 512 bytes make a
                        // 1535-character string.
                        ksItem.ControlCode = BitConverter.ToString(irCode).Replace("-", " ");

                        if (iKeyId == 0)
                        {
                            ksItem.Id = 0;
                            ksItem.DeviceType = "Unknown";
                            ksItem.ModelName = "Unknown";
                            ksItem.BrandName = "Unknown";
                            ksItem.FunctionType = "Unknown";
                        }
                        else
                        {
                            // A database match adds only the ID and labels; the control code stays
                            // the hex dump of the device data.
                            KeySetItem dbKeySetItem = SQLiteDBInterface.GetKeyInfoFromDB(iKeyId, ControlType.IR, ksItem.IsUserDefined, ksItem.IsShared);
                            if (null == dbKeySetItem)
                            {
                                ksItem.Id = 0;
                                ksItem.DeviceType = "Unknown";
                                ksItem.ModelName = "Unknown";
                                ksItem.BrandName = "Unknown";
                                ksItem.FunctionType = "Unknown";
                                ksItem.UpLoadInfo = string.Empty;
                                ksItem.UpLoadIP = string.Empty;
                            }
                            else
                            {
                                ksItem.Id = iKeyId;
                                ksItem.DeviceType = dbKeySetItem.DeviceType;
                                ksItem.ModelName = dbKeySetItem.ModelName;
                                ksItem.BrandName = dbKeySetItem.BrandName;
                                ksItem.FunctionType = dbKeySetItem.FunctionType;
                                ksItem.UpLoadInfo = dbKeySetItem.UpLoadInfo;
                                ksItem.UpLoadIP = dbKeySetItem.UpLoadIP;
                                ksItem.IsHEX = dbKeySetItem.IsHEX;
                            }
                        }

                        return ksItem;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// read alarm RS232 codes
        /// </summary>
        /// <returns></returns>
        public static KeySetItem[] ReadAlarmRS232Code()
        {
            // This 24-slot array is always returned, never null; a slot stays null when the port
            // is closed, the read fails, its record is empty or its baud code is unknown.
            KeySetItem[] ksItems = new KeySetItem[24];
            if (m_Serial.IsOpen())
            {
                // Fixed request frame; no address is computed for the alarm RS232 table.
                byte[] src = new byte[] { 0xBB, 0x23, 0x03, 0xF4, 0x00, 0x03, 0x03, 0xfe, 0x1f };

                byte[] buffer = new byte[4];
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    // The send result is ignored; a failed send just yields a short read and
                    // another attempt.
                    m_Serial.SendData(src, "Read Alarm Key RS232 Code", false, false);

                    buffer = m_Serial.ReadData(0).ToArray();
                    // 1545 = 7 + 24 × 64: one 64-byte record per alarm slot.
                    if (buffer.Length >= 1545)//receive floating-frome data
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }

                if (buffer.Length < 1545)
                {
                    return ksItems;
                }
                using (MemoryStream sr = new MemoryStream(buffer, 7, 24 * 64))
                {
                    if ((null != sr) && (24 * 64 == sr.Length))
                    {
                        for (int index = 0; index < 24; index++)
                        {
                            byte[] rsCode = new byte[64];
                            Buffer.BlockCopy(sr.ToArray(), index * 64, rsCode, 0, 64);

                            if (rsCode[0] == 0)
                            {
                                ksItems[index] = null;
                                continue;
                            }

                            KeySetItem keyItem = new KeySetItem();
                            // This table's records are laid out differently from the key table:
                            // the shared flag is at byte 53 and the ID at bytes 54-57, and no
                            // transmit-mode byte is read.
                            keyItem.IsUserDefined = Convert.ToBoolean(rsCode[52]);
                            keyItem.IsUsed = true;
                            keyItem.IsHEX = true;
                            keyItem.IsShared = Convert.ToBoolean(rsCode[53]);
                            int iKeyId = rsCode[57] << 24 | rsCode[56] << 16 | rsCode[55] << 8 | rsCode[54];
                            if (iKeyId == 0)
                            {
                                // An item with ID 0 keeps no serial settings or control code from
                                // the record; only labels and protocol are set.
                                keyItem.Id = 0;
                                keyItem.DeviceType = "Unknown";
                                keyItem.ModelName = "Unknown";
                                keyItem.BrandName = "Unknown";
                                keyItem.FunctionType = "Unknown";
                                keyItem.CommProtal = ControlType.RS232;
                                ksItems[index] = keyItem;
                            }
                            else
                            {
                                KeySetItem dbKeySetItem = SQLiteDBInterface.GetKeyInfoFromDB(iKeyId, ControlType.RS232, keyItem.IsUserDefined, keyItem.IsShared);
                                if (null == dbKeySetItem)
                                {
                                    int iBaud = 0;
                                    switch (rsCode[1])
                                    {
                                        case 0:
                                            iBaud = 1200;
                                            break;
                                        case 1:
                                            iBaud = 2400;
                                            break;
                                        case 2:
                                            iBaud = 4800;
                                            break;
                                        case 3:
                                            iBaud = 9600;
                                            break;
                                        case 4:
                                            iBaud = 19200;
                                            break;
                                        case 5:
                                            iBaud = 38400;
                                            break;
                                        case 6:
                                            iBaud = 57600;
                                            break;
                                        case 7:
                                            iBaud = 115200;
                                            break;
                                        default:
                                            // An unknown baud code leaves this slot null and moves
                                            // to the next record.
                                            continue;
                                    }
                                    keyItem.SerialPortCfg = string.Format("{0},{1},{2},{3}", iBaud, rsCode[3], (1 == rsCode[4] ? 2 : 1), (0 == rsCode[2] ? 8 : 7));
                                    keyItem.CommProtal = ControlType.RS232;
                                    byte[] ctrlCode = new byte[40];
                                    Buffer.BlockCopy(rsCode, 10, ctrlCode, 0, 40);
                                    keyItem.ControlCode = Encoding.ASCII.GetString(ctrlCode).Replace("\0", "");
                                }
                                if (null == dbKeySetItem)
                                {
                                    keyItem.Id = 0;
                                    keyItem.DeviceType = "Unknown";
                                    keyItem.ModelName = "Unknown";
                                    keyItem.BrandName = "Unknown";
                                    keyItem.FunctionType = "Unknown";
                                    keyItem.UpLoadIP = string.Empty;
                                    keyItem.UpLoadInfo = string.Empty;
                                    ksItems[index] = keyItem;
                                }
                                else
                                {
                                    // On a match, the database object itself is stored in the
                                    // slot, with its flags overwritten by the values read from the
                                    // device.
                                    dbKeySetItem.IsUserDefined = keyItem.IsUserDefined;
                                    dbKeySetItem.IsUsed = true;
                                    dbKeySetItem.IsShared = keyItem.IsShared;
                                    ksItems[index] = dbKeySetItem;
                                }
                            }

                        }
                    }
                }
            }
            return ksItems;
        }
        /// <summary>
        /// read Schedule information
        /// </summary>
        public static void ReadSchedule()
        {
            // There is no IsOpen check here; the method stops only when SendData reports failure
            // or the reply stays short.
            byte[] src = new byte[] { 0xBB, 0X23, 0X04, 0X10, 0X00, 0X04, 0X04, 0XFE, 0X1F };

            byte[] preCodes = new byte[4];
            for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
            {
                if (false == m_Serial.SendData(src, "Read Schedule Model DV12V Code", false, false))
                {
                    return;
                }

                preCodes = m_Serial.ReadData(0).ToArray();
                // 2057 = 7 + 2048: four 512-byte blocks, read at offset 0 for IR times, 512 for
                // RS232 times and 1536 for DC12V times.
                if (preCodes.Length >= 2057)
                {
                    break;
                }

                Thread.Sleep(500);
            }

            if (preCodes.Length < 2057)
            {
                return;
            }
            using (MemoryStream sr = new MemoryStream(preCodes, 7, 2048))
            {
                if (null != sr)
                {
                    // Shared by all three sections: once 30 schedules are added no further slot is
                    // started, but the test sits on the slot loops, so a slot already in progress
                    // can still add all seven of its entries.
                    int iAlarmCount = 0;

                    //IR codes
                    byte[] irAlarms = new byte[512];
                    Buffer.BlockCopy(sr.ToArray(), 0, irAlarms, 0, 512);
                    // 24 IR alarm slots of 21 bytes each: seven 3-byte entries of hour, minute and
                    // day mask. Slot k starts at 21 × k, so slot 2's entry 3 is at 42 + 9 = 51.
                    for (int irKey = 0; irKey < 24 && iAlarmCount < 30; irKey++)
                    {
                        // Each slot costs another serial request for its IR command; a slot that
                        // returns null adds no schedules even if times are stored for it.
                        KeySetItem sourceItem = ReadAlarmIRCode(irKey);
                        if (null != sourceItem)
                        {
                            for (int iday = 0; iday < 7; iday++)
                            {
                                byte alarmDays = 0;
                                alarmDays = irAlarms[21 * irKey + 3 * iday + 2];
                                // A zero day mask, or one with bit 7 set, marks the entry as
                                // unused.
                                if ((alarmDays == 0) || (alarmDays & 0x80) == 0x80)
                                {
                                    continue;
                                }

                                SchduleItem schduleItem = new SchduleItem();
                                int iksHour, iksMinute;
                                iksHour = irAlarms[21 * irKey + 3 * iday];
                                iksMinute = irAlarms[21 * irKey + 3 * iday + 1];
                                // Hour and minute are binary-coded decimal: 0x23 becomes 2 × 10 +
                                // 3 = 23. A decoded hour above 23 or minute above 59 makes the
                                // DateTime constructor throw, and nothing here catches it.
                                iksHour = (iksHour / 16) * 10 + iksHour % 16;
                                iksMinute = (iksMinute / 16) * 10 + iksMinute % 16;
                                // 00:00 is read as an unused entry in the IR and RS232 sections,
                                // so a schedule at midnight is not loaded.
                                if (iksHour == 0 && iksMinute == 0)
                                {
                                    continue;
                                }

                                // The day mask travels separately in iAlarmDays; the DateTime
                                // carries only hour and minute.
                                schduleItem.schduleTime = new DateTime(1900, 1, 1, iksHour, iksMinute, 0);
                                schduleItem.iAlarmDays = alarmDays;
                                iAlarmCount++;
                                // All entries of one slot share one KeySetItem instance, which
                                // lets SendSchedules match them to one command again.
                                schduleItem.keySetInfo = sourceItem;
                                // Each entry is added through a synchronous dispatcher call, so
                                // schedules appear in slot and entry order.
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules.Add(schduleItem);
                                    }
                                    ));
                            }
                        }
                    }
                    //RS232 codes
                    {
                        byte[] all232Alarms = new byte[512];
                        Buffer.BlockCopy(sr.ToArray(), 512, all232Alarms, 0, 512);
                        // One bulk request fetches all 24 RS232 alarm commands; their times are
                        // then matched to them by slot index.
                        KeySetItem[] r232SourceItems = ReadAlarmRS232Code();
                        for (int i232Key = 0; i232Key < 24 && iAlarmCount < 30; i232Key++)
                        {
                            KeySetItem r232SourceItem = r232SourceItems[i232Key];
                            if (null == r232SourceItem)
                            {
                                continue;
                            }
                            for (int iday = 0; iday < 7; iday++)
                            {
                                SchduleItem schduleItem = new SchduleItem();
                                byte alarmDays = 0;
                                alarmDays = all232Alarms[21 * i232Key + 3 * iday + 2];
                                if ((alarmDays == 0) || (alarmDays & 0x80) == 0x80)
                                {
                                    continue;
                                }

                                int iksHour, iksMinute;
                                iksHour = all232Alarms[21 * i232Key + 3 * iday];
                                iksMinute = all232Alarms[21 * i232Key + 3 * iday + 1];
                                iksHour = (iksHour / 16) * 10 + iksHour % 16;
                                iksMinute = (iksMinute / 16) * 10 + iksMinute % 16;
                                if (iksHour == 0 && iksMinute == 0)
                                {
                                    continue;
                                }

                                schduleItem.schduleTime = new DateTime(1900, 1, 1, iksHour, iksMinute, 0);
                                schduleItem.iAlarmDays = alarmDays;
                                iAlarmCount++;
                                schduleItem.keySetInfo = r232SourceItem;
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules.Add(schduleItem);
                                    }
                                    ));
                            }
                        }
                    }

                    //DC12V control codes
                    {
                        byte[] dv12Alarms = new byte[512];
                        // DC12V times are in the fourth block, at 512 × 3 = 1536; six slots are
                        // read from it.
                        Buffer.BlockCopy(sr.ToArray(), 512 * 3, dv12Alarms, 0, 512);
                        for (int dv12CurAlarm = 0; dv12CurAlarm < 6 && iAlarmCount < 30; dv12CurAlarm++)
                        {
                            for (int iday = 0; iday < 7; iday++)
                            {
                                byte alarmDays = 0;
                                alarmDays = dv12Alarms[21 * dv12CurAlarm + 3 * iday + 2];
                                // Besides the day mask, the top two bits of the hour byte must not
                                // both be clear; unlike the other sections, 00:00 is accepted
                                // here.
                                if ((alarmDays == 0) || (alarmDays & 0x80) == 0x80 || ((dv12Alarms[21 * dv12CurAlarm + 3 * iday] & 0xC0) == 0))
                                {
                                    continue;
                                }


                                SchduleItem schduleItem = new SchduleItem();
                                int iksHour, iksMinute;
                                // The flag bits are masked off before BCD decoding: 0x88 gives
                                // 0x08, hour 8.
                                iksHour = dv12Alarms[21 * dv12CurAlarm + 3 * iday] & 0x3f;
                                iksMinute = dv12Alarms[21 * dv12CurAlarm + 3 * iday + 1];
                                iksHour = (iksHour / 16) * 10 + iksHour % 16;
                                iksMinute = (iksMinute / 16) * 10 + iksMinute % 16;
                                schduleItem.schduleTime = new DateTime(1900, 1, 1, iksHour, iksMinute, 0);
                                schduleItem.iAlarmDays = alarmDays;
                                // DC12V schedules get a new KeySetItem per entry with "N/A" labels
                                // and no control code; FunctionType alone carries start or stop,
                                // and SendSchedules reads it back.
                                KeySetItem keyInfo = new KeySetItem();
                                keyInfo.IsUsed = true;
                                keyInfo.IsUserDefined = false;
                                keyInfo.IsHEX = false;
                                keyInfo.SerialPortCfg = string.Empty;
                                keyInfo.ModelName = "N/A";
                                keyInfo.DelayTime = 0;
                                keyInfo.ControlCode = string.Empty;
                                keyInfo.CommProtal = ControlType.DC12V;
                                keyInfo.BrandName = "N/A";
                                keyInfo.DeviceType = "N/A";
                                // Bit 7 of the hour byte chooses Start Voltage; an entry with only
                                // bit 6 set is Stop Voltage, so 0x48 is a stop at hour 8.
                                if ((dv12Alarms[21 * dv12CurAlarm + 3 * iday] & 0x80) != 0)
                                {
                                    keyInfo.FunctionType = "Start Voltage";
                                }
                                else
                                {
                                    keyInfo.FunctionType = "Stop Voltage";
                                }
                                iAlarmCount++;
                                schduleItem.keySetInfo = keyInfo;
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules.Add(schduleItem);
                                }
                                    ));
                            }
                        }
                    }

                }
            }
        }
        /// <summary>
        /// read DC12V-B information
        /// </summary>
        public static void ReadDV12InfoB()
        {
            if (m_Serial.IsOpen())
            {
                // Same request frame as ReadFirmWareVerB; this method reads the start of that
                // reply as DC12V settings.
                byte[] src = new byte[] { 0xBB, 0x23, 0x03, 0x70, 0x00, 0x01, 0x01, 0xFE, 0x1F };

                byte[] preCodes = new byte[4];
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    if (false == m_Serial.SendData(src, "Read B Model DV12V Code", false, false))
                    {
                        return;
                    }

                    preCodes = m_Serial.ReadData(0).ToArray();
                    if (preCodes.Length >= 521)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }

                if (preCodes.Length < 521)
                {
                    return;
                }
                using (MemoryStream sr = new MemoryStream(preCodes, 7, 512))
                {
                    if ((null != sr) && (512 == sr.Length))
                    {
                        // 30 bytes are copied but only the first 8 are used, one DC12V byte per
                        // key.
                        byte[] usDv12Ctrl = new byte[30];
                        Buffer.BlockCopy(sr.ToArray(), 0, usDv12Ctrl, 0, 30);

                        // This table always fills key names 9-16, whatever bIsMaster says.
                        for (int i = 1; i <= 8; i++)
                        {
                            var query = from v in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                                        where v.KeyName == (i + 8)
                                        select v;
                            AllKeyDetails keyDetail;
                            if (query.Any())
                            {
                                keyDetail = query.First();
                            }
                            else
                            {
                                keyDetail = new AllKeyDetails();
                            }
                            keyDetail.KeyName = i + 8;
                            // 0 means no DC12V action; 0x02 is stored as Start Voltage and any
                            // other nonzero value as Stop Voltage with code "0x01".
                            if (usDv12Ctrl[i - 1] != 0)
                            {
                                KeySetItem keySetItem = new KeySetItem();
                                keySetItem.IsUsed = true;
                                keySetItem.IsUserDefined = false;
                                keySetItem.IsHEX = false;
                                keySetItem.SerialPortCfg = string.Empty;
                                keySetItem.ModelName = "NA";
                                keySetItem.DelayTime = 0;
                                keySetItem.ControlCode = string.Empty;
                                keySetItem.CommProtal = ControlType.DC12V;
                                keySetItem.BrandName = "NA";
                                keySetItem.DeviceType = "Projector";
                                if (usDv12Ctrl[i - 1] == 0x02)
                                {
                                    keySetItem.FunctionType = "Start Voltage";
                                    keySetItem.ControlCode = "0x02";
                                }
                                else
                                {
                                    keySetItem.FunctionType = "Stop Voltage";
                                    keySetItem.ControlCode = "0x01";
                                }

                                // Earlier DC12V items of the key are not removed first, so each
                                // read appends another item.
                                keyDetail.SubKeySets.Add(keySetItem);
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    if (keyDetail.SubKeySets.Any() && !ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Contains(keyDetail))
                                    {
                                        ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Add(keyDetail);
                                    }
                                }
                                                    ));
                            }
                        
                        }
                    }
                }
            }
        }
        /// <summary>
        /// read firmware version of module A
        /// </summary>
        public static void ReadFirmWareVerA()
        {
            if (m_Serial.IsOpen())
            {
                // Same request frame as ReadDV12InfoA.
                byte[] src = new byte[] { 0xBB, 0x23, 0x03, 0x30, 0x00, 0x01, 0x01, 0xFE, 0x1F };

                byte[] preCodes = new byte[4];
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    if (false == m_Serial.SendData(src, "Read A Model FirmWare Version", false, false))
                    {
                        return;
                    }

                    preCodes = m_Serial.ReadData(0).ToArray();
                    if (preCodes.Length >= 521)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }

                if (preCodes.Length < 521)
                {
                    return;
                }
                using (MemoryStream sr = new MemoryStream(preCodes, 7, 512))
                {
                    if ((null != sr) && (512 == sr.Length))
                    {
                        // The version is the five bytes at payload offset 20 read as ASCII, stored
                        // as is, NUL characters included.
                        byte[] usVer = new byte[5];
                        Buffer.BlockCopy(sr.ToArray(), 20, usVer, 0, 5);
                        ConstValue.CurrentLocator.Main.FirmWareVerA = Encoding.ASCII.GetString(usVer);
                    }
                }
            }
        }
        
        /// <summary>
        /// read firmware version of module B
        /// </summary>
        public static void ReadFirmWareVerB()
        {
            if (m_Serial.IsOpen())
            {
                byte[] src = new byte[] { 0xBB, 0x23, 0x03, 0x70, 0x00, 0x01, 0x01, 0xFE, 0x1F };

                byte[] preCodes = new byte[4];
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    if (false == m_Serial.SendData(src, "Read B Model FirmWare Version", false, false))
                    {
                        return;
                    }

                    preCodes = m_Serial.ReadData(0).ToArray();
                    if (preCodes.Length >= 521)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }

                if (preCodes.Length < 521)
                {
                    return;
                }
                using (MemoryStream sr = new MemoryStream(preCodes, 7, 512))
                {
                    if ((null != sr) && (512 == sr.Length))
                    {
                        // Same extraction as ReadFirmWareVerA, from this request's reply and into
                        // FirmWareVerB.
                        byte[] usVer = new byte[5];
                        Buffer.BlockCopy(sr.ToArray(), 20, usVer, 0, 5);
                        ConstValue.CurrentLocator.Main.FirmWareVerB = Encoding.ASCII.GetString(usVer);
                    }
                }
            }
        }
        /// <summary>
        /// read firmWare version 
        /// </summary>
        public static void ReadFirmWareVer()
        {
            if (m_Serial.IsOpen())
            {
                byte[] src = new byte[] { 0xBB, 0x23, 0x03, 0xF0, 0x00, 0x01, 0x01, 0xFE, 0x1F };

                byte[] preCodes = new byte[4];
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    if (false == m_Serial.SendData(src, "Read B Model FirmWare Version", false, false))
                    {
                        return;
                    }

                    preCodes = m_Serial.ReadData(0).ToArray();
                    if (preCodes.Length >= 521)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }

                if (preCodes.Length < 521)
                {
                    return;
                }
                using (MemoryStream sr = new MemoryStream(preCodes, 7, 512))
                {
                    if ((null != sr) && (512 == sr.Length))
                    {
                        byte[] usVer = new byte[5];
                        // Here the five version bytes are at the start of the payload, and the
                        // text also goes into FirmWareVerA, replacing whatever ReadFirmWareVerA
                        // stored.
                        Buffer.BlockCopy(sr.ToArray(), 0, usVer, 0, 5);
                        ConstValue.CurrentLocator.Main.FirmWareVerA = Encoding.ASCII.GetString(usVer);
                    }
                }
            }
        }

        /// <summary>
        /// Read Decive status
        /// </summary>
        public static void ReadDeviceStatus()
        {
            // ReadFromDevice runs this first, because ReadIRCode, ReadRS232Code and ReadDV12InfoA
            // use bIsMaster to choose key names.
            if (m_Serial.IsOpen())
            {
                byte[] src = new byte[] { 0xBB, 0x23, 0x03, 0xF2, 0x00, 0x01, 0x01, 0xFE, 0x1F };

                byte[] preCodes = new byte[4];
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    if (false == m_Serial.SendData(src, "Read Decive status is master or not", false, false))
                    {
                        return;
                    }

                    preCodes = m_Serial.ReadData(0).ToArray();
                    if (preCodes.Length >= 521)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }

                if (preCodes.Length < 521)
                {
                    return;
                }
                using (MemoryStream sr = new MemoryStream(preCodes, 7, 512))
                {
                    if ((null != sr) && (512 == sr.Length))
                    {
                        byte[] usstatus = new byte[7];
                        Buffer.BlockCopy(sr.ToArray(), 0, usstatus, 0, 7);
                        // Only the exact seven characters "slave\n\r" at the start of the payload
                        // mark a slave; any other text, empty or garbled bytes included, sets
                        // master.
                        if (System.Text.Encoding.ASCII.GetString(usstatus).CompareTo("slave\n\r") != 0)
                            ConstValue.CurrentLocator.Main.bIsMaster = true;
                        else
                            ConstValue.CurrentLocator.Main.bIsMaster = false;
                        // The connection is marked as working only when a full reply was parsed; a
                        // failed read leaves both flags as they were.
                        ConstValue.CurrentLocator.Main.bIsConnectCom = true;
                    }
                }
            }
        }


        /// <summary>
        /// read Current data and time
        /// </summary>
        public static string ReadCurrentTime()
        {
            // Same reopen step as the write and read sequences, so the clock can be queried on its
            // own.
            if (m_Serial.IsOpen() == false)
            {
                m_Serial.Dispose();
                m_Serial = new SerialComm();
            }
            if (m_Serial.IsOpen())
            {
                byte[] src = new byte[] { 0xBB, 0x23, 0x04, 0x18, 0x00, 0x01, 0x01, 0xFE, 0x1F };

                byte[] preCodes = new byte[4];
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    if (false == m_Serial.SendData(src, "Read FirmWare Current Time", false, false))
                    {
                        return string.Empty;
                    }

                    preCodes = m_Serial.ReadData(0).ToArray();
                    if (preCodes.Length >= 521)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }

                if (preCodes.Length < 521)
                {
                    return string.Empty;
                }
                using (MemoryStream sr = new MemoryStream(preCodes, 7, 512))
                {
                    if ((null != sr) && (512 == sr.Length))
                    {
                        byte[] usDateTime = new byte[5];
                        // Five BCD bytes at payload offset 8: year, month, day, hour, minute.
                        Buffer.BlockCopy(sr.ToArray(), 8, usDateTime, 0, 5);
                        int iYear = usDateTime[0];
                        // Each byte is decoded as tens nibble × 10 + units nibble, and the year
                        // also gets 2000 added: a month byte 0x12 becomes 1 × 10 + 2 = 12.
                        iYear = iYear / 16 * 10 + iYear % 16+2000;
                        int iMonth = usDateTime[1];
                        iMonth = iMonth / 16 * 10 + iMonth % 16;
                        int iDay = usDateTime[2];
                        iDay = iDay / 16 * 10 + iDay % 16;
                        int iHour = usDateTime[3];
                        iHour = iHour / 16 * 10 + iHour % 16;
                        int iMinute = usDateTime[4];
                        iMinute = iMinute / 16 * 10 + iMinute % 16;
                        // Built as hour:minute, two spaces, day-month-year, without zero padding:
                        // hour 0x09 and minute 0x05 give "9:5".
                        string strDateandTime = iHour.ToString() + ":" + iMinute.ToString() + "  ";
                        strDateandTime += iDay.ToString()+"-"+iMonth.ToString()+"-"+iYear.ToString();

                        return strDateandTime;
                    }
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// read DC12V information,not include firmware version,current time of device,alarm DC12V control code
        /// </summary>
        public static void ReadDV12InfoA()
        {

            if (m_Serial.IsOpen())
            {
                // Same request frame as ReadFirmWareVerA; only the first 256 payload bytes are
                // used below.
                byte[] src = new byte[] { 0xBB, 0x23, 0x03, 0x30, 0x00, 0x01, 0x01, 0xFE, 0x1F };

                byte[] preCodes = new byte[4];
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    if (false == m_Serial.SendData(src, "Read A Model DV12V Code", false, false))
                    {
                        return;
                    }

                    preCodes = m_Serial.ReadData(0).ToArray();
                    if (preCodes.Length >= 521)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }

                if (preCodes.Length < 521)
                {
                    return;
                }
                using (MemoryStream sr = new MemoryStream(preCodes, 7, 512))
                {
                    if ((null != sr) && (512 == sr.Length))
                    {
                        // Index i maps to key name i on a master and i + 8 on a slave.
                        int iKeyCurrent = 0;
                        if (ConstValue.CurrentLocator.Main.bIsMaster == false)
                        {
                            iKeyCurrent = 8;
                        }

                        // Offsets used below: 0-7 DC12V action per key, 20-27 backlight mode, a
                        // membership row at 30 + 10 × k for key k + 1, 110-117 light time, and
                        // relay bytes at 120 + 5 × (key - 1) + 1..4.
                        byte[] usDv12Ctrl = new byte[256];
                        Buffer.BlockCopy(sr.ToArray(), 0, usDv12Ctrl, 0, 256);

                        for (int i = 1; i <= 8; i++)
                        {
                            //add back light here
                            var lights = from v in ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights
                                         where (v.blKeyName == (iKeyCurrent + i))
                                         select v;
                            // A BackLight entry in group 0 is created only for keys that have
                            // none, using the mode byte at 20 + i - 1; keys that already have an
                            // entry keep their stored mode and group.
                            if (lights.Any() == false)
                            {
                                BackLight tempLight = new BackLight();
                                tempLight.blKeyName = i + iKeyCurrent;
                                tempLight.blMode = usDv12Ctrl[20 + i - 1];
                                tempLight.blGroup = 0;
                                // BackLight and BackLightEX lists are changed on the calling
                                // thread, while additions to CurKeySets go through the dispatcher.
                                ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights.Add(tempLight);
                            }
                        }

                        // Group numbers are handed out from 1 in key order. A key with mode byte 2
                        // whose light is still in group 0 opens a group, and every key marked 2 in
                        // its row joins it, overwriting an earlier group. If keys 1 and 3 are in
                        // mode 2 and key 1's row marks key 3, both get group 1, and key 3 is then
                        // skipped as already grouped.
                        int iCurrentGroup = 1;
                        for (int backArr = 0; backArr < 8; backArr++)
                        {
                            if (usDv12Ctrl[20 + backArr] == 2)
                            {
                                var lights = from v in ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights
                                             where (v.blKeyName == (backArr + 1 + iKeyCurrent))
                                             select v;
                                if (lights.Any() && lights.First().blGroup == 0)
                                {
                                    lights.First().blGroup = iCurrentGroup;
                                    for (int backArrInGroup = 0; backArrInGroup < 8; backArrInGroup++)
                                    {
                                        // Row entries are read at 30 + 10 × backArr + j; only the
                                        // first 8 bytes of each 10-byte row are looked at.
                                        if (usDv12Ctrl[30 + backArr * 10 + backArrInGroup] == 2)
                                        {
                                            var lightsInGroup = from v in ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights
                                                                where (v.blKeyName == (backArrInGroup + 1 + iKeyCurrent))
                                                                select v;
                                            if (lightsInGroup.Any())
                                                lightsInGroup.First().blGroup = iCurrentGroup;
                                        }
                                    }
                                    iCurrentGroup++;
                                }
                            }
                        }
                        //add light time
                        for (int iLightTime = 1; iLightTime <= 8; iLightTime++)
                        {
                            // One BackLightEX is appended per key on every read, without looking
                            // for an existing one; a stored 0xFF is read as 0.
                            BackLightEX exBackArr = new BackLightEX();
                            exBackArr.blKeyName = iLightTime + iKeyCurrent;
                            exBackArr.nStateTime = usDv12Ctrl[110 + iLightTime - 1];
                            if (exBackArr.nStateTime == 0xFF)
                            {
                                exBackArr.nStateTime = 0;
                            }
                            ConstValue.CurrentLocator.Main.AppConfigs.LightEX.backLightEXs.Add(exBackArr);
                        }
                        for (int i = 1; i <= 8; i++)
                        {
                            var query = from value in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                                        where (value.KeyName == (i + iKeyCurrent))
                                        select value;
                            AllKeyDetails keyDetail;
                            //find the each modle's DC12V-control code and mode
                            if (query.Any())
                            {
                                keyDetail = query.First();
                            }
                            else
                            {
                                keyDetail = new AllKeyDetails();
                            }
                            keyDetail.KeyName = i + iKeyCurrent;

                            // Same DC12V decoding as ReadDV12InfoB, but for the key names chosen
                            // by iKeyCurrent.
                            if (usDv12Ctrl[i - 1] != 0)
                            {
                                KeySetItem keySetItem = new KeySetItem();
                                keySetItem.IsUsed = true;
                                keySetItem.IsUserDefined = false;
                                keySetItem.IsHEX = false;
                                keySetItem.SerialPortCfg = string.Empty;
                                keySetItem.ModelName = "N/A";
                                keySetItem.DelayTime = 0;
                                keySetItem.ControlCode = string.Empty;
                                keySetItem.CommProtal = ControlType.DC12V;
                                keySetItem.BrandName = "N/A";
                                keySetItem.DeviceType = "N/A";
                                if (usDv12Ctrl[i - 1] == 0x02)
                                {
                                    keySetItem.FunctionType = "Start Voltage";
                                    keySetItem.ControlCode = "0x02";
                                }
                                else
                                {
                                    keySetItem.FunctionType = "Stop Voltage";
                                    keySetItem.ControlCode = "0x01";
                                }

                                keyDetail.SubKeySets.Add(keySetItem);

                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    if (keyDetail.SubKeySets.Any() && !ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Contains(keyDetail))
                                    {
                                        ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Add(keyDetail);
                                    }
                                }
                                    ));
                            }
                        }
                        for (int iRelayBtn = 1; iRelayBtn <= 8; iRelayBtn++)//add relay buttons
                        {
                            var relayKey = from value in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                                           where (value.KeyName == (iRelayBtn + iKeyCurrent))
                                           select value;
                            AllKeyDetails keyDetail;
                            if (relayKey.Any())
                            {
                                keyDetail = relayKey.First();
                            }
                            else
                            {
                                keyDetail = new AllKeyDetails();
                            }
                            keyDetail.KeyName = iRelayBtn + iKeyCurrent;
                            for (int iRelaykey = 1; iRelaykey <= 4; iRelaykey++)
                            {
                                // For key 2, relay 3 is byte 120 + 5 + 3 = 128; the first byte of
                                // each five-byte group is never read.
                                int iRelayKeyIndex = 120 + 5 * (iRelayBtn - 1) + iRelaykey;
                                // 0 and 0xFF mean no relay action. Values 1-4 map to on, off,
                                // sustain and cycle with codes "01" to "04"; any other value still
                                // adds an item, with no FunctionType and an empty control code.
                                if (usDv12Ctrl[iRelayKeyIndex] != 0 && usDv12Ctrl[iRelayKeyIndex] != 0xFF)
                                {
                                    KeySetItem ksItem = new KeySetItem();
                                    ksItem.IsUsed = true;
                                    ksItem.IsUserDefined = true;
                                    ksItem.SerialPortCfg = "9600,0,1,8";
                                    ksItem.ModelName = "IPA T RLY4";
                                    ksItem.DelayTime = 0;
                                    ksItem.ControlCode = string.Empty;
                                    // Stored as an RS232 item with fixed serial settings; its
                                    // DeviceType "relay link" is what WriteToDevice uses to leave
                                    // these items out of the RS232 table it writes.
                                    ksItem.CommProtal = ControlType.RS232;
                                    ksItem.BrandName = "magic";
                                    ksItem.DeviceType = "relay link";
                                    switch (iRelaykey)
                                    {
                                        case 1:
                                            if (usDv12Ctrl[iRelayKeyIndex] == 0x01)
                                            {
                                                ksItem.FunctionType = "relay1_on";
                                                ksItem.ControlCode = "01";
                                            }
                                            else if (usDv12Ctrl[iRelayKeyIndex] == 0x02)
                                            {
                                                ksItem.FunctionType = "relay1_off";
                                                ksItem.ControlCode = "02";
                                            }
                                            else if (usDv12Ctrl[iRelayKeyIndex] == 0x03)
                                            {
                                                ksItem.FunctionType = "relay1_sustain";
                                                ksItem.ControlCode = "03";
                                            }
                                            else if (usDv12Ctrl[iRelayKeyIndex] == 0x04)
                                            {
                                                ksItem.FunctionType = "relay1_cycle";
                                                ksItem.ControlCode = "04";
                                            }
                                            break;
                                        case 2:
                                            if (usDv12Ctrl[iRelayKeyIndex] == 0x01)
                                            {
                                                ksItem.FunctionType = "relay2_on";
                                                ksItem.ControlCode = "01";
                                            }
                                            else if (usDv12Ctrl[iRelayKeyIndex] == 0x02)
                                            {
                                                ksItem.FunctionType = "relay2_off";
                                                ksItem.ControlCode = "02";
                                            }
                                            else if (usDv12Ctrl[iRelayKeyIndex] == 0x03)
                                            {
                                                ksItem.FunctionType = "relay2_sustain";
                                                ksItem.ControlCode = "03";
                                            }
                                            else if (usDv12Ctrl[iRelayKeyIndex] == 0x04)
                                            {
                                                ksItem.FunctionType = "relay2_cycle";
                                                ksItem.ControlCode = "04";
                                            }
                                            break;
                                        case 3:
                                            if (usDv12Ctrl[iRelayKeyIndex] == 0x01)
                                            {
                                                ksItem.FunctionType = "relay3_on";
                                                ksItem.ControlCode = "01";
                                            }
                                            else if (usDv12Ctrl[iRelayKeyIndex] == 0x02)
                                            {
                                                ksItem.FunctionType = "relay3_off";
                                                ksItem.ControlCode = "02";
                                            }
                                            else if (usDv12Ctrl[iRelayKeyIndex] == 0x03)
                                            {
                                                ksItem.FunctionType = "relay3_sustain";
                                                ksItem.ControlCode = "03";
                                            }
                                            else if (usDv12Ctrl[iRelayKeyIndex] == 0x04)
                                            {
                                                ksItem.FunctionType = "relay3_cycle";
                                                ksItem.ControlCode = "04";
                                            }
                                            break;
                                        case 4:
                                            if (usDv12Ctrl[iRelayKeyIndex] == 0x01)
                                            {
                                                ksItem.FunctionType = "relay4_on";
                                                ksItem.ControlCode = "01";
                                            }
                                            else if (usDv12Ctrl[iRelayKeyIndex] == 0x02)
                                            {
                                                ksItem.FunctionType = "relay4_off";
                                                ksItem.ControlCode = "02";
                                            }
                                            else if (usDv12Ctrl[iRelayKeyIndex] == 0x03)
                                            {
                                                ksItem.FunctionType = "relay4_sustain";
                                                ksItem.ControlCode = "03";
                                            }
                                            else if (usDv12Ctrl[iRelayKeyIndex] == 0x04)
                                            {
                                                ksItem.FunctionType = "relay4_cycle";
                                                ksItem.ControlCode = "04";
                                            }
                                            break;
                                    }
                                    keyDetail.SubKeySets.Add(ksItem);
                                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        if (keyDetail.SubKeySets.Any() && !ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Contains(keyDetail))
                                        {
                                            ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Add(keyDetail);
                                        }
                                    }
                                        ));
                                }
                            }
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// read DV12-trigger- action alarm
        /// </summary>
        public static byte[] ReadDV12Alarm()
        {
            // Returns eight zero bytes when the port is closed, null when no reply of at least 521
            // bytes arrives, and otherwise the first eight payload bytes.
            byte[] arrDV12 = new byte[8];
            if (true == m_Serial.IsOpen())
            {
                // Same request frame as ReadFirmWareVer.
                byte[] src = new byte[] { 0xBB, 0x23, 0x03, 0xF0, 0x00, 0x01, 0x01, 0xFE, 0x1F };

                byte[] buffer = new byte[4];
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    m_Serial.SendData(src, "Read Alarm Key DC12V Code", false, false);

                    buffer = m_Serial.ReadData(0).ToArray();
                    if (buffer.Length >= 521)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }

                if (buffer.Length < 521)
                {
                    return null;
                }
                using (MemoryStream sr = new MemoryStream(buffer, 7, 512))
                {
                    if ((null != sr) && (512 == sr.Length))
                    {
                        Buffer.BlockCopy(sr.ToArray(), 0, arrDV12, 0, 8);
                    }
                }
            }

            return arrDV12;
        }

        /// <summary>
        /// read IR code according to index
        /// </summary>
        /// <param name="iKey"></param>
        public static void ReadIRCode(int iKey)
        {
            if (true == m_Serial.IsOpen())
            {
                // Address from iKey as passed in; the slave offset below only changes the model's
                // key name.
                byte[] addr = ProtocolDate.GetAddress(iKey, ControlType.IR, 0, false);
                byte[] src = new byte[] { 0xBB, 0x23, addr[2], addr[1], addr[0], 0x03, 0x03, 0xFE, 0x1F };

                byte[] preCodes = new byte[4];
                if (ConstValue.CurrentLocator.Main.bIsMaster == false)
                {
                    iKey += 8;
                }
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    // A failed send goes straight to the next attempt, without the 500 ms pause.
                    if (false == m_Serial.SendData(src, "Read Key " + iKey + " IR Code", false, false))
                    {
                        continue;
                    }
                    preCodes = m_Serial.ReadData(0).ToArray();
                    // 1545 = 7 + 3 × 512: the key's three IR slots.
                    if (preCodes.Length >= 1545)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }

                if (preCodes.Length < 1545)
                {
                    return;
                }
                using (MemoryStream sr = new MemoryStream(preCodes, 7, 512 * 3))
                {
                    if ((null != sr) && (512 * 3 == sr.Length))
                    {
                        AllKeyDetails keyDetail;
                        var query = from v in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                                    where v.KeyName == iKey
                                    select v;
                        if (query.Any())
                        {
                            keyDetail = query.First();
                        }
                        else
                        {
                            keyDetail = new AllKeyDetails();
                        }
                        keyDetail.KeyName = iKey;

                        for (int irIndex = 0; irIndex < 3; irIndex++)
                        {
                            byte[] irCode = new byte[512];
                            Buffer.BlockCopy(sr.ToArray(), irIndex * 512, irCode, 0, 512);
                            // A slot whose first two bytes sum to zero is empty; it is skipped and
                            // does not affect TranMode.
                            if ((irCode[0] + irCode[1]) == 0)
                            {
                                continue;
                            }
                            // Byte 10 is the transmit mode: 0 Sequential, 1 Simultaneous, anything
                            // else Repeat; the last non-empty slot decides the key's mode.
                            if (irCode[10] == 0)
                            {
                                keyDetail.TranMode = TransmitMode.Sequential;
                            }
                            else if (irCode[10] == 1)
                            {
                                keyDetail.TranMode = TransmitMode.Simultaneous;
                            }
                            else
                            {
                                keyDetail.TranMode = TransmitMode.Repeat;
                            }
                            KeySetItem ksItem = new KeySetItem();
                            if (irCode[10] == 1)
                            {
                                ksItem.DelayTime = irCode[2];
                            }
                            else
                            {
                                ksItem.DelayTime = 0;
                            }
                            ksItem.IsUserDefined = Convert.ToBoolean(irCode[4]);
                            ksItem.IsUsed = true;
                            ksItem.IsHEX = true;
                            ksItem.IsShared = Convert.ToBoolean(irCode[5]);
                            int iKeyId = irCode[9] << 24 | irCode[8] << 16 | irCode[7] << 8 | irCode[6];
                            ksItem.SerialPortCfg = "";
                            ksItem.CommProtal = ControlType.IR;
                            // The control code is the hex dump of the whole slot, as in
                            // ReadAlarmIRCode.
                            ksItem.ControlCode = BitConverter.ToString(irCode).Replace("-", " ");

                            if (iKeyId == 0)
                            {
                                ksItem.Id = 0;
                                ksItem.DeviceType = "Unknown";
                                ksItem.ModelName = "Unknown";
                                ksItem.BrandName = "Unknown";
                                ksItem.FunctionType = "Unknown";
                            }
                            else
                            {
                                KeySetItem dbKeySetItem = SQLiteDBInterface.GetKeyInfoFromDB(iKeyId, ControlType.IR, ksItem.IsUserDefined,ksItem.IsShared);
                                if (null == dbKeySetItem)
                                {
                                    ksItem.Id = 0;
                                    ksItem.DeviceType = "Unknown";
                                    ksItem.ModelName = "Unknown";
                                    ksItem.BrandName = "Unknown";
                                    ksItem.FunctionType = "Unknown";
                                    ksItem.UpLoadInfo = string.Empty;
                                    ksItem.UpLoadIP = string.Empty;
                                }
                                else
                                {
                                    // A database match brings ID, labels and serial settings, but
                                    // the control code stays the bytes read from the device.
                                    ksItem.Id = iKeyId;
                                    ksItem.DeviceType = dbKeySetItem.DeviceType;
                                    ksItem.ModelName = dbKeySetItem.ModelName;
                                    ksItem.BrandName = dbKeySetItem.BrandName;
                                    ksItem.FunctionType = dbKeySetItem.FunctionType;
                                    ksItem.SerialPortCfg = dbKeySetItem.SerialPortCfg;
                                    ksItem.UpLoadInfo = dbKeySetItem.UpLoadInfo;
                                    ksItem.UpLoadIP = dbKeySetItem.UpLoadIP;
                                    ksItem.IsHEX = dbKeySetItem.IsHEX;
                                }
                            }

                            keyDetail.SubKeySets.Add(ksItem);
                        }
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                if (keyDetail.SubKeySets.Any() && !ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Contains(keyDetail))
                                {
                                    ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Add(keyDetail);
                                }
                            }
                            ));
                    }
                }
            }
        }

        /// <summary>
        /// learn IR-code
        /// </summary>
        public static string LearnIRCode()
        {
            if (m_Serial.IsOpen() == false)
            {
                m_Serial.Dispose();
                m_Serial = new SerialComm();
            }
            if (m_Serial.IsOpen())
            {
                // Sent through SendDataValue; the device is expected to echo the request byte for
                // byte.
                byte[] LearnIrCmd = new byte[] { 0xAA, 0xA0, 0x00, 0x00, 0x00, 0x17, 0x17, 0xFE, 0x1F };

                byte[] buffer = new byte[4];
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    if (true == m_Serial.SendDataValue(LearnIrCmd, "Send Learm IR Cmd"))
                    {
                        buffer = m_Serial.ReadData(0).ToArray();
                        // Only a reply of the same length with every byte equal counts as the
                        // echo.
                        if (buffer.Length == LearnIrCmd.Length)
                        {
                            bool bIsCorrect = true;
                            for (int index = 0; index < buffer.Length; index++)
                            {
                                if (buffer[index] != LearnIrCmd[index])
                                {
                                    bIsCorrect = false;
                                    break;
                                }
                            }
                            if (true == bIsCorrect)
                            {
                                break;
                            }
                        }
                        // After the fifth attempt without an echo the method gives up with an
                        // empty string. This test and the 1 s pause run only after SendDataValue
                        // succeeded; if every send fails, the loop just ends and the method goes
                        // on to wait for a status string.
                        if (iRetryCount == 4)
                        {
                            return string.Empty;
                        }
                        Thread.Sleep(1000);
                    }
                }

                // Polls ReadStringData until it returns any text, with no attempt limit, so this
                // blocks until the device says something; the text must contain "ok"
                // (case-sensitive) or the result is empty.
                string strErrorCode = m_Serial.ReadStringData();
                while (strErrorCode.Length <= 0)
                {
                    strErrorCode = m_Serial.ReadStringData();
                }
                if (false == strErrorCode.Contains("ok"))
                {
                    return string.Empty;
                }

                // Once learning reported success, a second request fetches the learned code.
                byte[] ReadIrcodeCmd = new byte[] { 0xBB, 0x23, 0x03, 0x2E, 0x00, 0x01, 0x01, 0xFE, 0x1F };
                for (int iRetryCount = 0; iRetryCount < m_retryTimes; iRetryCount++)
                {
                    m_Serial.SendData(ReadIrcodeCmd, "Read Learn IR Code", false, false);

                    buffer = m_Serial.ReadData(0).ToArray();
                    if (buffer.Length >= 521)
                    {
                        break;
                    }

                    Thread.Sleep(500);
                }

                if (buffer.Length < 521)
                {
                    return string.Empty;
                }
                string strIRCode = string.Empty;
                // Every byte after the first seven becomes two uppercase hex digits and a space,
                // bytes past 512 included: a 521-byte reply gives 514 × 3 = 1542 characters with a
                // trailing space.
                for (int i = 7; i < buffer.Length; i++)
                {
                    strIRCode += buffer[i].ToString("X2") + " ";
                }
                return strIRCode;
            }
            return string.Empty;
        }

        /// <summary>
        /// Send all code to device
        /// </summary>
        public static int WriteToDevice()
        {
            // Counts the stages reached: 0 when no port could be opened, 1 after the device
            // status, 2 after the RS232 table, 3 after IR, 4 after DC12V, and 123456 once clock
            // and schedules were sent too. A cancel or a failed RS232 send returns the count
            // reached so far.
            int iRet = 0;
            if (m_Serial.IsOpen() == false)
            {
                m_Serial.Dispose();
                m_Serial = new SerialComm();
            }
            if (m_Serial.IsOpen())
            {
                IsCancel = false;
                // ReadFromDevice sets this to true; writing sets it to false before any frame is
                // sent.
                m_Serial.IsReadMode = false;

                // The result is not checked: the sequence goes on even if this send fails.
                SendDeviceStatus();
                iRet++;

                // 8 keys × 384 bytes = 3072, the size SendKeySetting copies.
                using (MemoryStream objMemory = new MemoryStream(8 * 384))
                {
                    for (int i = 1; i <= 8; i++)
                    {
                        // Device slots are numbered 1-8 while the model uses key names 9-16 on a
                        // slave; SerialSetting receives the slot number i.
                        int iKeyCurrent = i;
                        if (ConstValue.CurrentLocator.Main.bIsMaster == false)
                        {
                            iKeyCurrent = i + 8;
                        }
                        var query = from v in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                                    where v.KeyName == (iKeyCurrent)
                                    select v;
                        if (query.Any())
                        {
                            // Only used RS232 items are written, and relay items from
                            // ReadDV12InfoA (DeviceType "relay link") are left out. A key with
                            // none gets 384 zero bytes so the following keys keep their offsets.
                            var SPCode = from subKeys in query.First().SubKeySets
                                         where (subKeys.CommProtal == ControlType.RS232 && subKeys.IsUsed && subKeys.DeviceType != "relay link")
                                         select subKeys;
                            if (SPCode.Any())
                            {
                                objMemory.Write(SerialSetting(i, query.First().TranMode, new ObservableCollection<KeySetItem>(SPCode)), 0, 384);
                            }
                            else
                            {
                                objMemory.Write(new byte[384], 0, 384);
                            }
                        }
                        else
                        {
                            objMemory.Write(new byte[384], 0, 384);
                        }

                        // Polled once per key after its block is written; on cancel the partly
                        // filled stream is discarded unsent.
                        if (IsCancel == true)
                        {
                            return iRet;
                        }
                        m_iCountOfCode += 1;
                    }

                    // A failed RS232 send stops the whole sequence with 1.
                    if (false == SendKeySetting(objMemory))
                    {
                        return iRet;
                    }
                }

                iRet++;

                // 8 keys × 3 slots × 512 bytes = 12288; SendIRKeySetting splits it into two halves
                // of four keys.
                using (MemoryStream objIrMemory = new MemoryStream(8 * 512 * 3))
                {
                    for (int i = 1; i <= 8; i++)
                    {
                        int iKeyCurrent = i;
                        if (ConstValue.CurrentLocator.Main.bIsMaster == false)
                        {
                            iKeyCurrent = i + 8;
                        }
                        var query = from v in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                                    where v.KeyName == (iKeyCurrent)
                                    select v;
                        if (query.Any())
                        {
                            var IRCode = from subKeys in query.First().SubKeySets
                                         where (subKeys.CommProtal == ControlType.IR && subKeys.IsUsed)
                                         select subKeys;
                            if (IRCode.Any())
                            {
                                int iCodeCount = 0;
                                foreach (KeySetItem ksItem in IRCode)
                                {
                                    if (IsCancel == true)
                                    {
                                        return iRet;
                                    }

                                    // Each used IR item takes the next 512-byte slot, and its
                                    // position is passed to IRSetting as the slot index. The
                                    // layout needs at most three IR items per key: the padding
                                    // below only fills up to three, and nothing here drops a
                                    // fourth item, which would shift every later key's slots.
                                    objIrMemory.Write(IRSetting(i, iCodeCount, query.First().TranMode, ksItem), 0, 512);

                                    iCodeCount++;
                                }
                                for (int iCodeCountHas = iCodeCount; iCodeCountHas < 3; iCodeCountHas++)
                                {
                                    if (IsCancel == true)
                                    {
                                        return iRet;
                                    }
                                    objIrMemory.Write(new byte[512], 0, 512);
                                }
                            }
                            else
                            {
                                for (int iIndex = 0; iIndex < 3; iIndex++)
                                {
                                    if (IsCancel == true)
                                    {
                                        return iRet;
                                    }
                                    objIrMemory.Write(new byte[512], 0, 512);
                                }
                            }
                        }
                        else
                        {
                            for (int iIndex = 0; iIndex < 3; iIndex++)
                            {
                                if (IsCancel == true)
                                {
                                    return iRet;
                                }
                                objIrMemory.Write(new byte[512], 0, 512);
                            }
                        }
                        m_iCountOfCode += 1;
                    }

                    // The IR send result is ignored, so the sequence goes on to DC12V even if it
                    // fails.
                    SendIRKeySetting(objIrMemory);
                }

                iRet++;
                // One byte per key for the DC12V control and send mode, both starting at 0x00.
                byte[] vDC12CtrlCode = new byte[8];
                byte[] vDC12SendCodeMode = new byte[8];
                for (int i = 1; i <= 8; i++)
                {
                    vDC12CtrlCode[i - 1] = 0x00;
                    vDC12SendCodeMode[i - 1] = 0x00;
                    int iKeyCurrent = i;
                    if (ConstValue.CurrentLocator.Main.bIsMaster == false)
                    {
                        iKeyCurrent = i + 8;
                    }
                    var query = from v in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                                where v.KeyName == (iKeyCurrent)
                                select v;

                    //initalizes DC12V code mode which is send to device according default mode is not send 
                    if (query.Any())
                    {
                        // 0xA5 marks a key whose transmit mode is Sequential; all other modes keep
                        // 0x00.
                        if (query.First().TranMode == TransmitMode.Sequential)
                            vDC12SendCodeMode[i - 1] = 0xA5;
                        var DC12VCode = from subKeys in query.First().SubKeySets
                                        where (subKeys.CommProtal == ControlType.DC12V && subKeys.IsUsed)
                                        select subKeys;
                        if (DC12VCode.Any())
                        {
                            // Only the first used DC12V item counts: Start Voltage becomes 0x02,
                            // Stop Voltage 0x01, and any other FunctionType leaves 0x00.
                            if (DC12VCode.First().FunctionType == "Start Voltage")
                            {
                                vDC12CtrlCode[i - 1] = 0x02;
                            }
                            else if (DC12VCode.First().FunctionType == "Stop Voltage")
                            {
                                vDC12CtrlCode[i - 1] = 0x01;
                            }
                        }
                    }
                    m_iCountOfCode +=1;
                }
                // In this stage cancel is checked once after all eight keys, not per key.
                if (IsCancel == true)
                {
                    return iRet;
                }
                SendDV12CodeAndMode(vDC12SendCodeMode, vDC12CtrlCode, 0);

                iRet++;
                if (IsCancel == true)
                {
                    return iRet;
                }
                // Clock and schedules go last and their results are not checked; 123456 only says
                // the sequence ran to the end.
                SendCurrentDateTime();
                SendSchedules();
                iRet = 123456;
            }
            return iRet;
        }

        /// <summary>
        /// send the schedules as ReadSchedule reads them back: each IR / RS232 command gets an alarm code slot
        /// (24 of each), DC12V times fill the 6 DC12V slots; a slot holds up to 7 times
        /// </summary>
        private static void SendSchedules()
        {
            // Distinct IR and RS232 commands used by schedules, in first-seen order; a command's
            // position becomes the number in its FuncID and its alarm slot.
            List<KeySetItem> irCodes = new List<KeySetItem>();
            List<KeySetItem> rs232Codes = new List<KeySetItem>();
            List<AlarmDate> alarmIR = new List<AlarmDate>();
            List<AlarmDate> alarmRS232 = new List<AlarmDate>();
            List<AlarmDate> alarmDV12 = new List<AlarmDate>();
            List<string> alarmFuncID = new List<string>();
            List<ControlType> lstControlType = new List<ControlType>();
            // Schedules are handled in collection order, and that order decides which 24 commands
            // per type get slots.
            foreach (SchduleItem item in ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules)
            {
                ControlType type = item.keySetInfo.CommProtal;
                // Days is cast to byte, the width ReadSchedule reads the day mask from.
                AlarmDate alarm = new AlarmDate() { Hour = item.schduleTime.Hour, Minute = item.schduleTime.Minute, Days = (byte)item.iAlarmDays };
                if (type == ControlType.DC12V)
                {
                    alarm.IsStartVoltage = (item.keySetInfo.FunctionType == "Start Voltage");
                    // DC12V alarms are numbered in groups of seven: alarms 0-6 get FuncID
                    // "DC12V0", 7-13 "DC12V1", matching the seven entries per slot ReadSchedule
                    // reads.
                    alarm.FuncID = "DC12V" + (alarmDV12.Count / 7);
                    alarmDV12.Add(alarm);
                }
                else
                {
                    List<KeySetItem> codes = (type == ControlType.IR) ? irCodes : rs232Codes;
                    // Commands are matched with List.Contains, which uses KeySetItem's Equals;
                    // schedules loaded by ReadSchedule share one instance per slot, so they map
                    // back to one command.
                    if (!codes.Contains(item.keySetInfo))
                    {
                        // A 25th distinct command of a type is dropped together with all its
                        // schedules, since continue also skips the FuncID bookkeeping below.
                        if (codes.Count >= 24)
                        {
                            continue;
                        }
                        codes.Add(item.keySetInfo);
                    }
                    // FuncID is the enum name plus the command's index: the third distinct IR
                    // command gives "IR2".
                    alarm.FuncID = type.ToString() + codes.IndexOf(item.keySetInfo);
                    ((type == ControlType.IR) ? alarmIR : alarmRS232).Add(alarm);
                }
                // alarmFuncID and lstControlType stay parallel: each new FuncID is added once,
                // together with its type.
                if (!alarmFuncID.Contains(alarm.FuncID))
                {
                    alarmFuncID.Add(alarm.FuncID);
                    lstControlType.Add(type);
                }
            }

            using (MemoryStream objIrMemory = new MemoryStream(24 * 512))
            {
                for (int i = 0; i < 24; i++)
                {
                    // All 24 alarm IR slots are always written, unused ones as 512 zero bytes,
                    // because SendAlarmIRKey sends the stream in two fixed halves of 12 slots.
                    objIrMemory.Write(i < irCodes.Count ? IRSetting(1, i, TransmitMode.Alarm, irCodes[i], true) : new byte[512], 0, 512);
                }
                SendAlarmIRKey(objIrMemory);
            }
            // RS232 alarm commands go next, then the alarm table; none of the three send results
            // is checked.
            SendAlarmRS232Code(new ObservableCollection<KeySetItem>(rs232Codes));
            SendAlarmSetting(alarmIR, alarmRS232, alarmDV12, alarmFuncID, lstControlType);
        }

        /// <summary>
        /// read  information from device
        /// </summary>
        public static int ReadFromDevice()
        {
            // Returns 1 when the read sequence ran to its end and 0 when no port could be opened
            // or a cancel arrived during the IR reads; failures inside the individual reads do not
            // change the result.
            int iRet = 0;

            if (m_Serial.IsOpen() == false)
            {
                try
                {
                    // Only IOException from the rebuild is swallowed; any other exception reaches
                    // the caller.
                    m_Serial.Dispose();
                    m_Serial = new SerialComm();
                }
                catch (System.IO.IOException)
                {
                }
            }

            if (m_Serial.IsOpen())
            {
                m_Serial.IsReadMode = true;
                IsCancel = false;
 
                // Must come first: it sets bIsMaster, which the reads below use to map slots 1-8
                // to key names 1-8 or 9-16.
                ReadDeviceStatus();
                for (int i = 1; i <= 8; i++)
                {
                    // Cancel is polled only between the per-key IR reads; the later steps run to
                    // completion once started.
                    if (IsCancel == true)
                    {
                        return iRet;
                    }

                    ReadIRCode(i);
                }

                // One bulk request for all eight keys' RS232 commands, then DC12V, backlight and
                // relay settings, then schedules, which make further alarm reads of their own.
                ReadRS232Code();

                ReadDV12InfoA();

                ReadSchedule();

                iRet = 1;
            }
            return iRet;
        }
    }
}
