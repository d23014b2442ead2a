/*
 * xUnit tests of the code library, KeySetItemInstance and the static SQLiteDBInterface, run
 * against fresh copies of the shipped .db3 files. xUnit builds a new test class instance for every
 * test, so the DatTest constructor copies every database into the folder the program reads before
 * each test. That way inserts and dropped tables never reach the next test, and parallel runs are
 * turned off because all tests share that one folder. Sql runs raw statements to set up rows, Item
 * builds a search or insert key, and Row flattens a KeySetItem into one pipe-separated string, so
 * a whole row is checked in one assertion. The counts asserted rest on the shipped standard
 * library: 18 rows, with ids 1 and 2 the DC12V voltage codes and ids 3 to 18 the RS-232 relay
 * codes.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Torbetor.Common;
using Torbetor.Database;
using Torbetor.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torbetor.Tests
{
    /// <summary>
    /// Gives every test fresh copies of the shipped databases where the program opens them:
    /// StartupPath + "./dat/" (under Mono ".../net48./dat/").
    /// </summary>
    public abstract class DatTest
    {
        protected static readonly string Dat = System.Windows.Forms.Application.StartupPath + "./dat/";
        /// <summary>
        /// A new library for every test, empty until the test calls LoadFromDatabase.
        /// </summary>
        protected readonly KeySetItemInstance Db = new KeySetItemInstance();

        protected DatTest()
        {
            Directory.CreateDirectory(Dat);
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "dat", "*.db3"))
            {
                // Overwriting resets each library to its shipped content, even after an earlier
                // test added rows or dropped tables.
                File.Copy(f, Dat + Path.GetFileName(f), true);
            }
        }

        protected static object Sql(string db, string sql)
        {
            using (var conn = new SQLiteConnection("data source=" + Dat + db))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    // ExecuteScalar gives the first column of the first row, or null for INSERT,
                    // DROP and other statements without rows; SQLite counts come back as long,
                    // hence 1L below.
                    return cmd.ExecuteScalar();
                }
            }
        }

        protected static string Row(KeySetItem k)
        {
            // Field order: id, device, brand, model, protocol, function, code, serial config,
            // user-defined, hex, shared, uploader info, uploader IP. A null item gives null, so a
            // missing row can be asserted too.
            return k == null ? null : string.Join("|", k.Id, k.DeviceType, k.BrandName, k.ModelName, k.CommProtal, k.FunctionType, k.ControlCode,
                                                   k.SerialPortCfg, k.IsUserDefined, k.IsHEX, k.IsShared, k.UpLoadInfo, k.UpLoadIP);
        }

        protected static KeySetItem Item(string device, string brand, string model, ControlType type, string func, string code = "", string cfg = "")
        {
            // Only these fields are set; tests that need the user-defined, shared, hex or uploader
            // fields set them themselves.
            return new KeySetItem { DeviceType = device, BrandName = brand, ModelName = model, CommProtal = type, FunctionType = func, ControlCode = code, SerialPortCfg = cfg };
        }

        /// <summary>
        /// A user library row in column order: id, device, brand, model, protocol as stored text,
        /// function, code, serial config (empty for IR).
        /// </summary>
        protected const string UserTv = "INSERT INTO ControlInfo VALUES(1,'TV','Sony','KDL-40','IR','Power','0000 006d','')";
        /// <summary>
        /// The shared library has two more columns, uploader info and uploader IP; the stored
        /// "RS-232" loads as ControlType.RS232.
        /// </summary>
        protected const string SharedEpson = "INSERT INTO ControlInfo VALUES(1,'Projector','Epson','EB-X41','RS-232','Power On','PWR ON','9600,0,1,8','Office A','10.0.0.1')";
    }

    public class CodeLibraryTests : DatTest
    {
        [Fact]
        public void LoadFromDatabase_ReadsUserThenStandardThenSharedCodes()
        {
            Sql("user_db.db3", UserTv);
            // HEXINFO pairs a standard id with a hex flag: id 3 is marked hex, id 4 is not, and
            // the other ids have no row at all.
            Sql("stand_db.db3", "INSERT INTO HEXINFO VALUES(3,1)");
            Sql("stand_db.db3", "INSERT INTO HEXINFO VALUES(4,0)");
            Sql("share_db.db3", SharedEpson);

            Db.LoadFromDatabase();

            var all = Db.KeySetItemCollection;
            // The order is user rows, then the 18 standard rows, then shared rows, so ids repeat
            // across libraries: 1, then 1 to 18, then 1.
            Assert.Equal(new[] { 1 }.Concat(Enumerable.Range(1, 18)).Concat(new[] { 1 }), all.Select(k => k.Id));
            // A user code loads as user-defined and hex, and its IR code keeps its stored lower
            // case.
            Assert.Equal("1|TV|Sony|KDL-40|IR|Power|0000 006d||True|True|False||", Row(all[0]));
            // Index 1 is standard id 1, the DC12V Start Voltage code, loaded with IsHEX false.
            Assert.Equal("1|N/A|N/A|N/A|DC12V|Start Voltage|0x02||False|False|False||", Row(all[1]));
            Assert.Equal("3|relay link|magic|IPA T RLY4|RS232|relay1_on|01|9600,0,1,8|False|True|False||", Row(all[3]));
            Assert.False(all[4].IsHEX);     // HEX = 0
            Assert.False(all[5].IsHEX);     // no HEXINFO row
            // Index 19 is the shared row; it counts as user-defined, hex and shared and keeps its
            // uploader info and IP.
            Assert.Equal("1|Projector|Epson|EB-X41|RS232|Power On|PWR ON|9600,0,1,8|True|True|True|Office A|10.0.0.1", Row(all[19]));

            // NULL in the columns that allow it (a library from elsewhere) loses no row
            Sql("user_db.db3", "INSERT INTO ControlInfo VALUES(2,'TV','Sony','KDL-40','IR','Mute','0000 0071',NULL)");
            Sql("share_db.db3", "INSERT INTO ControlInfo VALUES(2,'Projector','Epson','EB-X41','IR','Power On','0000 0001',NULL,NULL,NULL)");
            Db.LoadFromDatabase();
            // 22 = 2 user rows + 18 standard rows + 2 shared rows.
            Assert.Equal(22, Db.KeySetItemCollection.Count);
            // Read back by id, the user row reports IsUserDefined false, although LoadFromDatabase
            // marks user rows true.
            Assert.Equal("2|TV|Sony|KDL-40|IR|Mute|0000 0071||False|True|False||", Row(SQLiteDBInterface.GetKeyInfoFromDB(2, ControlType.IR, true, false)));
        }

        [Fact]
        public void KeyEditorCascade_ListsProtocolDeviceBrandModelFunction()
        {
            Db.LoadFromDatabase();

            // KeySelect: protocol, then the lists filtered by it; "relay link" / "magic" / "N/A" sit at index 2
            Assert.Equal(new[] { "RS-232", "IR", "DC12V" }, Db.GetControlTypeCollection(null));
            Assert.Equal(new[] { "Select", "Add New", "relay link" }, Db.GetDeviceTypeCollection(true, ControlType.RS232));
            Assert.Equal(new[] { "Select", "Add New", "magic" }, Db.GetBrandNameCollection("relay link", true, ControlType.RS232));
            ObservableCollection<ModelSource> models = Db.GetModelSourceCollection("relay link", "magic", true, ControlType.RS232);
            // Head entries and library models carry an empty UploadInfo; only shared models name
            // an uploader.
            Assert.Equal(new[] { "Select|", "Add New|", "IPA T RLY4|" }, models.Select(m => m.ModelName + "|" + m.UploadInfo));
            var functions = Db.GetFunctionCollection_share("relay link", "magic", "IPA T RLY4", ControlType.RS232, "", "", false, true);
            // The expected list is the two head entries, then relay1 to relay4, each with cycle,
            // off, on and sustain: 2 + 16 = 18 entries.
            Assert.Equal(new[] { "Select", "Add New" }.Concat(from r in "1234" from f in new[] { "cycle", "off", "on", "sustain" } select "relay" + r + "_" + f), functions);

            // The lookup matches on device, brand, model, protocol and function; the code and
            // serial config passed in are empty.
            var picked = Db.GetKeySetItem(Item("relay link", "magic", "IPA T RLY4", ControlType.RS232, "relay3_off"));
            // Id 12 follows from blocks of four ids per relay starting at 3, 7 and 11, with
            // relay3_off second in its block.
            Assert.Equal("12|relay link|magic|IPA T RLY4|RS232|relay3_off|02|9600,0,1,8|False|False|False||", Row(picked));

            Assert.Equal(new[] { "Select", "Add New", "N/A" }, Db.GetDeviceTypeCollection(true, ControlType.DC12V));
            // The other DC12V code, Stop Voltage, reads back as "0x01", next to "0x02" for Start
            // Voltage.
            Assert.Equal("0x01", Db.GetControlCode(Item("N/A", "N/A", "N/A", ControlType.DC12V, "Stop Voltage")));
        }

        [Fact]
        public void KeyEditorLists_FilterByProtocolAndHeadEntries()
        {
            Sql("user_db.db3", UserTv);
            Sql("user_db.db3", "INSERT INTO ControlInfo VALUES(2,'TV','LG','42LB','RS-232','Power','ka 01 01','9600,0,1,8')");
            Db.LoadFromDatabase();

            // AddNew asks without "Add New"; no protocol lists every device (sorted); Unknown protocol gives no functions
            Assert.Equal(new[] { "Select", "TV" }, Db.GetDeviceTypeCollection(false, ControlType.IR));
            // Without a protocol, the devices of every protocol come back after the head entries,
            // sorted by name.
            Assert.Equal(new[] { "Select", "Add New", "N/A", "relay link", "TV" }, Db.GetDeviceTypeCollection(true));
            Assert.Equal(new[] { "Select", "LG" }, Db.GetBrandNameCollection("TV", false, ControlType.RS232));
            Assert.Equal(new[] { "Select" }, Db.GetFunctionCollection_share("TV", "Sony", "KDL-40", ControlType.Unknown));
            // IR codes come out upper case, RS-232 codes as stored
            Assert.Equal("0000 006D", Db.GetControlCode(Item("TV", "Sony", "KDL-40", ControlType.IR, "Power")));
            Assert.Equal("ka 01 01", Db.GetControlCode(Item("TV", "LG", "42LB", ControlType.RS232, "Power")));
        }

        [Fact]
        public void AddUserKeySetItem_AddsNewEditsUserAndCopiesEditedStandardCode()
        {
            Db.LoadFromDatabase();

            var added = Item("TV", "Sony", "KDL-40", ControlType.IR, "Power", "0000 006D");
            // A code that is in no library is inserted as user row 1, and that Id is written back
            // into the item passed in.
            Db.AddUserKeySetItem(added);
            var edited = Item("TV", "Sony", "KDL-40", ControlType.IR, "Power", "0000 0070");
            edited.IsUserDefined = true;
            // With IsUserDefined true, the same user row is rewritten with the new code instead of
            // a second row being added.
            Db.AddUserKeySetItem(edited);
            // A changed standard code is saved as a user copy named relay1_on_user; the standard
            // row stays as it was (checked at index 4).
            Db.AddUserKeySetItem(Item("relay link", "magic", "IPA T RLY4", ControlType.RS232, "relay1_on", "11", "19200,0,1,8"));

            Assert.Equal(1, added.Id);
            // 20 = 18 standard rows + 2 user rows.
            Assert.Equal(20, Db.KeySetItemCollection.Count);
            // A second library reads the files again, which shows the changes reached the database
            // and not only Db's collection.
            var reopened = new KeySetItemInstance();
            reopened.LoadFromDatabase();
            Assert.Equal("1|TV|Sony|KDL-40|IR|Power|0000 0070||True|True|False||", Row(reopened.KeySetItemCollection[0]));
            Assert.Equal("2|relay link|magic|IPA T RLY4|RS232|relay1_on_user|11|19200,0,1,8|True|True|False||", Row(reopened.KeySetItemCollection[1]));
            // Index 4 because the two user rows and standard ids 1 and 2 come first.
            Assert.Equal("3|relay link|magic|IPA T RLY4|RS232|relay1_on|01|9600,0,1,8|False|False|False||", Row(reopened.KeySetItemCollection[4]));

            // a write the user library refuses is not taken for saved
            Sql("user_db.db3", "DROP TABLE ControlInfo");
            edited.ControlCode = "0000 0072";
            // Both an update and an insert let the SQLite error through to the caller.
            Assert.ThrowsAny<SQLiteException>(() => Db.AddUserKeySetItem(edited));
            Assert.ThrowsAny<SQLiteException>(() => Db.AddUserKeySetItem(Item("TV", "LG", "42LB", ControlType.IR, "Power", "0000 0071")));
            // The collection still holds its 20 rows after both failures.
            Assert.Equal(20, Db.KeySetItemCollection.Count);
        }

        [Fact]
        public void AddUserKeySetItem_ReusesUserCopyAndSkipsUnchangedCodes()
        {
            Db.LoadFromDatabase();
            // The first edit of this standard code creates relay2_off_user in the user library.
            Db.AddUserKeySetItem(Item("relay link", "magic", "IPA T RLY4", ControlType.RS232, "relay2_off", "21", "9600,0,1,8"));

            // a second edit of the standard code rewrites its "_user" copy; an unchanged code writes nothing
            Db.AddUserKeySetItem(Item("relay link", "magic", "IPA T RLY4", ControlType.RS232, "relay2_off", "22", "9600,0,1,8"));
            // relay2_on with the library's own code and serial config equals the standard row, so
            // nothing is written.
            Db.AddUserKeySetItem(Item("relay link", "magic", "IPA T RLY4", ControlType.RS232, "relay2_on", "01", "9600,0,1,8"));

            // One user row after three calls.
            Assert.Equal(1L, Sql("user_db.db3", "SELECT count(*) FROM ControlInfo"));
            Assert.Equal("22", Sql("user_db.db3", "SELECT ControlCode FROM ControlInfo WHERE FunctionName='relay2_off_user'"));
            // 19 = 18 standard rows + the one user copy.
            Assert.Equal(19, Db.KeySetItemCollection.Count);
        }

        [Fact]
        public void DeleteUserCollection_RemovesTheUserCodesOfTheSelectedModel()
        {
            Sql("user_db.db3", UserTv);
            Sql("user_db.db3", "INSERT INTO ControlInfo VALUES(2,'TV','Sony','KDL-40','IR','Mute','0000 0071','')");
            Sql("user_db.db3", "INSERT INTO ControlInfo VALUES(3,'TV','Sony','KDL-55','IR','Power','0000 0072','')");

            // KeySelect's condition array: device, brand, model, protocol, function ("" = any)
            Assert.Equal(2, SQLiteDBInterface.DeleteUserCollectionFromDB(new[] { "TV", "Sony", "KDL-40", "IR", "" }, "data source=" + Dat + "user_db.db3"));
            // A standard model has no rows in the user file, so 0 rows go and the standard library
            // is untouched.
            Assert.Equal(0, SQLiteDBInterface.DeleteUserCollectionFromDB(new[] { "relay link", "magic", "IPA T RLY4", "RS-232", "" }, "data source=" + Dat + "user_db.db3"));
            Db.LoadFromDatabase();

            Assert.Equal(new[] { "Select", "Add New", "KDL-55" }, Db.GetModelSourceCollection("TV", "Sony", true, ControlType.IR).Select(m => m.ModelName));
            // All 18 standard rows are still there.
            Assert.Equal(18, Db.KeySetItemCollection.Count(k => !k.IsUserDefined));

            // another library file named by the caller is the one written to and deleted from
            File.Copy(Dat + "user_db.db3", Dat + "other_db.db3", true);
            // The copy holds only id 3 at this point, and the insert returns 4.
            Assert.Equal(4, SQLiteDBInterface.AddUserCollectionToDB(Item("TV", "LG", "42LB", ControlType.IR, "Power", "0000 0073"), "data source=" + Dat + "other_db.db3"));
            // Empty fields match anything, so every IR row of that device in the copy goes: the
            // copied row and the one just added.
            Assert.Equal(2, SQLiteDBInterface.DeleteUserCollectionFromDB(new[] { "TV", "", "", "IR", "" }, "data source=" + Dat + "other_db.db3"));
            // The user library itself still holds only the model that the first delete left.
            Assert.Equal("KDL-55", Sql("user_db.db3", "SELECT group_concat(ModelName) FROM ControlInfo"));
        }

        [Fact]
        public void SharedLibraryRefresh_RebuildsInsertsAndGroupsByUploader()
        {
            Sql("share_db.db3", "INSERT INTO ControlInfo VALUES(1,'Old','Old','Old','IR','Old','00','','x','y')");
            Sql("stand_net_db.db3", "INSERT INTO ControlInfo VALUES(1,'Old','Old','Old','IR','Old','00','','x','y')");

            // FindNewUpdate: rebuild both shared files, insert every downloaded code, reload
            Db.DeleteAllDataSharedDB();
            foreach (string line in new[] { "Office B,10.0.0.2,Power Off,1", "Office A,10.0.0.1,Power On,3", "Office B,10.0.0.2,Power On,1" })
            {
                string[] v = line.Split(',');
                var k = Item("Projector", "Epson", "EB-X41", ControlType.RS232, v[2], "PWR", "9600,0,1,8");
                k.UpLoadInfo = v[0];
                k.UpLoadIP = v[1];
                k.IsShared = k.IsUserDefined = k.IsHEX = true;
                // Every downloaded code goes into share_db; only lines whose last field is 3 also
                // go into stand_net_db.
                Db.InsertKeySetItemToSharedDB(k, "./dat/share_db.db3");
                if (v[3] == "3")
                {
                    Db.InsertKeySetItemToSharedDB(k, "./dat/stand_net_db.db3");
                }
            }
            Db.LoadFromDatabase();

            // Three shared rows, and none of the old ones.
            Assert.Equal(3, Db.KeySetItemCollection.Count(k => k.IsShared));
            Assert.Equal("Power On", Sql("stand_net_db.db3", "SELECT group_concat(FunctionName) FROM ControlInfo"));
            var models = Db.GetModelSourceCollection("Projector", "Epson", true, ControlType.RS232);
            // The same model is listed once per uploader as "info,IP", with Office A before Office
            // B although B was inserted first.
            Assert.Equal(new[] { "Select|", "Add New|", "EB-X41|Office A,10.0.0.1", "EB-X41|Office B,10.0.0.2" }, models.Select(m => m.ModelName + "|" + m.UploadInfo));
            // With an uploader given, only that uploader's functions are listed, after the head
            // entries.
            Assert.Equal(new[] { "Select", "Add New", "Power Off", "Power On" },
                         Db.GetFunctionCollection_share("Projector", "Epson", "EB-X41", ControlType.RS232, "Office B", "10.0.0.2"));
        }

        [Fact]
        public void SharedModels_GroupByUploaderOnlyWithinTheProtocol()
        {
            Sql("share_db.db3", SharedEpson);
            Sql("share_db.db3", "INSERT INTO ControlInfo VALUES(2,'Projector','Epson','EB-X41','IR','Power On','0000 0001','','Office C','10.0.0.3')");
            Db.LoadFromDatabase();

            // With a protocol, the IR entry of the third uploader is left out.
            Assert.Equal(new[] { "Office A,10.0.0.1" }, Db.GetModelSourceCollection("Projector", "Epson", false, ControlType.RS232).Skip(1).Select(m => m.UploadInfo));
            // Without a protocol, both uploaders of the model are listed.
            Assert.Equal(new[] { "Office A,10.0.0.1", "Office C,10.0.0.3" }, Db.GetModelSourceCollection("Projector", "Epson", false).Skip(1).Select(m => m.UploadInfo));
            // an entry stored without uploader (NULL) groups as "," and hides no other uploader
            Sql("share_db.db3", "INSERT INTO ControlInfo VALUES(3,'Projector','Epson','EB-X41','RS-232','Power Off','PWR OFF','9600,0,1,8',NULL,NULL)");
            Assert.Equal(new[] { ",", "Office A,10.0.0.1" }, Db.GetModelSourceCollection("Projector", "Epson", false, ControlType.RS232).Skip(1).Select(m => m.UploadInfo));
        }

        [Fact]
        public void GetKeyInfoFromDB_FindsTheCodeADeviceReports()
        {
            // ReadRS232Code: id 7 of the standard library, neither user-defined nor shared
            var k = SQLiteDBInterface.GetKeyInfoFromDB(7, ControlType.RS232, false, false);

            // Id 7 is the first code of the relay2 block.
            Assert.Equal("7|relay link|magic|IPA T RLY4|RS232|relay2_on|01|9600,0,1,8|False|False|False||", Row(k));
        }

        [Fact]
        public void GetKeyInfoFromDB_PicksTheLibraryAndMatchesTheProtocol()
        {
            Sql("user_db.db3", UserTv);
            Sql("share_db.db3", SharedEpson);

            // The two flags choose the library: (true, false) reads the user library, (true, true)
            // the shared one, (false, false) the standard one.
            Assert.Equal("1|TV|Sony|KDL-40|IR|Power|0000 006d||False|True|False||", Row(SQLiteDBInterface.GetKeyInfoFromDB(1, ControlType.IR, true, false)));
            Assert.Equal("1|Projector|Epson|EB-X41|RS232|Power On|PWR ON|9600,0,1,8|False|True|True|Office A|10.0.0.1",
                         Row(SQLiteDBInterface.GetKeyInfoFromDB(1, ControlType.RS232, true, true)));
            // Read by id, the standard DC12V code reports IsHEX true, while LoadFromDatabase loads
            // it with IsHEX false (first test).
            Assert.Equal("1|N/A|N/A|N/A|DC12V|Start Voltage|0x02||False|True|False||", Row(SQLiteDBInterface.GetKeyInfoFromDB(1, ControlType.DC12V, false, false)));
            // a standard id read back under another protocol is unknown (the reader then shows "Unknown")
            Assert.Null(SQLiteDBInterface.GetKeyInfoFromDB(3, ControlType.IR, false, false));
        }

        [Fact]
        public void StandardRs232Codes_AreHexOnlyWhenHexinfoSaysSo()
        {
            Sql("stand_db.db3", "INSERT INTO HEXINFO VALUES(3,1)");
            // A HEXINFO flag of 1 makes id 3 a hex code.
            Assert.True(SQLiteDBInterface.GetKeyInfoFromDB(3, ControlType.RS232, false, false).IsHEX);

            // a standard library without HEXINFO still loads, as text codes
            Sql("stand_db.db3", "DROP TABLE HEXINFO");
            Db.LoadFromDatabase();
            // All 18 standard rows then have IsHEX false.
            Assert.Equal(18, Db.KeySetItemCollection.Count(k => !k.IsHEX));
            // Reading by id still works after the drop, and id 3 now comes back as text.
            Assert.Equal("3|relay link|magic|IPA T RLY4|RS232|relay1_on|01|9600,0,1,8|False|False|False||", Row(SQLiteDBInterface.GetKeyInfoFromDB(3, ControlType.RS232, false, false)));
        }
    }
}
