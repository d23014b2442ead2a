/*
 * Reads and writes remote-control records (the KeySetItem model) kept in three SQLite files under
 * a dat folder: a standard set, a user set and a shared set, each with a ControlInfo table. Every
 * public method forwards straight to a private method in the SQLite region, and the SQL Server
 * Compact region repeats the same operations through SqlCe types. Each private method opens its
 * own connection, does one job and closes it, so no connection or state carries over between
 * calls. The Control column stores text ("RS-232", "IR", "DC12V") that is mapped to and from
 * ControlType on every read and write. The IsUserDefined and IsShared flags set on loaded items
 * record which file a row came from, and GetKeyInfoFromDB needs that same pair to find the row
 * again.
 */
using Torbetor.Common;
using Torbetor.Model;

using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlServerCe;
using System.Windows;
using System.Collections.ObjectModel;

namespace Torbetor.Database
{
    /// <summary>
    /// Holds no instance state: every member is static, and each call opens and closes its own
    /// connection, so calls can be made in any order.
    /// </summary>
    class SQLiteDBInterface
    {
        /// <summary>
        /// The user-file constant is the default value of the db parameters below. Several methods
        /// declare locals with these same names, built from the application's startup path, and
        /// those locals hide the constants inside those methods.
        /// </summary>
        const string connStringUserSQL = @"data source=./dat/user_db.db3";
        const string connStringStandSQL = @"data source=./dat/stand_db.db3";
        const string connStringSharedSQL = @"data source=./dat/share_db.db3";
        /// <summary>
        /// AV设备信息数据库操作
        /// </summary>
        /// <param name="iKeyId">设备ID表示用户保存的当前设备ID</param>
        /// <param name="type">设备类型表示用户选择的设备类型</param>
        /// <returns>获取该{型号，类型}组合的设备红外信息</returns>
        public static KeySetItem GetKeyInfoFromDB(int iKeyId, ControlType type, bool bIsUserDB, bool bIsShared = false)
        {
            // The flags pick the file. bIsUserDB false reads the standard file whatever bIsShared
            // says; true with bIsShared reads the shared file; true alone reads the user file.
            // Returns null when no row matches.
            return GetKeyInfoFromSQLiteDB(iKeyId, type, bIsUserDB, bIsShared);
        }
        /// <summary>
        /// 写入新遥控器数据
        /// </summary>
        /// <param name="keySetItem">KeySetItem</param>
        /// <param name="db">用户数据库位置</param>
        /// <returns>插入新遥控器数据返回新记录Id</returns>
        public static int AddUserCollectionToDB(KeySetItem keySetItem, string db = connStringUserSQL)
        {
            // db is a full connection string, not a path; the default already starts with "data
            // source=". InsertToSharedDB and DeleteAllInSharedDB instead take a bare path that is
            // appended to the startup folder.
            return AddUserCollectionToSQLiteDB(keySetItem, db);
        }
        /// <summary>
        /// 将数据插入到共享数据库中
        /// </summary>
        /// <param name = "keySetItem">共享数据</param>
        /// <param name = "strDB">共享数据地址</param>
        /// <returns>返回插入状态</returns>
        public static int InsertToSharedDB(KeySetItem keySetItem, string strDB)
        {
            // strDB is appended directly to the startup path with no separator added, so it needs
            // its own leading path text, such as the "./dat/..." form used elsewhere here. Returns
            // the new row Id, or 0 if the insert fails after the file has opened.
            return InsertToSharedSQLiteDB(keySetItem, strDB);
        }
        /// <summary>
        /// 删除共享数据库中所有数据
        /// </summary>
        /// <param name = "strDB">共享数据库路径</param>
        /// <returns>删除后影响行数</returns>
        public static int DeleteAllInSharedDB(string strDB)
        {
            // Drops and recreates the shared ControlInfo table, so every shared row is lost and
            // the new table starts empty.
            return DeleteAllInSharedSQLiteDB(strDB);
        }
        /// <summary>
        /// 组合分类共享数据IP和地址
        /// </summary>
        /// <param name = "SQLParam">组合SQL参数和数据</param>
        /// <returns>共享数据</returns>
        public static ObservableCollection<string> GroupByInSharedDB(string[] SQLParam)
        {
            // SQLParam must hold at least four entries in this order: type name, brand, model,
            // control text. Each result string joins one UploadInfo and UploadIP pair with a
            // comma.
            return GroupByInSharedSQLiteDB(SQLParam);
        }
        /// <summary>
        /// 更新新遥控器用户编辑后的内容
        /// </summary>
        /// <param name="Id">KeySetItem.Id</param>
        /// <param name="code">KeySetItem.ControlCode</param>
        /// <param name="serialcfg">KeySetItem.SerialPortCfg</param>
        public static void UpdateUserCollectionToDB(int Id, string code, string serialcfg)
        {
            // Always targets the user file under the startup path and changes only ControlCode and
            // SerialConfig. An Id that matches no row changes nothing and raises no error.
            UpdateUserCollectionToSQLiteDB(Id, code, serialcfg);
        }
        /// <summary>
        /// 加载数据库
        /// </summary>
        /// <returns>控制字典表ObservableCollection</returns>
        public static ObservableCollection<KeySetItem> LoadDataFromDB()
        {
            // Returns user rows first, then standard rows, then shared rows. A file that fails to
            // open or read loses only its own remaining rows.
            return LoadDataFromSQLiteDB();
        }
        /// <summary>
        /// 删除用户自定义操作
        /// </summary>
        /// <param name="strConditionQuery">删除条件</param>
        /// <returns>删除影响行数</returns>
        public static int DeleteUserCollectionFromDB(string[] strConditionQuery, string db = connStringUserSQL)
        {
            // Each non-blank entry of strConditionQuery becomes one equality test on a fixed
            // column, chosen by its position. Returns the number of deleted rows, or -1 if the
            // statement fails.
            return DeleteUserCollectionFromSQLiteDB(strConditionQuery, db);
        }

