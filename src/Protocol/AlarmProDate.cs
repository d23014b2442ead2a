using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using System.IO;
using Torbetor.Common;
using Torbetor.Model;


namespace Torbetor.Protocol
{
    /// <summary>
    /// One alarm time of the schedule
    /// </summary>
    public class AlarmDate
    {
        /// <summary>
        /// Plain decimal values; SetAlarms stores them as BCD, so each must be 0..99.
        /// </summary>
        public int Hour;
        public int Minute;
        public byte Days;               //day bits, as SchduleItem.iAlarmDays
        public bool IsStartVoltage;     //DC12V only: Start Voltage or Stop Voltage
        public string FuncID;           //code of the alarm, one of the funcIds given to GetAlarmProDate
    }

    public static class AlarmProDate
    {
        /// <summary>
        /// Write frame of the 24 alarm RS232 codes (03 F4 00, 3 x 512 bytes, 64 bytes a code)
        /// </summary>
        public static byte[] GetAlarmRS232Code(ObservableCollection<KeySetItem> keySetItems)
        {
            // 24 records of 64 bytes fill the 1536 bytes. Records past Count stay zero and read
            // back as empty because their byte 0 is 0.
            byte[] data = new byte[3 * 512];
            for (int i = 0; i < Math.Min(24, keySetItems.Count); i++)
            {
                //same record as a key RS232 code, but [53] is the shared flag and [54..57] the id
                byte[] record = new ProtocolDate(1, TransmitMode.Sequential, new ObservableCollection<KeySetItem> { keySetItems[i] }).Data;
                // The key record had IsShared at 54 and the id at 55..58. These writes overwrite
                // its mode byte at 53 and clear the id's old high byte at 58.
                record[53] = Convert.ToByte(keySetItems[i].IsShared);
                BitConverter.GetBytes(keySetItems[i].Id).CopyTo(record, 54);
                record[58] = 0x00;
                Array.Copy(record, 0, data, i * 64, 64);
            }

            // This type leaves Address zeroed, so the next line sets it. Length comes out as 1536
            // / 512 = 3.
            ProtocolDate proDate = new ProtocolDate(new MemoryStream(data), ControlType.RS232, 0);
            proDate.Address = new byte[] { 0x03, 0xF4, 0x00 };
            return proDate.GetValue();
        }

        /// <summary>
        /// Write frame of the schedule (04 10 00, 4 x 512 bytes: IR at 0, RS232 at 512, DC12V at 1536).
        /// funcIds/controlTypes list the alarm codes: the n-th code of a type owns the n-th 21 bytes
        /// of that type (the n-th alarm IR / RS232 code), which hold up to 7 alarm times.
        /// </summary>
        public static byte[] GetAlarmProDate(List<AlarmDate> alarmIR, List<AlarmDate> alarmRS232, List<AlarmDate> alarmDV12, List<string> funcIds, List<ControlType> controlTypes)
        {
            byte[] data = new byte[4 * 512];
            SetAlarms(data, 0, alarmIR, ControlType.IR, funcIds, controlTypes);
            SetAlarms(data, 512, alarmRS232, ControlType.RS232, funcIds, controlTypes);
            SetAlarms(data, 512 * 3, alarmDV12, ControlType.DC12V, funcIds, controlTypes);

            ProtocolDate proDate = new ProtocolDate(new MemoryStream(data), ControlType.Unknown, 0);
            proDate.Address = new byte[] { 0x04, 0x10, 0x00 };
            return proDate.GetValue();
        }

        private static void SetAlarms(byte[] data, int offset, List<AlarmDate> alarms, ControlType type, List<string> funcIds, List<ControlType> controlTypes)
        {
            // Slots count only ids of this type, in funcIds order: [IR0, RS2320, IR1] gives IR1
            // slot 1. controlTypes must be at least as long as funcIds.
            List<string> ids = funcIds.Where((v, i) => controlTypes[i] == type).ToList();
            int[] counts = new int[ids.Count];
            foreach (AlarmDate alarm in alarms)
            {
                int slot = ids.IndexOf(alarm.FuncID);
                // FuncIDs not listed for this type are dropped, and so is any time past the
                // seventh in a slot.
                if (slot < 0 || counts[slot] >= 7) continue;

                // RS232 slot 2, third time: 512 + 42 + 6 = 560.
                int pos = offset + 21 * slot + 3 * counts[slot]++;
                // Decimal text read as hex gives BCD, so 23 becomes 0x23.
                data[pos] = Convert.ToByte(alarm.Hour.ToString(), 16);    //BCD
                if (type == ControlType.DC12V)
                {
                    // BCD hours stop at 0x23, which leaves bits 7 and 6 free. ReadSchedule masks
                    // them off with 0x3F.
                    data[pos] |= (byte)(alarm.IsStartVoltage ? 0x80 : 0x40);
                }
                data[pos + 1] = Convert.ToByte(alarm.Minute.ToString(), 16);
                data[pos + 2] = alarm.Days;
            }
        }
    }
}
