/*
 * Keeps an in-memory list of KeySetItem command records and answers the cascading choices a UI
 * needs: device type, brand, model, control type and function, each narrowed by the choices above
 * it. Most list methods return strings or ModelSource entries headed by "Select" and, on request,
 * "Add New". Lookups match a record on device, brand, protocol, model, function, upload info,
 * upload IP and shared flag. AddUserKeySetItem and DeleteUserKeySetItem write to the user database
 * and then patch or reload the list. Until LoadFromDatabase or the setter fills the collection,
 * queries return only placeholders.
 */
namespace Torbetor.Model {
    using GalaSoft.MvvmLight;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Torbetor.Common;


    /// <summary>
    /// 命令集实体类
    /// </summary>
    public class KeySetItemInstance : ObservableObject {
        /// <summary>
        /// The same name is passed to both the changing and the changed notification.
        /// </summary>
        public const string KeySetItemCollectionPropertyName = "KeySetItemCollection";
        /// <summary>
        /// Starts as an empty collection, so the Any() guards in the queries work before anything
        /// has been loaded.
        /// </summary>
        private ObservableCollection<KeySetItem> _keySetItemCollection = new ObservableCollection<KeySetItem>();

        /// <summary>
        /// 查询出的数据保存集合
        /// </summary>
        public ObservableCollection<KeySetItem> KeySetItemCollection {
            get {
                return _keySetItemCollection;
            }
            set {
                // Assigning the instance already held does nothing and raises no notifications.
                if (_keySetItemCollection == value) {
                    return;
                }
                RaisePropertyChanging(KeySetItemCollectionPropertyName);
                _keySetItemCollection = value;
                RaisePropertyChanged(KeySetItemCollectionPropertyName);
            }
        }

        public KeySetItemInstance() {
        }

        /// <summary>
        /// 从数据库中读取命令
        /// </summary>
        public void LoadFromDatabase() {
            // Replaces the whole collection and raises change notifications, so code still holding
            // the previous instance keeps the old records.
            KeySetItemCollection = Torbetor.Database.SQLiteDBInterface.LoadDataFromDB();
        }

        /// <summary>
        /// 获取数据库中设备类型集合
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<String> GetDeviceTypeCollection(bool bInsertAddNew = true, ControlType protocol = ControlType.No_Use) {

            // Example with protocol No_Use: records with device types "TV", "Projector", "TV" give
            // "Select", "Add New", "Projector", "TV".
            ObservableCollection<String> myCollection = new ObservableCollection<String>();

            if (KeySetItemCollection.Any()) {
                // No_Use and Unknown let every record through the protocol filter; duplicates are
                // removed before sorting.
                var lstDeviceType = KeySetItemCollection.Where(v => FilterControlCodeByType(protocol, v.CommProtal)).Select(v => v.DeviceType).Distinct().ToList().OrderBy(v => v.ToString());

                if (lstDeviceType.Any()) {
                    myCollection = new ObservableCollection<String>(lstDeviceType);
                }
            }

            // "Add New" goes in at index 0 first and "Select" after it, so "Select" ends up first
            // and "Add New" second.
            if (bInsertAddNew) {
                myCollection.Insert(0, "Add New");
            }

            myCollection.Insert(0, "Select");
            return myCollection;
        }

        /// <summary>
        /// Tri-state filter: true keeps only RS232 records, false keeps only IR records, and null
        /// keeps all.
        /// </summary>
        private bool FilterControlCode(bool? bIsRS232, ControlType type) {
            if (bIsRS232 == true) {
                return type == ControlType.RS232;
            }
            else if (bIsRS232 == false) {
                return type == ControlType.IR;
            }

            return true;
        }