        #region SQLiteDB
        /// <summary>
        /// 从SQLite数据库中获取遥控器信息
        /// </summary>
        /// <param name="iKeyId">Id</param>
        /// <param name="type">ControlType</param>
        /// <param name="bIsUserDB">是否是用户自定义的设备</param>
        /// <param name="bIsShared">是否是共享数据设备</param>
        /// <returns>遥控器信息</returns>
        private static KeySetItem GetKeyInfoFromSQLiteDB(int iKeyId, ControlType type, bool bIsUserDB, bool bIsShared = false)
        {
            // Stays null unless a row is read, so an empty result and any caught error both return
            // null.
            KeySetItem KeySetItem = null;

            // These locals hide the class constants of the same names, so this method always opens
            // files under the startup path rather than the bare relative defaults.
            string connStringStandSQL = @"data source=" + System.Windows.Forms.Application.StartupPath +
            "./dat/stand_db.db3";
            string connStringUserSQL = @"data source=" + System.Windows.Forms.Application.StartupPath + "./dat/user_db.db3";
            string connStringSharedSQL = @"data source=" + System.Windows.Forms.Application.StartupPath + "./dat/share_db.db3";

            string connStringSQL = string.Empty;
            // The query compares against stored Control text, so the enum name is used except for
            // RS232, which is stored with a hyphen. For example, ControlType.IR gives "IR" and
            // ControlType.RS232 gives "RS-232".
            string strControlType = type.ToString();
            if ((type == ControlType.RS232))
            {
                strControlType = "RS-232";
            }
            if (bIsUserDB)
            {
                if (bIsShared)
                {
                    connStringSQL = connStringSharedSQL;
                }
                else
                {
                    connStringSQL = connStringUserSQL;
                }
            }
            else
            {
                connStringSQL = connStringStandSQL;
            }
            // The connection is created outside the try but opened inside it. A file that cannot
            // be opened is therefore caught like any other error and yields null.
            SQLiteConnection m_dbConnection = new SQLiteConnection(connStringSQL);
            try
            {
                m_dbConnection.Open();
                // The plain query is the fallback when the standard file has no HEXINFO table, and
                // it is the only query used for the user and shared files.
                string sql = string.Format("SELECT * FROM ControlInfo WHERE ControlInfo.Control = '{0}' AND  ControlInfo.Id = {1}", strControlType, iKeyId.ToString());
                if (!bIsUserDB)
                {
                    // Only the standard file is checked for a HEXINFO table. The sqlite_master
                    // count query returns one row holding the number of matching tables.
                    using (SQLiteCommand checkCommand = new SQLiteCommand("select count(*) from sqlite_master where type='table' and name='HEXINFO'", m_dbConnection))
                    {
                        using (SQLiteDataReader reader = checkCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if ((reader.GetInt32(0) > 0))
                                {
                                    // When HEXINFO exists, the left join keeps every ControlInfo
                                    // row and puts HEXINFO.HEX in column 8, which is null where no
                                    // HEXINFO row has a matching EMP_ID. The outer select then
                                    // filters on the Control and Id columns of the joined result.
                                    sql = string.Format("select * from (SELECT ControlInfo.Id, TypeName, BrandNam, ModelName,Control,FunctionName,ControlCode,SerialConfig,HEXINFO.HEX  FROM ControlInfo LEFT OUTER JOIN HEXINFO ON ControlInfo.Id = HEXINFO.EMP_ID ) where Control = '{0}' AND  Id = {1}", strControlType, iKeyId.ToString());
                                }
                            }
                        }
                    }
                }
                // sql now holds the joined query if HEXINFO was found in the standard file, and
                // the plain query otherwise.
                using (SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // Only the first matching row is used; the break at the end of the loop
                        // body leaves after it.
                        while (reader.Read())
                        {
                            KeySetItem = new KeySetItem();
                            // Columns are read by position: 0 Id, 1 type name, 2 brand, 3 model, 4
                            // Control text, 5 function name, 6 control code, 7 serial config. The
                            // joined query lists them in this order, and the shared table's schema
                            // creates them in this order with columns 1 to 6 NOT NULL.
                            KeySetItem.Id = reader.GetInt32(0);
                            KeySetItem.DeviceType = reader.GetString(1);
                            KeySetItem.BrandName = reader.GetString(2);
                            KeySetItem.ModelName = reader.GetString(3);
                            // Control text maps back to ControlType, and any text other than the
                            // three known values reads as IR.
                            string strControl = reader.GetString(4);
                            if (strControl == "RS-232")
                            {
                                KeySetItem.CommProtal = ControlType.RS232;
                            }
                            else if (strControl == "IR")
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            else if (strControl == "DC12V")
                            {
                                KeySetItem.CommProtal = ControlType.DC12V;
                            }
                            else
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            KeySetItem.FunctionType = reader.GetString(5);
                            KeySetItem.ControlCode = reader.GetString(6);
                            // SerialConfig may be null (the shared schema leaves it nullable), so
                            // a null becomes an empty string.
                            KeySetItem.SerialPortCfg = (reader.IsDBNull(7) ? string.Empty : reader.GetString(7));
                            // Columns 8 and 9 are read as upload data only for shared rows,
                            // matching the shared table's UploadInfo and UploadIP columns. All
                            // other rows get empty strings.
                            if (bIsShared)
                            {
                                KeySetItem.IsShared = true;
                                KeySetItem.UpLoadInfo = (reader.IsDBNull(8) ? string.Empty : reader.GetString(8));
                                KeySetItem.UpLoadIP = (reader.IsDBNull(9) ? string.Empty : reader.GetString(9));
                            }
                            else
                            {
                                KeySetItem.IsShared = false;
                                KeySetItem.UpLoadInfo = string.Empty;
                                KeySetItem.UpLoadIP = string.Empty;
                            }
                            // For the standard file, column 8 holds HEXINFO.HEX when the join ran.
                            // A value of 1 sets IsHEX; any other value, or a null, clears it.
                            if (!bIsUserDB)
                            {
                                if (!reader.IsDBNull(8))
                                {
                                    if ((reader.GetInt32(8) == 1))
                                    {
                                        KeySetItem.IsHEX = true;
                                    }
                                    else
                                    {
                                        KeySetItem.IsHEX = false;
                                    }
                                }
                                else
                                {
                                    KeySetItem.IsHEX = false;
                                }
                            }
                            // This overrides the value just set. IsHEX from HEXINFO survives only
                            // for an RS232 lookup in the standard file; every other lookup ends
                            // with IsHEX true. For example, an IR lookup in the standard file with
                            // HEX 0 still returns IsHEX true.
                            if ((type != ControlType.RS232) || bIsUserDB)
                            {
                                KeySetItem.IsHEX = true;
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception exSqlite)
            {
            }
            finally
            {
                // Close runs whether or not the read succeeded, so no handle stays open on the
                // file.
                m_dbConnection.Close();
            }
            return KeySetItem;
        }
        /// <summary>
        /// 从SQLite数据库中加载标准操作数据
        /// </summary>
        /// <returns>返回数据集合</returns>
        private static ObservableCollection<KeySetItem> LoadDataFromSQLiteDB()
        {
            // One list gathers the rows of all three files. Each file is read in its own try
            // block, so a missing or broken file leaves out only its own part.
            ObservableCollection<KeySetItem> KeyInfoList = new ObservableCollection<KeySetItem>();

            string connStringStandSQL = @"data source=" + System.Windows.Forms.Application.StartupPath +
            "./dat/stand_db.db3";
            string connStringUserSQL = @"data source=" + System.Windows.Forms.Application.StartupPath +
            "./dat/user_db.db3";
            string connStringSharedSQL =
            @"data source=" + System.Windows.Forms.Application.StartupPath + "./dat/share_db.db3";

            // The user file is read first.
            SQLiteConnection m_dbUserConnection = new SQLiteConnection(connStringUserSQL);

            try
            {
                m_dbUserConnection.Open();
                string sql = "SELECT * FROM ControlInfo";
                using (SQLiteCommand command = new SQLiteCommand(sql, m_dbUserConnection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each item is added as soon as its row is read, so rows read before a
                            // failing row stay in the list.
                            KeySetItem KeySetItem = new KeySetItem();

                            // User rows are read by the same column positions as in
                            // GetKeyInfoFromSQLiteDB.
                            KeySetItem.Id = reader.GetInt32(0);
                            KeySetItem.DeviceType = reader.GetString(1);
                            KeySetItem.BrandName = reader.GetString(2);
                            KeySetItem.ModelName = reader.GetString(3);
                            string strControl = reader.GetString(4);
                            if (strControl == "RS-232")
                            {
                                KeySetItem.CommProtal = ControlType.RS232;
                            }
                            else if (strControl == "IR")
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            else if (strControl == "DC12V")
                            {
                                KeySetItem.CommProtal = ControlType.DC12V;
                            }
                            else
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            KeySetItem.FunctionType = reader.GetString(5);
                            KeySetItem.ControlCode = reader.GetString(6);
                            KeySetItem.SerialPortCfg = (reader.IsDBNull(7) ? string.Empty : reader.GetString(7));
                            // IsUserDefined true, with IsShared left at the model's default, marks
                            // a user-file row. GetKeyInfoFromDB needs bIsUserDB true and bIsShared
                            // false to find it again.
                            KeySetItem.IsUserDefined = true;
                            // User rows are always hex, the same value GetKeyInfoFromSQLiteDB
                            // forces for user-file lookups.
                            KeySetItem.IsHEX = true;
                            KeyInfoList.Add(KeySetItem);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                m_dbUserConnection.Close();
            }

            // The standard file is read second. The same HEXINFO check as in
            // GetKeyInfoFromSQLiteDB decides which query runs.
            SQLiteConnection m_dbConnection = new SQLiteConnection(connStringStandSQL);

            try
            {
                m_dbConnection.Open();
                string sql = "SELECT * FROM ControlInfo";
                using (SQLiteCommand checkCommand = new SQLiteCommand("select count(*) from sqlite_master where type='table' and name='HEXINFO'", m_dbConnection))
                {
                    using (SQLiteDataReader reader = checkCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if ((reader.GetInt32(0) > 0))
                            {
                                // With HEXINFO present, every ControlInfo row is kept, and column
                                // 8 holds HEX, or null where no HEXINFO row matches.
                                sql = "SELECT ControlInfo.Id, TypeName, BrandNam, ModelName,Control,FunctionName,ControlCode,SerialConfig,HEXINFO.HEX  FROM ControlInfo LEFT OUTER JOIN HEXINFO ON ControlInfo.Id = HEXINFO.EMP_ID";
                            }
                        }
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            KeySetItem KeySetItem = new KeySetItem();
                            KeySetItem.Id = reader.GetInt32(0);
                            KeySetItem.DeviceType = reader.GetString(1);
                            KeySetItem.BrandName = reader.GetString(2);
                            KeySetItem.ModelName = reader.GetString(3);
                            string strControl = reader.GetString(4);
                            if (strControl == "RS-232")
                            {
                                KeySetItem.CommProtal = ControlType.RS232;
                            }
                            else if (strControl == "IR")
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            else if (strControl == "DC12V")
                            {
                                KeySetItem.CommProtal = ControlType.DC12V;
                            }
                            else
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            KeySetItem.FunctionType = reader.GetString(5);
                            KeySetItem.ControlCode = reader.GetString(6);
                            KeySetItem.SerialPortCfg = (reader.IsDBNull(7) ? string.Empty : reader.GetString(7));

                            // A HEX value of 1 marks the row as hex; any other value, or a null
                            // from the join, leaves IsHEX false.
                            if (!reader.IsDBNull(8))
                            {
                                if ((reader.GetInt32(8) == 1))
                                {
                                    KeySetItem.IsHEX = true;
                                }
                                else
                                {
                                    KeySetItem.IsHEX = false;
                                }
                            }
                            else
                            {
                                KeySetItem.IsHEX = false;
                            }
                            // IsUserDefined false marks a standard-file row, matching bIsUserDB
                            // false in GetKeyInfoFromDB.
                            KeySetItem.IsUserDefined = false;
                            KeyInfoList.Add(KeySetItem);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                m_dbConnection.Close();
            }

            // The shared file is read last, and its rows also carry the two upload columns.
            SQLiteConnection m_dbSharedConnection = new SQLiteConnection(connStringSharedSQL);

            try
            {
                m_dbSharedConnection.Open();
                string sql = "SELECT * FROM ControlInfo";
                using (SQLiteCommand command = new SQLiteCommand(sql, m_dbSharedConnection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            KeySetItem KeySetItem = new KeySetItem();

                            KeySetItem.Id = reader.GetInt32(0);
                            KeySetItem.DeviceType = reader.GetString(1);
                            KeySetItem.BrandName = reader.GetString(2);
                            KeySetItem.ModelName = reader.GetString(3);
                            string strControl = reader.GetString(4);
                            if (strControl == "RS-232")
                            {
                                KeySetItem.CommProtal = ControlType.RS232;
                            }
                            else if (strControl == "IR")
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            else if (strControl == "DC12V")
                            {
                                KeySetItem.CommProtal = ControlType.DC12V;
                            }
                            else
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            KeySetItem.FunctionType = reader.GetString(5);
                            KeySetItem.ControlCode = reader.GetString(6);
                            KeySetItem.SerialPortCfg = (reader.IsDBNull(7) ? string.Empty : reader.GetString(7));
                            // Columns 8 and 9 are UploadInfo and UploadIP in the schema that
                            // DeleteAllInSharedSQLiteDB creates. Both are nullable there, so nulls
                            // become empty strings.
                            KeySetItem.UpLoadInfo = (reader.IsDBNull(8) ? string.Empty : reader.GetString(8));
                            KeySetItem.UpLoadIP = (reader.IsDBNull(9) ? string.Empty : reader.GetString(9));
                            KeySetItem.IsUserDefined = true;
                            // IsUserDefined and IsShared both true mark a shared-file row. That
                            // flag pair is what makes GetKeyInfoFromDB pick the shared file.
                            KeySetItem.IsShared = true;
                            KeySetItem.IsHEX = true;
                            KeyInfoList.Add(KeySetItem);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                m_dbSharedConnection.Close();
            }

            // The list is returned even if all three reads failed, in which case it is empty.
            return KeyInfoList;
        }
        /// <summary>
        /// 添加新的遥控器数据到SQLite数据库
        /// </summary>
        /// <param name="keySetItem">KeySetItem</param>
        /// <param name="db">SQLite数据库位置</param>
        /// <returns>插入状态</returns>
        private static int AddUserCollectionToSQLiteDB(KeySetItem keySetItem, string db = connStringUserSQL)
        {

            // Stays 0 unless the insert completes.
            int iNewId = 0;

            // Open is outside the try, so a file that cannot be opened throws straight to the
            // caller without reaching the finally.
            SQLiteConnection m_dbUserConnection = new SQLiteConnection(db);
            m_dbUserConnection.Open();

            try
            {
                // Converts the enum to stored text. It starts as "RS-232" and is replaced only for
                // IR or DC12V, so any other ControlType value is stored as "RS-232".
                string strControlType = "RS-232";
                if (keySetItem.CommProtal == ControlType.IR)
                {
                    strControlType = "IR";
                }
                if (keySetItem.CommProtal == ControlType.DC12V)
                {
                    strControlType = "DC12V";
                }

                // Id is left out of the column list so that SQLite assigns it. All values go in as
                // bound parameters, added below without the @ prefix that the statement uses.
                using (SQLiteCommand command = new SQLiteCommand(string.Format("INSERT INTO ControlInfo(TypeName, BrandNam, ModelName, Control, FunctionName, ControlCode, SerialConfig) \r\n                                  VALUES(@DType, @BrName,@ModName,@ConType,@FuncType,@conCode,@SportCfg)"), m_dbUserConnection))
                {

                    command.Parameters.AddWithValue("DType", keySetItem.DeviceType);
                    command.Parameters.AddWithValue("BrName", keySetItem.BrandName);
                    command.Parameters.AddWithValue("ModName", keySetItem.ModelName);
                    // ConType carries the text form, so stored rows hold "RS-232", "IR" or
                    // "DC12V", the values the read methods map back.
                    command.Parameters.AddWithValue("ConType", strControlType);
                    command.Parameters.AddWithValue("FuncType", keySetItem.FunctionType);
                    command.Parameters.AddWithValue("conCode", keySetItem.ControlCode);
                    command.Parameters.AddWithValue("SportCfg", keySetItem.SerialPortCfg);
                    command.ExecuteNonQuery();
                }
                // LastInsertRowId is the rowid of this connection's latest insert and is read
                // before Close. The long value is cast to int to give callers the new record Id.
                iNewId = (int)m_dbUserConnection.LastInsertRowId;

            }
            catch (Exception)
            {
                // The error is rethrown after finally closes the connection, so callers see insert
                // failures; the shared insert instead returns 0.
                throw;
            }
            finally
            {
                m_dbUserConnection.Close();
            }
            return iNewId;
        }
        /// <summary>
        /// 将数据插入到共享数据库中
        /// </summary>
        /// <param name = "keySetItem">共享数据</param>
        /// <param name = "strDB">共享数据地址</param>
        /// <returns>插入状态</returns>
        private static int InsertToSharedSQLiteDB(KeySetItem keySetItem, string strDB)
        {
            int iNewId = 0;

            // Here the caller passes a path, not a connection string; "data source=" and the
            // startup path are added in front of it.
            SQLiteConnection m_dbSharedConnection = new SQLiteConnection("data source=" + System.Windows.Forms.Application.StartupPath + strDB);
            m_dbSharedConnection.Open();

            try
            {
                string strControlType = "RS-232";
                if (keySetItem.CommProtal == ControlType.IR)
                {
                    strControlType = "IR";
                }
                if (keySetItem.CommProtal == ControlType.DC12V)
                {
                    strControlType = "DC12V";
                }

                // Inserts nine columns: the seven user columns plus UploadInfo and UploadIP,
                // matching the table that DeleteAllInSharedSQLiteDB creates.
                using (SQLiteCommand command = new SQLiteCommand(string.Format("INSERT INTO ControlInfo(TypeName, BrandNam, ModelName, Control, FunctionName, ControlCode, SerialConfig,UploadInfo,UploadIP) \r\n                                  VALUES(@DType, @BrName,@ModName,@ConType,@FuncType,@conCode,@SportCfg,@UploadInfo,@UploadIP)"), m_dbSharedConnection))
                {
                    command.Parameters.AddWithValue("DType", keySetItem.DeviceType);
                    command.Parameters.AddWithValue("BrName", keySetItem.BrandName);
                    command.Parameters.AddWithValue("ModName", keySetItem.ModelName);
                    command.Parameters.AddWithValue("ConType", strControlType);
                    command.Parameters.AddWithValue("FuncType", keySetItem.FunctionType);
                    command.Parameters.AddWithValue("conCode", keySetItem.ControlCode);
                    command.Parameters.AddWithValue("SportCfg", keySetItem.SerialPortCfg);
                    command.Parameters.AddWithValue("UploadInfo", keySetItem.UpLoadInfo);
                    command.Parameters.AddWithValue("UploadIP", keySetItem.UpLoadIP);
                    command.ExecuteNonQuery();
                }
                // The shared table's Id is declared INTEGER PRIMARY KEY, which makes it the rowid,
                // so LastInsertRowId equals the new Id.
                iNewId = (int)m_dbSharedConnection.LastInsertRowId;
            }
            catch (Exception)
            {

            }
            finally
            {
                m_dbSharedConnection.Close();
            }

            // 0 signals that the insert did not complete after the file opened, because errors
            // inside the try are caught without rethrowing.
            return iNewId;
        }
        /// <summary>
        /// 重建共享数据库
        /// </summary>
        /// <param name="strDB">共享数据库位置</param>
        /// <returns>重建后状态</returns>
        private static int DeleteAllInSharedSQLiteDB(string strDB)
        {
            // Holds the result of the last statement that ran: DROP's value first, then CREATE's
            // if CREATE succeeds, or 0 if neither ran.
            int iResult = 0;

            SQLiteConnection m_dbSharedConnection = new SQLiteConnection("data source=" + System.Windows.Forms.Application.StartupPath + strDB);

            m_dbSharedConnection.Open();
            // DROP and CREATE run in separate transactions. If DROP fails because the table is
            // already gone, it is rolled back and CREATE still builds the table. If DROP fails
            // while the table still exists, CREATE then fails too and the old rows remain.
            SQLiteTransaction trans = m_dbSharedConnection.BeginTransaction();

            try
            {
                using (SQLiteCommand command = new SQLiteCommand(string.Format("DROP TABLE ControlInfo"), m_dbSharedConnection))
                {
                    iResult = command.ExecuteNonQuery();
                }
                trans.Commit();
            }
            catch (Exception)
            {
                trans.Rollback();
            }
            SQLiteTransaction transCreate = m_dbSharedConnection.BeginTransaction();
            try
            {
                // Shared table schema: Id is INTEGER PRIMARY KEY (the rowid), six text columns are
                // NOT NULL, and SerialConfig, UploadInfo and UploadIP may be null, which is why
                // the read methods check those three for null. SQLite does not enforce the
                // NVARCHAR lengths.
                using (SQLiteCommand command = new SQLiteCommand("CREATE TABLE ControlInfo([Id] INTEGER PRIMARY KEY,[TypeName] NVARCHAR(100) NOT NULL,[BrandNam] NVARCHAR(100) NOT NULL,[ModelName] NVARCHAR(100) NOT NULL,[Control] NVARCHAR(16) NOT NULL,[FunctionName] NVARCHAR(100) NOT NULL,[ControlCode] NVARCHAR(2048) NOT NULL,[SerialConfig] NVARCHAR(64),[UploadInfo] NVARCHAR(100),[UploadIP] NVARCHAR(100))", m_dbSharedConnection))
                {
                    iResult = command.ExecuteNonQuery();
                }

                transCreate.Commit();
            }
            catch (Exception)
            {
                transCreate.Rollback();
            }
            finally
            {
                m_dbSharedConnection.Close();
            }

            return iResult;
        }
        /// <summary>
        /// 组合分类共享数据IP和地址
        /// </summary>
        /// <param name = "SQLParam">组合SQL参数和数据</param>
        /// <returns>共享数据</returns>
        private static ObservableCollection<string> GroupByInSharedSQLiteDB(string[] SQLParam)
        {
            // Gets one string per distinct UploadInfo/UploadIP pair, and stays empty if any error
            // occurs after the file opens.
            ObservableCollection<string> UploadList = new ObservableCollection<string>();

            // Always reads the shared file under the startup path. Open and BeginTransaction sit
            // outside the try, so their errors reach the caller directly.
            SQLiteConnection m_dbSharedConnection = new SQLiteConnection("data source=" + System.Windows.Forms.Application.StartupPath + "./dat/share_db.db3");
            m_dbSharedConnection.Open();
            SQLiteTransaction trans = m_dbSharedConnection.BeginTransaction();
            try
            {
                // SQLParam[3] holds stored Control text. The literal "Unknown" drops the control
                // filter and matches on type, brand and model only. Other values are compared as
                // stored, so RS-232 rows need "RS-232", not the enum name.
                if ("Unknown" != SQLParam[3])
                {
                    // GROUP BY on both columns returns each distinct UploadInfo and UploadIP
                    // combination once, however many function rows share it.
                    using (SQLiteCommand command = new SQLiteCommand(string.Format(@"SELECT UploadInfo,UploadIP FROM ControlInfo  WHERE TypeName=@DType AND  BrandNam= @BrName
                                                        AND ModelName=@ModName AND Control=@ConType GROUP BY UploadInfo,UploadIP"), m_dbSharedConnection))
                    {

                        command.Parameters.AddWithValue("DType", SQLParam[0]);
                        command.Parameters.AddWithValue("BrName", SQLParam[1]);
                        command.Parameters.AddWithValue("ModName", SQLParam[2]);
                        command.Parameters.AddWithValue("ConType", SQLParam[3]);

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string strUploadInfoIP = string.Empty;
                                // Null columns become empty strings before joining, so info "X"
                                // with a null IP gives "X,", and two nulls give ",".
                                strUploadInfoIP = (reader.IsDBNull(0) ? string.Empty : reader.GetString(0));
                                strUploadInfoIP = strUploadInfoIP + "," + (reader.IsDBNull(1) ? string.Empty : reader.GetString(1));
                                UploadList.Add(strUploadInfoIP);
                            }
                        }
                    }
                }
                else
                {
                    using (SQLiteCommand command = new SQLiteCommand(string.Format(@"SELECT UploadInfo,UploadIP FROM ControlInfo  WHERE TypeName=@DType AND  BrandNam= @BrName
                                                        AND ModelName=@ModName GROUP BY UploadInfo,UploadIP"), m_dbSharedConnection))
                    {

                        command.Parameters.AddWithValue("DType", SQLParam[0]);
                        command.Parameters.AddWithValue("BrName", SQLParam[1]);
                        command.Parameters.AddWithValue("ModName", SQLParam[2]);

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string strUploadInfoIP = string.Empty;
                                strUploadInfoIP = (reader.IsDBNull(0) ? string.Empty : reader.GetString(0));
                                strUploadInfoIP = strUploadInfoIP + "," + (reader.IsDBNull(1) ? string.Empty : reader.GetString(1));
                                UploadList.Add(strUploadInfoIP);
                            }
                        }
                    }
                }

                // The transaction wraps only reads, so committing it changes no data.
                trans.Commit();
            }
            catch (Exception)
            {

            }
            finally
            {
                m_dbSharedConnection.Close();
            }
            return UploadList;
        }
        /// <summary>
        /// 更新当前行
        /// </summary>
        /// <param name="Id">Id</param>
        /// <param name="code">HEX码</param>
        /// <param name="serialcfg">串口参数</param>
        private static void UpdateUserCollectionToSQLiteDB(int Id, string code, string serialcfg)
        {

            // Ignores the db-style defaults and always opens the user file under the startup path.
            SQLiteConnection m_dbUserConnection = new SQLiteConnection("data source=" + System.Windows.Forms.Application.StartupPath + "./dat/user_db.db3");
            m_dbUserConnection.Open();

            SQLiteTransaction trans = m_dbUserConnection.BeginTransaction();
            try
            {
                // The row is found by Id alone, and each file numbers its own rows, so the Id must
                // come from a user-file row for the right record to change.
                using (SQLiteCommand command = new SQLiteCommand(string.Format(@"UPDATE ControlInfo SET ControlCode=@uControlCode,SerialConfig=@uSerialCfg WHERE Id=@uID"), m_dbUserConnection))
                {
                    command.Parameters.AddWithValue("uControlCode", code);
                    command.Parameters.AddWithValue("uSerialCfg", serialcfg);
                    command.Parameters.AddWithValue("uID", Id);
                    command.ExecuteNonQuery();
                }
                trans.Commit();
            }
            catch (Exception)
            {
                // Rolls back and rethrows, so the caller sees the failure, and finally still
                // closes the connection.
                trans.Rollback();
                throw;
            }
            finally
            {
                m_dbUserConnection.Close();
            }
        }
        /// <summary>
        /// 删除用户数据库中指定遥控器数据
        /// </summary>
        /// <param name="strConditionQuery">删除条件</param>
        /// <returns>返回影响行数信息</returns>
        private static int DeleteUserCollectionFromSQLiteDB(string[] strConditionQuery, string db = connStringUserSQL)
        {
            // Position i in the condition array selects column TableKeyName[i], so the array must
            // follow this column order and hold at most seven entries. A longer array fails on the
            // index, and the method returns -1.
            String[] TableKeyName = { "TypeName", "BrandNam", "ModelName", "Control", "FunctionName", "ControlCode", "SerialConfig" };
            // db is a full connection string. Its default is the bare relative user-file path, not
            // the startup-path form that the update method uses.
            SQLiteConnection m_dbUserConnection = new SQLiteConnection(db);
            m_dbUserConnection.Open();

            SQLiteTransaction trans = m_dbUserConnection.BeginTransaction();

            // -1 stays as the failure result. ExecuteNonQuery replaces it with the deleted-row
            // count, which is 0 when nothing matched.
            int Result = -1;
            try
            {
                string sql = "delete from ControlInfo where ";
                int iConditionCount = 0;
                // Builds the WHERE clause from non-blank entries only, joined with " and ". For
                // example, {"TV", null, "X1"} gives TypeName=@Condition0 and
                // ModelName=@Condition2.
                for (int i = 0; i < strConditionQuery.Length; i++)
                {
                    // An entry that is null or only whitespace is skipped. The null test comes
                    // first, so Trim never runs on null.
                    if ((strConditionQuery[i] != null) && (strConditionQuery[i].Trim() != "") && (strConditionQuery[i] != string.Empty))
                    {
                        if (iConditionCount > 0)
                        {
                            sql += " and ";
                        }
                        iConditionCount = iConditionCount + 1;
                        sql = sql + TableKeyName[i] + "=@Condition" + i.ToString();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(sql, m_dbUserConnection))
                {
                    // Repeats the test of the first loop, so each placeholder gets its parameter
                    // under the same index. The two tests must stay in step.
                    for (int i = 0; i < strConditionQuery.Length; i++)
                    {
                        if ((strConditionQuery[i] != null) && (strConditionQuery[i].Trim() != "") && (strConditionQuery[i] != string.Empty))
                        {
                            string strConditionName = "Condition" + i.ToString();
                            // Values are trimmed before binding, so " TV " matches a stored "TV"
                            // but not a stored " TV ".
                            string strConditionData = strConditionQuery[i].Trim();
                            command.Parameters.AddWithValue(strConditionName, strConditionData);
                        }
                    }
                    // With no usable condition, the text ends in "where " and fails to parse; the
                    // catch rolls back and -1 is returned.
                    Result = command.ExecuteNonQuery();
                }

                trans.Commit();
            }
            catch (Exception)
            {
                trans.Rollback();
            }
            finally
            {
                m_dbUserConnection.Close();
            }
            return Result;
        }
        #endregion
        #region SQLServerCE
        /// <summary>
        /// 从SQLServerCE数据库中加载标准操作数据
        /// </summary>
        /// <returns>返回数据集合</returns>
        private static ObservableCollection<KeySetItem> LoadDataFromSQLDB()
        {
            // Performs the same three-part load as LoadDataFromSQLiteDB through SqlCe types, in
            // the same order (user, standard, shared), with each file in its own try.
            ObservableCollection<KeySetItem> KeyInfoList = new ObservableCollection<KeySetItem>();

            string connStringStandSQL = @"data source=" + System.Windows.Forms.Application.StartupPath +
            "./dat/stand_db.db3";
            string connStringUserSQL = @"data source=" + System.Windows.Forms.Application.StartupPath +
            "./dat/user_db.db3";
            string connStringSharedSQL =
            @"data source=" + System.Windows.Forms.Application.StartupPath + "./dat/share_db.db3";

            SqlCeConnection m_dbUserConnection = new SqlCeConnection(connStringUserSQL);

            try
            {
                m_dbUserConnection.Open();
                string sql = "SELECT * FROM ControlInfo";
                using (SqlCeCommand command = new SqlCeCommand(sql, m_dbUserConnection))
                {
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            KeySetItem KeySetItem = new KeySetItem();

                            KeySetItem.Id = reader.GetInt32(0);
                            KeySetItem.DeviceType = reader.GetString(1);
                            KeySetItem.BrandName = reader.GetString(2);
                            KeySetItem.ModelName = reader.GetString(3);
                            string strControl = reader.GetString(4);
                            if (strControl == "RS-232")
                            {
                                KeySetItem.CommProtal = ControlType.RS232;
                            }
                            else if (strControl == "IR")
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            else if (strControl == "DC12V")
                            {
                                KeySetItem.CommProtal = ControlType.DC12V;
                            }
                            else
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            KeySetItem.FunctionType = reader.GetString(5);
                            KeySetItem.ControlCode = reader.GetString(6);
                            // Column 7 is read with GetString and no null check. A null
                            // SerialConfig throws, and the catch ends this file's read while
                            // keeping the rows already added.
                            KeySetItem.SerialPortCfg = reader.GetString(7);
                            KeySetItem.IsUserDefined = true;
                            KeySetItem.IsHEX = true;
                            KeyInfoList.Add(KeySetItem);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                m_dbUserConnection.Close();
            }

            SqlCeConnection m_dbConnection = new SqlCeConnection(connStringStandSQL);

            try
            {
                m_dbConnection.Open();
                string sql = "SELECT * FROM ControlInfo";
                using (SqlCeCommand command = new SqlCeCommand(sql, m_dbConnection))
                {
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            KeySetItem KeySetItem = new KeySetItem();
                            KeySetItem.Id = reader.GetInt32(0);
                            KeySetItem.DeviceType = reader.GetString(1);
                            KeySetItem.BrandName = reader.GetString(2);
                            KeySetItem.ModelName = reader.GetString(3);
                            string strControl = reader.GetString(4);
                            if (strControl == "RS-232")
                            {
                                KeySetItem.CommProtal = ControlType.RS232;
                            }
                            else if (strControl == "IR")
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            else if (strControl == "DC12V")
                            {
                                KeySetItem.CommProtal = ControlType.DC12V;
                            }
                            else
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            KeySetItem.FunctionType = reader.GetString(5);
                            KeySetItem.ControlCode = reader.GetString(6);
                            KeySetItem.SerialPortCfg = reader.GetString(7);
                            // Standard rows here always load with IsHEX false, because no HEXINFO
                            // table is consulted by the SqlCe reads.
                            KeySetItem.IsUserDefined = false;
                            KeySetItem.IsHEX = false;
                            KeyInfoList.Add(KeySetItem);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                m_dbConnection.Close();
            }

            SqlCeConnection m_dbSharedConnection = new SqlCeConnection(connStringSharedSQL);

            try
            {
                m_dbSharedConnection.Open();
                string sql = "SELECT * FROM ControlInfo";
                using (SqlCeCommand command = new SqlCeCommand(sql, m_dbSharedConnection))
                {
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            KeySetItem KeySetItem = new KeySetItem();

                            KeySetItem.Id = reader.GetInt32(0);
                            KeySetItem.DeviceType = reader.GetString(1);
                            KeySetItem.BrandName = reader.GetString(2);
                            KeySetItem.ModelName = reader.GetString(3);
                            string strControl = reader.GetString(4);
                            if (strControl == "RS-232")
                            {
                                KeySetItem.CommProtal = ControlType.RS232;
                            }
                            else if (strControl == "IR")
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            else if (strControl == "DC12V")
                            {
                                KeySetItem.CommProtal = ControlType.DC12V;
                            }
                            else
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            KeySetItem.FunctionType = reader.GetString(5);
                            KeySetItem.ControlCode = reader.GetString(6);
                            KeySetItem.SerialPortCfg = reader.GetString(7);
                            // UploadInfo and UploadIP are read without null checks, so a shared
                            // row with either one null stops the shared read at that row.
                            KeySetItem.UpLoadInfo = reader.GetString(8);
                            KeySetItem.UpLoadIP = reader.GetString(9);
                            KeySetItem.IsUserDefined = true;
                            KeySetItem.IsShared = true;
                            KeySetItem.IsHEX = true;
                            KeyInfoList.Add(KeySetItem);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                m_dbSharedConnection.Close();
            }

            return KeyInfoList;
        }
        /// <summary>
        /// 从SQLServerCE数据库中获取遥控器信息
        /// </summary>
        /// <param name="iKeyId">Id</param>
        /// <param name="type">ControlType</param>
        /// <param name="bIsUserDB">是否是用户自定义的设备</param>
        /// <param name="bIsShared">是否是共享数据设备</param>
        /// <returns>遥控器信息</returns>
        private static KeySetItem GetKeyInfoFromSQLDB(int iKeyId, ControlType type, bool bIsUserDB, bool bIsShared = false)
        {
            // Uses the same file choice and single-row read as GetKeyInfoFromSQLiteDB, but without
            // the HEXINFO join and without setting IsHEX.
            KeySetItem KeySetItem = null;

            string connStringStandSQL = @"data source=" + System.Windows.Forms.Application.StartupPath +
            "./dat/stand_db.db3";
            string connStringUserSQL = @"data source=" + System.Windows.Forms.Application.StartupPath + "./dat/user_db.db3";
            string connStringSharedSQL = @"data source=" + System.Windows.Forms.Application.StartupPath + "./dat/share_db.db3";

            string connStringSQL = string.Empty;
            string strControlType = type.ToString();
            if ((type == ControlType.RS232))
            {
                strControlType = "RS-232";
            }
            if (bIsUserDB)
            {
                if (bIsShared)
                {
                    connStringSQL = connStringSharedSQL;
                }
                else
                {
                    connStringSQL = connStringUserSQL;
                }
            }
            else
            {
                connStringSQL = connStringStandSQL;
            }
            SqlCeConnection m_dbConnection = new SqlCeConnection(connStringSQL);
            try
            {
                m_dbConnection.Open();
                string sql = string.Format("SELECT * FROM ControlInfo WHERE ControlInfo.Control = '{0}' AND  ControlInfo.Id = {1}", strControlType, iKeyId.ToString());
                using (SqlCeCommand command = new SqlCeCommand(sql, m_dbConnection))
                {
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            KeySetItem = new KeySetItem();
                            KeySetItem.Id = reader.GetInt32(0);
                            KeySetItem.DeviceType = reader.GetString(1);
                            KeySetItem.BrandName = reader.GetString(2);
                            KeySetItem.ModelName = reader.GetString(3);
                            string strControl = reader.GetString(4);
                            if (strControl == "RS-232")
                            {
                                KeySetItem.CommProtal = ControlType.RS232;
                            }
                            else if (strControl == "IR")
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            else if (strControl == "DC12V")
                            {
                                KeySetItem.CommProtal = ControlType.DC12V;
                            }
                            else
                            {
                                KeySetItem.CommProtal = ControlType.IR;
                            }
                            KeySetItem.FunctionType = reader.GetString(5);
                            KeySetItem.ControlCode = reader.GetString(6);
                            // A null SerialConfig throws here after the item was created. The
                            // caught exception then returns that partly filled item rather than
                            // null.
                            KeySetItem.SerialPortCfg = reader.GetString(7);
                            if (bIsShared)
                            {
                                KeySetItem.IsShared = true;
                                KeySetItem.UpLoadInfo = reader.GetString(8);
                                KeySetItem.UpLoadIP = reader.GetString(9);
                            }
                            else
                            {
                                KeySetItem.IsShared = false;
                                KeySetItem.UpLoadInfo = string.Empty;
                                KeySetItem.UpLoadIP = string.Empty;
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception exSqlite)
            {
            }
            finally
            {
                m_dbConnection.Close();
            }
            return KeySetItem;
        }
        /// <summary>
        /// 添加新的遥控器数据到SQLServerCE数据库
        /// </summary>
        /// <param name="keySetItem">KeySetItem</param>
        /// <returns>插入状态</returns>
        private static int AddUserCollectionToSQLDB(KeySetItem keySetItem, string db = connStringUserSQL)
        {
            int iNewId = 0;

            // The db argument is replaced here, so this method always writes to the user file
            // under the startup path, whatever the caller passed.
            db = @"data source=" + System.Windows.Forms.Application.StartupPath + "./dat/user_db.db3";

            SqlCeConnection m_dbUserConnection = new SqlCeConnection(db);
            m_dbUserConnection.Open();
            // The insert and the identity read run inside one transaction; any failure rolls back
            // and returns 0.
            SqlCeTransaction trans = m_dbUserConnection.BeginTransaction();

            try
            {
                string strControlType = "RS-232";
                if (keySetItem.CommProtal == ControlType.IR)
                {
                    strControlType = "IR";
                }
                if (keySetItem.CommProtal == ControlType.DC12V)
                {
                    strControlType = "DC12V";
                }

                using (SqlCeCommand command = new SqlCeCommand(string.Format("INSERT INTO ControlInfo(TypeName, BrandNam, ModelName, Control, FunctionName, ControlCode, SerialConfig) \r\n                                  VALUES(@DType, @BrName,@ModName,@ConType,@FuncType,@conCode,@SportCfg)"), m_dbUserConnection))
                {

                    command.Parameters.Add("DType", keySetItem.DeviceType);
                    command.Parameters.Add("BrName", keySetItem.BrandName);
                    command.Parameters.Add("ModName", keySetItem.ModelName);
                    command.Parameters.Add("ConType", strControlType);
                    command.Parameters.Add("FuncType", keySetItem.FunctionType);
                    command.Parameters.Add("conCode", keySetItem.ControlCode);
                    command.Parameters.Add("SportCfg", keySetItem.SerialPortCfg);
                    command.ExecuteNonQuery();
                }
                // SELECT @@IDENTITY on the same connection returns the identity value generated by
                // the insert just made, and Convert.ToInt32 turns it into the returned Id.
                using (SqlCeCommand command = new SqlCeCommand("SELECT @@IDENTITY", m_dbUserConnection))
                {

                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        reader.Read();
                        iNewId = Convert.ToInt32(reader.GetValue(0));
                    }
                }

                // Commit happens only after both the insert and the identity read succeed.
                trans.Commit();
            }
            catch (Exception)
            {
                trans.Rollback();
            }
            finally
            {
                m_dbUserConnection.Close();
            }
            return iNewId;
        }
        /// <summary>
        /// 将数据插入到共享数据库中
        /// </summary>
        /// <param name = "keySetItem">KeySetItem</param>
        /// <param name = "strDB">共享数据库地址</param>
        /// <returns>插入状态</returns>
        private static int InsertToSharedSQLDB(KeySetItem keySetItem, string strDB)
        {
            // Mirrors InsertToSharedSQLiteDB: strDB is a path appended to the startup path and
            // nine columns are inserted. The new Id comes from SELECT @@IDENTITY, and failures
            // roll back and return 0.
            int iNewId = 0;

            SqlCeConnection m_dbSharedConnection = new SqlCeConnection("data source=" + System.Windows.Forms.Application.StartupPath + strDB);

            m_dbSharedConnection.Open();

            SqlCeTransaction trans = m_dbSharedConnection.BeginTransaction();

            try
            {
                string strControlType = "RS-232";
                if (keySetItem.CommProtal == ControlType.IR)
                {
                    strControlType = "IR";
                }
                if (keySetItem.CommProtal == ControlType.DC12V)
                {
                    strControlType = "DC12V";
                }

                using (SqlCeCommand command = new SqlCeCommand(string.Format("INSERT INTO ControlInfo(TypeName, BrandNam, ModelName, Control, FunctionName, ControlCode, SerialConfig,UploadInfo,UploadIP) \r\n                                  VALUES(@DType, @BrName,@ModName,@ConType,@FuncType,@conCode,@SportCfg,@UploadInfo,@UploadIP)"), m_dbSharedConnection))
                {
                    command.Parameters.Add("DType", keySetItem.DeviceType);
                    command.Parameters.Add("BrName", keySetItem.BrandName);
                    command.Parameters.Add("ModName", keySetItem.ModelName);
                    command.Parameters.Add("ConType", strControlType);
                    command.Parameters.Add("FuncType", keySetItem.FunctionType);
                    command.Parameters.Add("conCode", keySetItem.ControlCode);
                    command.Parameters.Add("SportCfg", keySetItem.SerialPortCfg);
                    command.Parameters.Add("UploadInfo", keySetItem.UpLoadInfo);
                    command.Parameters.Add("UploadIP", keySetItem.UpLoadIP);
                    command.ExecuteNonQuery();
                }
                using (SqlCeCommand command = new SqlCeCommand("SELECT @@IDENTITY", m_dbSharedConnection))
                {
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        reader.Read();
                        iNewId = Convert.ToInt32(reader.GetValue(0));
                    }
                }
                trans.Commit();
            }
            catch (Exception)
            {
                trans.Rollback();
            }
            finally
            {
                m_dbSharedConnection.Close();
            }
            return iNewId;
        }
        /// <summary>
        /// 重建共享数据库
        /// </summary>
        /// <param name="strDB">共享数据库路径</param>
        /// <returns>重建后状态</returns>
        private static int DeleteAllInSharedSQLDB(string strDB)
        {
            // Unlike DeleteAllInSharedSQLiteDB, the table is kept: its rows are deleted and its Id
            // identity is reset.
            int iResult = 0;

            SqlCeConnection m_dbSharedConnection = new SqlCeConnection("data source=" + System.Windows.Forms.Application.StartupPath + strDB);

            m_dbSharedConnection.Open();
            SqlCeTransaction trans = m_dbSharedConnection.BeginTransaction();
            try{
            // The count of deleted rows goes into iResult and is replaced by the ALTER result if
            // that statement runs.
            using (SqlCeCommand command = new SqlCeCommand(string.Format("DELETE ControlInfo"), m_dbSharedConnection))
            {
            	iResult = command.ExecuteNonQuery();
            }
            trans.Commit();
            }
            catch(Exception exDelete){
            trans.Rollback();
            }
            // The reset runs in its own transaction, so a failed delete does not stop it.
            SqlCeTransaction transAlter = m_dbSharedConnection.BeginTransaction();
            try{
            // IDENTITY (1,1) sets seed 1 and increment 1, so after the delete the next inserted
            // row gets Id 1 again.
            using (SqlCeCommand command = new SqlCeCommand("ALTER TABLE [ControlInfo] ALTER COLUMN [Id] IDENTITY (1,1)", m_dbSharedConnection))
            {
            	iResult = command.ExecuteNonQuery();
            }
            
           
            transAlter.Commit();
            }catch(Exception exAlter)
            {
            transAlter.Rollback();
            }
            finally{
            m_dbSharedConnection.Close();
            }

            // Returns the ALTER result when it ran, otherwise the delete count, or 0 if the delete
            // failed too.
            return iResult;
        }
        /// <summary>
        /// 组合分类共享数据IP和地址
        /// </summary>
        /// <param name = "SQLParam">组合SQL参数和数据</param>
        /// <returns>共享数据</returns>
        private static ObservableCollection<string> GroupByInSharedSQLDB(string[] SQLParam)
        {
            // Applies the same grouped query and "Unknown" rule as GroupByInSharedSQLiteDB. Values
            // are read with GetString and no null check, so a null UploadInfo or UploadIP ends the
            // read, and the list keeps the pairs already added.
            ObservableCollection<string> UploadList = new ObservableCollection<string>();

            SqlCeConnection m_dbSharedConnection = new SqlCeConnection("data source=" + System.Windows.Forms.Application.StartupPath + "./dat/share_db.db3");
            m_dbSharedConnection.Open();
            SqlCeTransaction trans = m_dbSharedConnection.BeginTransaction();
            try
            {
                if ("Unknown" != SQLParam[3])
                {
                    using (SqlCeCommand command = new SqlCeCommand(string.Format(@"SELECT UploadInfo,UploadIP FROM ControlInfo  WHERE TypeName=@DType AND  BrandNam= @BrName
                                                        AND ModelName=@ModName AND Control=@ConType GROUP BY UploadInfo,UploadIP"), m_dbSharedConnection))
                    {

                        command.Parameters.Add("DType", SQLParam[0]);
                        command.Parameters.Add("BrName", SQLParam[1]);
                        command.Parameters.Add("ModName", SQLParam[2]);
                        command.Parameters.Add("ConType", SQLParam[3]);

                        using (SqlCeDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string strUploadInfoIP = string.Empty;
                                strUploadInfoIP = reader.GetString(0);
                                strUploadInfoIP = strUploadInfoIP + @"," + reader.GetString(1);
                                UploadList.Add(strUploadInfoIP);
                            }
                        }
                    }
                }
                else
                {
                    using (SqlCeCommand command = new SqlCeCommand(string.Format(@"SELECT UploadInfo,UploadIP FROM ControlInfo  WHERE TypeName=@DType AND  BrandNam= @BrName
                                                        AND ModelName=@ModName GROUP BY UploadInfo,UploadIP"), m_dbSharedConnection))
                    {

                        command.Parameters.Add("DType", SQLParam[0]);
                        command.Parameters.Add("BrName", SQLParam[1]);
                        command.Parameters.Add("ModName", SQLParam[2]);

                        using (SqlCeDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string strUploadInfoIP = string.Empty;
                                strUploadInfoIP = reader.GetString(0);
                                strUploadInfoIP = strUploadInfoIP + @"," + reader.GetString(1);
                                UploadList.Add(strUploadInfoIP);
                            }
                        }
                    }
                }
                trans.Commit();
            }
            catch (Exception)
            {

            }
            finally
            {
                m_dbSharedConnection.Close();
            }
            return UploadList;
        }
        /// <summary>
        /// 更新当前行
        /// </summary>
        /// <param name="Id">Id</param>
        /// <param name="code">HEX码</param>
        /// <param name="serialcfg">串口参数</param>
        private static void UpdateUserCollectionToSQLDB(int Id, string code, string serialcfg)
        {

            // Performs the same update as UpdateUserCollectionToSQLiteDB, but a failure is rolled
            // back and not rethrown, so the caller gets no sign of it.
            SqlCeConnection m_dbUserConnection = new SqlCeConnection("data source=" + System.Windows.Forms.Application.StartupPath + "./dat/user_db.db3");
            m_dbUserConnection.Open();

            SqlCeTransaction trans = m_dbUserConnection.BeginTransaction();
            try
            {
                using (SqlCeCommand command = new SqlCeCommand(string.Format(@"UPDATE ControlInfo SET ControlCode=@uControlCode,SerialConfig=@uSerialCfg WHERE Id=@uID"), m_dbUserConnection))
                {
                    command.Parameters.Add("uControlCode", code);
                    command.Parameters.Add("uSerialCfg", serialcfg);
                    command.Parameters.Add("uID", Id);
                    command.ExecuteNonQuery();
                }
                trans.Commit();
            }
            catch (Exception)
            {
                trans.Rollback();
            }
            finally
            {
                m_dbUserConnection.Close();
            }
        }
        /// <summary>
        /// 删除用户数据库中指定遥控器数据
        /// </summary>
        /// <param name="strConditionQuery">删除条件</param>
        /// <returns>返回影响行数信息</returns>
        private static int DeleteUserCollectionFromSQLDB(string[] strConditionQuery, string db = connStringUserSQL)
        {
            String[] TableKeyName = { "TypeName", "BrandNam", "ModelName", "Control", "FunctionName", "ControlCode", "SerialConfig" };
            // The db argument is overwritten, so deletes always go to the user file under the
            // startup path.
            db = @"data source=" + System.Windows.Forms.Application.StartupPath + "./dat/user_db.db3";
            SqlCeConnection m_dbUserConnection = new SqlCeConnection(db);
            m_dbUserConnection.Open();

            SqlCeTransaction trans = m_dbUserConnection.BeginTransaction();

            int Result = -1;
            try
            {
                string sql = "delete from ControlInfo where ";
                int iConditionCount = 0;
                // Builds the clause the same way as DeleteUserCollectionFromSQLiteDB: non-blank
                // entries by position, joined with " and ", with -1 returned when the statement
                // fails.
                for (int i = 0; i < strConditionQuery.Length; i++)
                {
                    if ((strConditionQuery[i] != null) && (strConditionQuery[i].Trim() != "") && (strConditionQuery[i] != string.Empty))
                    {
                        if (iConditionCount > 0)
                        {
                            sql += " and ";
                        }
                        iConditionCount = iConditionCount + 1;
                        sql = sql + TableKeyName[i] + "=@Condition" + i.ToString();
                    }
                }
                using (SqlCeCommand command = new SqlCeCommand(sql, m_dbUserConnection))
                {
                    for (int i = 0; i < strConditionQuery.Length; i++)
                    {
                        if ((strConditionQuery[i] != null) && (strConditionQuery[i].Trim() != "") && (strConditionQuery[i] != string.Empty))
                        {
                            string strConditionName = "Condition" + i.ToString();
                            string strConditionData = strConditionQuery[i].Trim();
                            command.Parameters.Add(strConditionName, strConditionData);
                        }
                    }
                    Result = command.ExecuteNonQuery();
                }

                trans.Commit();
            }
            catch (Exception)
            {
                trans.Rollback();
            }
            finally
            {
                m_dbUserConnection.Close();
            }
            return Result;
        }
        #endregion
    }
}
