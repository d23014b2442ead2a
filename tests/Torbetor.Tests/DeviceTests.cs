/*
 * Checks two things: a configuration survives a round trip through BinarySerialize, and
 * ProtocolDate, AlarmProDate and XORChksum build the byte frames the device expects. Each frame is
 * compared through hex-string slices. A frame is a 7-byte header starting BB 30 with a three-byte
 * address and a block count, then the data, then the XOR checksum written twice and the FE 1F
 * trailer. Addresses are given in 512-byte blocks of device memory, and the worked offsets in the
 * assertions trace how each block is placed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torbetor.Common;
using Torbetor.Model;
using Torbetor.Protocol;
using Xunit;

namespace Torbetor.Tests
{
    public class KeySettingsFileTests : DatTest
    {
        [Fact]
        public void KsfFile_KeepsKeysSchedulesAndBacklights()
        {
            // Id, DelayTime and IsUsed are set after Item builds the code, and IsUsed and
            // DelayTime are asserted on their own after reading back.
            var code = Item("relay link", "magic", "IPA T RLY4", ControlType.RS232, "relay1_on", "01", "9600,0,1,8");
            code.Id = 3;
            code.DelayTime = 5;
            code.IsUsed = true;
            // KeyName 3 is reused by the backlight and extended backlight records, so every record
            // in this configuration refers to the same key.
            var key = new AllKeyDetails { KeyName = 3, TranMode = TransmitMode.Simultaneous };
            key.SubKeySets.Add(code);
            var config = new TorbetorConfig { bIsMasterSaveLocal = false };
            config.KeySets.CurKeySets.Add(key);
            config.Schedules.Schdules.Add(new SchduleItem { keySetInfo = code, schduleTime = new DateTime(2025, 8, 31, 7, 30, 0), iAlarmDays = 0x41 });
            config.AllBtn.backLights.Add(new BackLight { blKeyName = 3, blMode = 2, blGroup = 1 });
            config.LightEX.backLightEXs.Add(new BackLightEX { blKeyName = 3, nStateTime = 10 });

            // The file is written and then read back from the same path, so the assertions check
            // what the file holds, not the object still in memory.
            string path = System.Windows.Forms.Application.StartupPath + "./dat/Torbetor.ksf";
            BinarySerialize.Serialize<TorbetorConfig>(config, path);
            var back = BinarySerialize.DeSerialize<TorbetorConfig>(path);

            Assert.False(back.bIsMasterSaveLocal);
            var backKey = back.KeySets.CurKeySets.Single();
            Assert.Equal(3, backKey.KeyName);
            Assert.Equal(TransmitMode.Simultaneous, backKey.TranMode);
            var backCode = backKey.SubKeySets.Single();
            Assert.Equal(Row(code), Row(backCode));
            Assert.True(backCode.IsUsed);
            Assert.Equal(5, backCode.DelayTime);
            var schedule = back.Schedules.Schdules.Single();
            // The schedule carries its own copy of the code, and it must come back with the same
            // Row as the code stored under the key.
            Assert.Equal(Row(code), Row(schedule.keySetInfo));
            Assert.Equal(new DateTime(2025, 8, 31, 7, 30, 0), schedule.schduleTime);
            Assert.Equal(0x41, schedule.iAlarmDays);
            // The fields are joined into a "key/mode/group" string so that one assertion checks
            // all three, and Single requires exactly one record to come back.
            Assert.Equal("3/2/1", back.AllBtn.backLights.Select(b => b.blKeyName + "/" + b.blMode + "/" + b.blGroup).Single());
            Assert.Equal("3/10", back.LightEX.backLightEXs.Select(b => b.blKeyName + "/" + b.nStateTime).Single());
        }
    }

    public class DeviceFrameTests
    {
        private static string Hex(byte[] b, int start, int count)
        {
            // BitConverter writes bytes as "AB-CD"; replacing the dashes gives the space-separated
            // form the expected strings use.
            return BitConverter.ToString(b, start, count).Replace('-', ' ');
        }

        // The readers send { BB 23 c[2] c[1] c[0] 01 01 FE 1F }: the address high byte first
        private static string Addr(byte[] c)
        {
            // GetAddress returns the low byte first, so c = { 00, 34, 03 } prints as "03 34 00".
            return Hex(new[] { c[2], c[1], c[0] }, 0, 3);
        }

        [Fact]
        public void GetAddress_PlacesEveryBlockInTheDeviceMemoryMap()
        {
            // RS-232 keys step by 512 (0x200) from 0x33400, so key 2 lands at 0x33600.
            Assert.Equal("03 34 00", Addr(ProtocolDate.GetAddress(1, ControlType.RS232)));       // 0x33400
            Assert.Equal("03 36 00", Addr(ProtocolDate.GetAddress(2, ControlType.RS232)));       // + 512
            Assert.Equal("03 74 00", Addr(ProtocolDate.GetAddress(9, ControlType.RS232)));       // model B 0x37400
            Assert.Equal("03 00 00", Addr(ProtocolDate.GetAddress(1, ControlType.IR)));          // 0x30000
            Assert.Equal("03 10 00", Addr(ProtocolDate.GetAddress(3, ControlType.IR, 2)));       // + 2*1536 + 2*512
            Assert.Equal("03 48 00", Addr(ProtocolDate.GetAddress(10, ControlType.IR, 1)));      // 0x34000 + 1536 + 512
            Assert.Equal("03 C6 00", Addr(ProtocolDate.GetAddress(1, ControlType.IR, 3, true))); // alarm 0x3C000 + 3*512
            // For DC12V the key argument is 0 and the third argument picks a fixed block: 0 gives
            // 0x33000, 1 gives 0x37000, 2 gives 0x3F000.
            Assert.Equal("03 30 00", Addr(ProtocolDate.GetAddress(0, ControlType.DC12V, 0)));
            Assert.Equal("03 70 00", Addr(ProtocolDate.GetAddress(0, ControlType.DC12V, 1)));
            Assert.Equal("03 F0 00", Addr(ProtocolDate.GetAddress(0, ControlType.DC12V, 2)));
            // With no arguments the result is the status address 0x3F200, which is the same 03 F2
            // 00 that the status frame header carries.
            Assert.Equal("03 F2 00", Addr(ProtocolDate.GetAddress()));                          // device status
        }

        [Fact]
        public void GetSerialCfg_EncodesBaudDataBitsParityStopBits()
        {
            // { baud index, data bits 8 -> 0 / 7 -> 1, parity 0/2/3 (others -> 0), stop bits 1 -> 0 / 2 -> 1 }
            Assert.Equal(new byte[] { 3, 0, 0, 0 }, ProtocolDate.GetSerialCfg("9600,0,1,8"));
            // The string fields run baud, parity, stop bits, data bits, while the bytes run baud
            // index, data bits, parity, stop bits: 115200 gives index 7, data bits 7 give 1,
            // parity 3 stays 3, stop bits 2 give 1.
            Assert.Equal(new byte[] { 7, 1, 3, 1 }, ProtocolDate.GetSerialCfg("115200,3,2,7"));
            Assert.Equal(new byte[] { 4, 0, 0, 0 }, ProtocolDate.GetSerialCfg("19200,1,1,8"));
            // A string with only three fields encodes as all zeros.
            Assert.Equal(new byte[] { 0, 0, 0, 0 }, ProtocolDate.GetSerialCfg("9600,0,1"));
        }

        [Fact]
        public void StatusFrame_TellsMasterOrSlaveWithXorChecksum()
        {
            // The bool constructor builds the status frame: 7 header bytes, one 512-byte block,
            // and 4 trailer bytes.
            byte[] master = new ProtocolDate(true).GetValue();
            byte[] slave = new ProtocolDate(false).GetValue();

            // BB^30^03^F2^00^01^01 = 7A; "master\n\r" 6D 61 73 74 65 72 0A 0D -> 1B; 504 x FF -> 00; 7A^1B = 61
            Assert.Equal(7 + 512 + 4, master.Length);
            Assert.Equal("BB 30 03 F2 00 01 01 6D 61 73 74 65 72 0A 0D FF", Hex(master, 0, 16));
            // Bytes 15 to 518 are FF padding, so the 8-byte text and the padding together fill
            // exactly 512 data bytes.
            Assert.True(master.Skip(15).Take(504).All(b => b == 0xFF));
            Assert.Equal("61 61 FE 1F", Hex(master, 519, 4));
            // "slave\n\r" 73 6C 61 76 65 0A 0D -> 6A; 505 x FF -> FF; 7A^6A^FF = EF
            Assert.Equal("73 6C 61 76 65 0A 0D FF", Hex(slave, 7, 8));
            // The slave text is 7 bytes long, so the padding has 505 FF bytes. An odd count of FF
            // bytes XORs to FF rather than 00, and that changes the checksum.
            Assert.Equal("EF EF FE 1F", Hex(slave, 519, 4));
        }

        [Fact]
        public void ClockFrame_SendsBcdDateTimeAndWeekdayWithXorChecksum()
        {
            // Sunday 2025-08-31 13:45:09: BB^30^04^18^00^01^01 = 97; 25^08^31^13^45^09^07 = 44; 505 x FF -> FF; 97^44^FF = 2C
            byte[] sunday = new ProtocolDate(new DateTime(2025, 8, 31, 13, 45, 9)).GetValue();
            Assert.Equal(523, sunday.Length);
            Assert.Equal("BB 30 04 18 00 01 01 25 08 31 13 45 09 07 FF", Hex(sunday, 0, 15));
            Assert.Equal("2C 2C FE 1F", Hex(sunday, 519, 4));
            // other weekdays go as 1..6
            Assert.Equal("25 12 24 23 59 58 03", Hex(new ProtocolDate(new DateTime(2025, 12, 24, 23, 59, 58)).Data, 0, 7));
        }

        [Fact]
        public void StreamFrame_WritesIrAlarmAndRs232BlocksToTheirAddresses()
        {
            // SendIRKeySetting: keys 5..8, 12 x 512 bytes
            byte[] block = new byte[512 * 12];
            // Every other byte is zero and XORs to nothing, so the checksum depends only on the
            // header and this single byte.
            block[0] = 0x5A;
            byte[] ir = new ProtocolDate(new MemoryStream(block), ControlType.IR, 5).GetValue();
            // 0x30000 + 4*1536 = 0x31800; BB^30^03^18^00^0C^0C = 90; ^5A = CA
            Assert.Equal(7 + 6144 + 4, ir.Length);
            Assert.Equal("BB 30 03 18 00 0C 0C 5A 00", Hex(ir, 0, 9));
            Assert.Equal("CA CA FE 1F", Hex(ir, 6151, 4));
            // the checksum is one XOR byte however the data comes: ComputeHash reads a stream in 4096-byte blocks
            Assert.Equal(new byte[] { 0xCA }, new XORChksum().ComputeHash(new MemoryStream(ir, 0, 6151)));
            // Empty input still yields one checksum byte, 0, rather than an empty array.
            Assert.Equal(new byte[] { 0 }, new XORChksum().ComputeHash(new byte[0]));
            // SendAlarmIRKey, second half: 0x3C000 + 12*512 = 0x3D800
            Assert.Equal("03 D8 00", Hex(new ProtocolDate(new MemoryStream(block), ControlType.IR, 12, true).Address, 0, 3));
            // SendKeySetting: the RS-232 block goes where ReadRS232Code reads key 1 (0x33400), 6 x 512 bytes
            var rs232 = new ProtocolDate(new MemoryStream(new byte[512 * 6]), ControlType.SDG833, 0);
            // The count byte 06 is the stream length divided by 512.
            Assert.Equal("03 34 00 06", Hex(rs232.Address, 0, 3) + " " + rs232.Length.ToString("X2"));
        }

        [Fact]
        public void ScheduleFrame_PutsEachTimeInItsCommandSlotAsReadScheduleReadsIt()
        {
            // the n-th alarm code of a type owns the n-th 21-byte slot of its area: 7 x (hour BCD, minute BCD, day bits)
            var funcIds = new List<string> { "IR0", "IR1", "RS2320", "DC12V0" };
            var types = new List<ControlType> { ControlType.IR, ControlType.IR, ControlType.RS232, ControlType.DC12V };
            var ir = new List<AlarmDate> { new AlarmDate { FuncID = "IR1", Hour = 7, Minute = 30, Days = 0x41 }, new AlarmDate { FuncID = "IR1", Hour = 23, Minute = 59, Days = 0x7F } };
            var rs232 = new List<AlarmDate> { new AlarmDate { FuncID = "RS2320", Hour = 12, Minute = 5, Days = 0x01 } };
            var dc12v = new List<AlarmDate> { new AlarmDate { FuncID = "DC12V0", Hour = 6, Minute = 0, Days = 0x1F, IsStartVoltage = true }, new AlarmDate { FuncID = "DC12V0", Hour = 22, Minute = 10, Days = 0x1F } };
            byte[] frame = AlarmProDate.GetAlarmProDate(ir, rs232, dc12v, funcIds, types);

            // BB^30^04^10^00^04^04 = 9F; the times XOR to 91; 9F^91 = 0E
            Assert.Equal(7 + 2048 + 4, frame.Length);
            Assert.Equal("BB 30 04 10 00 04 04", Hex(frame, 0, 7));
            // IR0 has no alarm times, so its slot 0 stays all zero.
            Assert.True(frame.Skip(7).Take(21).All(b => b == 0));
            Assert.Equal("07 30 41 23 59 7F 00", Hex(frame, 7 + 21, 7));
            // The RS-232 area starts 512 bytes after the IR area. RS2320 is the first RS-232 code,
            // so it fills slot 0, and the trailing 00 shows that an unused entry stays zero.
            Assert.Equal("12 05 01 00", Hex(frame, 7 + 512, 4));
            // The DC12V area starts at offset 1536. The voltage flag is ORed into the BCD hour:
            // 0x06 | 0x80 = 0x86 for the start time, and 0x22 | 0x40 = 0x62 for the stop time.
            Assert.Equal("86 00 1F 62 10 1F 00", Hex(frame, 7 + 1536, 7)); // Start Voltage 0x80, Stop Voltage 0x40
            // The checksum sits at 7 + 2048 = 2055, right after the four 512-byte areas counted by
            // the 04 in the header.
            Assert.Equal("0E 0E FE 1F", Hex(frame, 2055, 4));
        }
    }
}