        /// <summary>
        /// A null name or one other than "IR", "RS232" or "DC12V" keeps every record; otherwise
        /// only the matching control type passes.
        /// </summary>
        private bool FilterControlCodeByName(string asControlCode, ControlType type) {
            if (asControlCode==null){
                return true;
            }

            switch (asControlCode) {
                case "IR":
                    return type == ControlType.IR;
                case "RS232":
                    return type == ControlType.RS232;
                case "DC12V":
                    return type == ControlType.DC12V;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Unknown and No_Use both act as wildcards; any other protocol must equal the record's
        /// type exactly.
        /// </summary>
        private bool FilterControlCodeByType(ControlType protocol, ControlType type) {
            if (protocol == ControlType.Unknown) {
                return true;
            }
            if (protocol == ControlType.No_Use) {
                return true;
            }

            return protocol == type;
        }

        /// <summary>
        /// 获取数据库中控制方式集合 (by device)
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public ObservableCollection<String> GetControlTypeCollection(string device, string brand, string model, string strUploadInfo = "", string strUploadIP = "", bool bIsShared = false, bool bInsertAddNew = true, bool? bIsRS232 = null) {

            // Records must match device, brand and model exactly, and also the upload info, upload
            // IP and shared flag. An empty device, brand or model skips the query. A null one
            // throws from Enumerable.Any once the collection has records.
            ObservableCollection<String> myCollection = new ObservableCollection<String>();

            if (KeySetItemCollection.Any() && device.Any() && model.Any() && brand.Any()) {
                var lstControlType = KeySetItemCollection.Where(v => v.DeviceType == device && v.ModelName == model && FilterControlCode(bIsRS232, v.CommProtal) && v.BrandName == brand && v.UpLoadInfo == strUploadInfo && v.UpLoadIP == strUploadIP && v.IsShared == bIsShared)
                                                         .Select(v => v.CommProtal).Distinct();

                if (lstControlType.Any()) {
                    foreach (var item in lstControlType) {

                        // RS232 is shown as "RS-232", the label the fixed-list overload uses;
                        // other types use their enum name.
                        if (item == ControlType.RS232) {
                            myCollection.Add("RS-232");
                            continue;
                        }

                        myCollection.Add(item.ToString());
                    }
                }
            }

            if (bInsertAddNew) {
                myCollection.Insert(0, "Add New");
            }

            // For "Projector", "DC12V" is appended after any protocols found in the records,
            // whatever those records are. Example: Projector records with RS232 and IR give
            // "Select", "Add New", "RS-232", "IR", "DC12V".
            if (device == "Projector"){
                myCollection.Add("DC12V");
            }
            
            myCollection.Insert(0, "Select");
            return myCollection;
        }

        /// <summary>
        /// 获取数据库中控制方式集合 (by device)
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public ObservableCollection<String> GetControlTypeCollection(string device = null) {

            // Fixed list that ignores device and has no "Select" or "Add New" entries.
            return new ObservableCollection<String> { "RS-232", "IR", "DC12V"};
        }

        /// <summary>
        /// 获取数据库中型号集合(by device and brand)
        /// </summary>
        /// <param name="device"></param>
        /// <param name="brand"></param>
        /// <returns></returns>
        public ObservableCollection<String> GetModelNameCollection(string device, string brand, bool bInsertAddNew = true, ControlType protocol = ControlType.No_Use) {

            // Unlike the device, brand and function lists, model names are not sorted; they keep
            // first-seen order.
            ObservableCollection<String> myCollection = new ObservableCollection<String>();

            if (KeySetItemCollection.Any() && device.Any() && brand.Any()) {
                var lstModelName = KeySetItemCollection.Where(v => v.DeviceType == device && FilterControlCodeByType(protocol, v.CommProtal) && v.BrandName == brand)
                                                       .Select(v => v.ModelName).Distinct();

                if (lstModelName.Any()) {
                    myCollection = new ObservableCollection<String>(lstModelName);
                }
            }

            if (bInsertAddNew) {
                myCollection.Insert(0, "Add New");
            }

            myCollection.Insert(0, "Select");
            return myCollection;
        }

        /// <summary>
        /// 获取数据库中型号集合(by device and brand)
        /// </summary>
        /// <param name="device"></param>
        /// <param name="brand"></param>
        /// <returns></returns>
        public ObservableCollection<ModelSource> GetModelSourceCollection(string device, string brand, bool bInsertAddNew = true, ControlType protocol = ControlType.No_Use) {
            ObservableCollection<ModelSource> myCollection = new ObservableCollection<ModelSource>();
            // Converts protocol into the text passed to the shared-database query: Unknown or
            // No_Use become "Unknown", RS232 becomes "RS-232", IR becomes "IR", and every other
            // value becomes "DC12V".
            string strProtocol = string.Empty;
            if (protocol == ControlType.Unknown || protocol == ControlType.No_Use) {
                strProtocol = "Unknown";
            }
            else if (protocol == ControlType.RS232) {
                strProtocol = "RS-232";
            }
            else if (protocol == ControlType.IR) {
                strProtocol = "IR";
            }
            else {
                strProtocol = "DC12V";
            }


            if (KeySetItemCollection.Any() && device.Any() && brand.Any()) {
                // Non-shared models each give one entry with empty upload info.
                var lstModelName = KeySetItemCollection.Where(v => v.DeviceType == device && FilterControlCodeByType(protocol, v.CommProtal) && v.BrandName == brand && v.IsShared == false)
                                                       .Select(v => v.ModelName).Distinct();

                if (lstModelName.Any()) {
                  foreach (var str in lstModelName) {
                      myCollection.Add(new ModelSource(str.ToString(), string.Empty));
                  }
                }
                
                // Shared models are expanded through the shared database, and each one gets one
                // entry per upload-info string returned for [device, brand, model, protocol text].
                // Example: shared model "X1" with results "A" and "B" adds X1/A and X1/B. A shared
                // model with no results is left out. A name found among both shared and non-shared
                // records appears in both groups.
                var lstModelNameShared = KeySetItemCollection.Where(v =>  v.DeviceType == device && FilterControlCodeByType(protocol, v.CommProtal) && v.BrandName == brand && v.IsShared == true)
                                                       .Select(v => v.ModelName).Distinct();
                
                if (lstModelNameShared.Any()) {
                    foreach (var str in lstModelNameShared) {
                        string[] strSelectParam = { device, brand, str.ToString(), strProtocol };
                        ObservableCollection<String> lstShare = GetSharedUploadInfoCollection(strSelectParam);
                        if (0 < lstShare.Count()) {
                            int i = lstShare.Count();
                            for (int j = 0; j < i; j++) {
                                // Created empty and then filled through the setters, which ignore
                                // empty strings, so an empty upload-info result leaves UploadInfo
                                // as "".
                                ModelSource model = new ModelSource("", "");
                                model.ModelName = str.ToString();
                                model.UploadInfo = lstShare[j];
                                myCollection.Add(model);
                            }

                        }
                    }
                }
            }

            if (bInsertAddNew) {
                myCollection.Insert(0, new ModelSource("Add New", string.Empty));
            }

            // As in the string lists, "Select" comes first, followed by "Add New" when it is
            // requested.
            myCollection.Insert(0, new ModelSource("Select", string.Empty));

            return myCollection;
        }

        /// <summary>
        /// 获取数据库中功能集合(by device,brand,model,control,func)
        /// </summary>
        /// <param name="device"></param>
        /// <param name="brand"></param>
        /// <param name="model"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        public ObservableCollection<String> GetFunctionCollection(string device, string brand, string model, ControlType protocol = ControlType.No_Use, bool bInsertAddNew = true, bool? bIsRS232 = null) {

            ObservableCollection<String> myCollection = new ObservableCollection<String>();

            // With protocol Unknown the method returns just "Select", with no functions and no
            // "Add New"; No_Use matches every protocol.
            if (protocol != ControlType.Unknown) {
                if (KeySetItemCollection.Any() && device.Any() && model.Any() && brand.Any()) {
                    var lstFunctionType = KeySetItemCollection.Where(v => v.DeviceType == device && v.ModelName == model && FilterControlCodeByType(protocol, v.CommProtal) && v.BrandName == brand)
                                                              .Select(v => v.FunctionType).Distinct().ToList().OrderBy(v => v.ToString());

                    if (lstFunctionType.Any()) {

                        myCollection = new ObservableCollection<String>(lstFunctionType);
                    }
                }

                if (bInsertAddNew) {
                    myCollection.Insert(0, "Add New");
                }
            }

            myCollection.Insert(0, "Select");
            return myCollection;
        }

        public ObservableCollection<String> GetFunctionCollection_share(string device, string brand, string model, ControlType protocol = ControlType.No_Use, string strUploadInfo = "", string strUploadIP = "", 
                                                                         bool bIsShared = false, bool bInsertAddNew = true, bool? bIsRS232 = null) {
            
            // Non-empty upload info and upload IP together force the shared flag to true and
            // override the argument; otherwise the bIsShared argument is used as given.
            if (strUploadInfo != "" && strUploadIP != "")
            {
                bIsShared = true; 
            }

            ObservableCollection<String> myCollection = new ObservableCollection<String>();

            if (protocol != ControlType.Unknown) {
                if (KeySetItemCollection.Any() && device.Any() && model.Any() && brand.Any()) {
                    // Every field of the key except protocol must match exactly, including the
                    // upload fields. The empty-string defaults therefore select records whose
                    // upload info and IP are empty.
                    var lstFunctionType = KeySetItemCollection.Where(v => v.DeviceType == device && v.ModelName == model && FilterControlCodeByType(protocol, v.CommProtal) && v.BrandName == brand && v.UpLoadInfo == strUploadInfo && v.UpLoadIP == strUploadIP && v.IsShared == bIsShared)
                                                              .Select(v => v.FunctionType).Distinct().ToList().OrderBy(v => v.ToString());

                    if (lstFunctionType.Any()) {

                        myCollection = new ObservableCollection<String>(lstFunctionType);
                    }
                }

                if (bInsertAddNew) {
                    myCollection.Insert(0, "Add New");
                }
            }

            myCollection.Insert(0, "Select");
            return myCollection;
        }

        /// <summary>
        /// 获取数据库中品牌集合(by device)
        /// </summary>
        /// <param name="control"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        public ObservableCollection<String> GetBrandNameCollection(string device, bool bInsertAddNew = true, ControlType protocol = ControlType.No_Use) {
            ObservableCollection<String> myCollection = new ObservableCollection<String>();

            if (KeySetItemCollection.Any() && device.Any()) {
                // Grouping by brand and taking each key gives the distinct brand names, which are
                // then sorted.
                var lstBrandName = KeySetItemCollection.Where(v => v.DeviceType == device && FilterControlCodeByType(protocol, v.CommProtal))
                                                       .GroupBy(v => v.BrandName).Select(v => v.Key).ToList().OrderBy(v => v.ToString());

                if (lstBrandName.Any()) {
                    myCollection = new ObservableCollection<String>(lstBrandName);
                }
            }

            if (bInsertAddNew) {
                myCollection.Insert(0, "Add New");
            }

            myCollection.Insert(0, "Select");
            return myCollection;
        }

        #region Determinations

        /// <summary>
        /// 查找KeySetItem
        /// </summary>
        /// <param name="keySetItem"></param>
        /// <returns></returns>
        public KeySetItem GetKeySetItem(KeySetItem keySetItem) {

            if (KeySetItemCollection.Any()) {
                // Matches the full eight-field key and returns the first match, or null when
                // nothing matches or the list is empty.
                var lstKeySetItem = KeySetItemCollection.Where(v => v.DeviceType == keySetItem.DeviceType && v.BrandName == keySetItem.BrandName && v.CommProtal == keySetItem.CommProtal &&
                                                                    v.ModelName == keySetItem.ModelName && v.FunctionType == keySetItem.FunctionType && v.UpLoadInfo == keySetItem.UpLoadInfo && v.UpLoadIP == keySetItem.UpLoadIP && v.IsShared == keySetItem.IsShared).Distinct();

                if (lstKeySetItem.Any()) {
                    return lstKeySetItem.First();
                }
            }

            return null;
        }

        /// <summary>
        /// 获取SerialPortCfg
        /// </summary>
        /// <param name="keySetItem"></param>
        /// <returns></returns>
        public string GetSerialCfg(KeySetItem keySetItem) {
            if (KeySetItemCollection.Any()) {
                // Returns the serial port setting of the first full-key match, or an empty string.
                var lstSerialPortCfg = KeySetItemCollection.Where(v => v.DeviceType == keySetItem.DeviceType && v.BrandName == keySetItem.BrandName && v.CommProtal == keySetItem.CommProtal &&
                                                                        v.ModelName == keySetItem.ModelName && v.FunctionType == keySetItem.FunctionType && v.UpLoadInfo == keySetItem.UpLoadInfo && v.UpLoadIP == keySetItem.UpLoadIP && v.IsShared == keySetItem.IsShared).Select(v => v.SerialPortCfg).Distinct();

                if (lstSerialPortCfg.Any()) {
                    return lstSerialPortCfg.First();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取接口指令
        /// </summary>
        /// <param name="keySetItem"></param>
        /// <returns></returns>
        public string GetControlCode(KeySetItem keySetItem) {
            if (KeySetItemCollection.Any()) {
                var lstControlCode = KeySetItemCollection.Where(v => v.DeviceType == keySetItem.DeviceType && v.BrandName == keySetItem.BrandName && v.CommProtal == keySetItem.CommProtal &&
                                                                    v.ModelName == keySetItem.ModelName && v.FunctionType == keySetItem.FunctionType && v.UpLoadInfo == keySetItem.UpLoadInfo && v.UpLoadIP == keySetItem.UpLoadIP && v.IsShared == keySetItem.IsShared).Select(v => v.ControlCode).Distinct();

                if (lstControlCode.Any()) {
                    // For IR the stored code is returned upper-cased, for example "a1b2" becomes
                    // "A1B2"; other protocols return it as stored.
                    if (keySetItem.CommProtal == ControlType.IR) {
                        return lstControlCode.First().ToUpper();
                    }

                    return lstControlCode.First();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// 是否存在
        /// </summary>
        /// <param name="keySetItem"></param>
        /// <returns></returns>
        public KeySetItem IsExists(KeySetItem keySetItem) {
            if (KeySetItemCollection.Any()) {
                // Despite its name, this returns the first matching record rather than a bool, and
                // null when there is none. AddUserKeySetItem relies on that record to update it.
                var lst = KeySetItemCollection.Where(v => v.DeviceType == keySetItem.DeviceType && v.BrandName == keySetItem.BrandName && v.CommProtal == keySetItem.CommProtal &&
                                                     v.ModelName == keySetItem.ModelName && v.FunctionType == keySetItem.FunctionType
                                                    && v.UpLoadInfo == keySetItem.UpLoadInfo && v.UpLoadIP == keySetItem.UpLoadIP && v.IsShared == keySetItem.IsShared);
                if (lst.Any()) {
                    return lst.First();
                }
            }

            return null;
        }

        /// <summary>
        /// 是否存在
        /// </summary>
        /// <param name="keySetItem"></param>
        /// <returns></returns>
        public KeySetItem GetIdenticalKeySetItem(KeySetItem keySetItem) {
            if (KeySetItemCollection.Any()) {
                // Adds ControlCode and SerialPortCfg to the key match, so a non-null result means
                // the incoming item changes nothing.
                var lst = KeySetItemCollection.Where(v => v.DeviceType == keySetItem.DeviceType && v.BrandName == keySetItem.BrandName && v.CommProtal == keySetItem.CommProtal &&
                                          v.ModelName == keySetItem.ModelName && v.FunctionType == keySetItem.FunctionType && v.ControlCode == keySetItem.ControlCode && v.SerialPortCfg == keySetItem.SerialPortCfg
                                          && v.UpLoadInfo == keySetItem.UpLoadInfo && v.UpLoadIP == keySetItem.UpLoadIP && v.IsShared == keySetItem.IsShared);
                if (lst.Any()) {
                    return lst.First();
                }
            }

            return null;
        }

        #endregion

        #region DB Handling

        /// <summary>
        /// 添加 User命令集
        /// </summary>
        /// <param name="keySetItem"></param>
        public void AddUserKeySetItem(KeySetItem keySetItem) {
            // No record has this key: the item goes into the user database, takes the Id it
            // returns, is marked user-defined and is added to the list. When an identical record
            // already exists, nothing happens.
            var val = IsExists(keySetItem);
            if (val == null) {
                keySetItem.Id = Torbetor.Database.SQLiteDBInterface.AddUserCollectionToDB(keySetItem, "data source=" + System.Windows.Forms.Application.StartupPath + ConstValue.UserSQLName);   // 更新数据库
                keySetItem.IsUserDefined = true;
                KeySetItemCollection.Add(keySetItem);

                return;
            }
            else if (GetIdenticalKeySetItem(keySetItem) == null) {
                int i;
                // The incoming item is user-defined: the existing record's code and serial setting
                // are updated in the database and in the list, and its Id is kept.
                if (keySetItem.IsUserDefined) {
                    val.ControlCode = keySetItem.ControlCode;
                    Torbetor.Database.SQLiteDBInterface.UpdateUserCollectionToDB(val.Id, keySetItem.ControlCode, keySetItem.SerialPortCfg);
                    i = KeySetItemCollection.IndexOf(val);
                    KeySetItemCollection[i].ControlCode = keySetItem.ControlCode.ToString();
                    KeySetItemCollection[i].SerialPortCfg = keySetItem.SerialPortCfg.ToString();
                    return;
                }
                else {
                    // Modify KeySetItem.FunctionType
                    keySetItem.FunctionType = keySetItem.FunctionType + "_user";
                    val = IsExists(keySetItem);
                    if (val != null) {
                        // A user copy already exists under the suffixed name, so it is updated in
                        // place.
                        Torbetor.Database.SQLiteDBInterface.UpdateUserCollectionToDB(val.Id, keySetItem.ControlCode, keySetItem.SerialPortCfg);
                        int j = KeySetItemCollection.IndexOf(val);
                        KeySetItemCollection[j].ControlCode = keySetItem.ControlCode.ToString();
                        KeySetItemCollection[j].SerialPortCfg = keySetItem.SerialPortCfg.ToString();
                        return;
                    }
                    else {
                        // No user copy exists yet, so a new user-defined record flagged as HEX is
                        // inserted and added to the list.
                        keySetItem.Id = Torbetor.Database.SQLiteDBInterface.AddUserCollectionToDB(keySetItem, "data source=" + System.Windows.Forms.Application.StartupPath + ConstValue.UserSQLName);   // 更新数据库
                        keySetItem.IsUserDefined = true;
                        keySetItem.IsHEX = true;
                        KeySetItemCollection.Add(keySetItem);
                    }
                }
            }
        }

        /// <summary>
        /// 删除 User命令集
        /// </summary>
        /// <param name="strConditionQuery"></param>
        public void DeleteUserKeySetItem(string[] strConditionQuery) {
            // An empty condition array does nothing; a null one throws on Length.
            if (strConditionQuery.Length == 0) {
                return;
            }

            Torbetor.Database.SQLiteDBInterface.DeleteUserCollectionFromDB(strConditionQuery, "data source=" + System.Windows.Forms.Application.StartupPath + ConstValue.UserSQLName);   // 更新数据库
            // Reloads through App.m_Database rather than this instance, so another instance's list
            // is not refreshed by this call.
            App.m_Database.LoadFromDatabase();
        }

        /// <summary>
        /// insert keyset to share db
        /// </summary>
        /// <param name="keySetItem"></param>
        /// <param name="strDB"></param>
        public void InsertKeySetItemToSharedDB(KeySetItem keySetItem, string strDB) {
            // Writes only to the named database; the in-memory list is not changed.
            Torbetor.Database.SQLiteDBInterface.InsertToSharedDB(keySetItem, strDB);
        }

        public void DeleteAllDataSharedDB() {
            // Clears both StandNetSQLName and SharedSQLName; the in-memory list is left as it is.
            Torbetor.Database.SQLiteDBInterface.DeleteAllInSharedDB(ConstValue.StandNetSQLName);
            Torbetor.Database.SQLiteDBInterface.DeleteAllInSharedDB(ConstValue.SharedSQLName);
        }

        public ObservableCollection<String> GetSharedUploadInfoCollection(string[] strSelectParam) {
            // GetModelSourceCollection calls this with [device, brand, model, protocol text] to
            // list the upload-info strings for one shared model.
            return Torbetor.Database.SQLiteDBInterface.GroupByInSharedDB(strSelectParam);
        }

        #endregion

    }
}
