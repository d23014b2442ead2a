/*
 * Serializable, observable record for one key set entry: device, brand and model names, a
 * communication type (CommProtal), a control code, serial-port settings, several flags, a delay
 * and upload details. Every property except Id has a backing field and a name constant. Each
 * setter returns early when the value is unchanged; otherwise it raises PropertyChanging, stores
 * the value, then raises PropertyChanged. The copy constructor duplicates another entry field by
 * field, and ToString gives a one-line summary ending in CRLF.
 */
namespace Torbetor.Model
{
    using GalaSoft.MvvmLight;
    using System;
    using System.Text;
    using Torbetor.Common;

    [Serializable]
    public class KeySetItem : ObservableObject
    {
        /// <summary>
        /// Sets the fields explicitly and puts Id at -1, unlike an entry copied from null, whose Id
        /// stays 0; _isHEX is not set here and stays false.
        /// </summary>
        public KeySetItem()
        {
            _delayTime = 0;
            _controlCode = string.Empty;
            _functionType = string.Empty;
            _isUsed = false;
            _isUserDefined = false;
            _serialPortCfg = string.Empty;
            _deviceType = string.Empty;
            _modelName = string.Empty;
            _brandName = string.Empty;
            _commProtal = ControlType.Unknown;
            _UpLoadInfo = string.Empty;
            _UpLoadIP = string.Empty;
            _IsShared = false;
            Id = -1;
        }

        /// <summary>
        /// Copies all fifteen values of keySetItem straight into the backing fields and Id, so no
        /// change notifications fire while the copy is built; the strings are shared, and strings
        /// cannot change.
        /// </summary>
        public KeySetItem(KeySetItem keySetItem)
        {
            try
            {
                // A null source leaves the field initializers in place: empty strings,
                // ControlType.Unknown, false, 0, and Id 0.
                if (null != keySetItem)
                {
                    _deviceType = keySetItem.DeviceType;
                    _brandName = keySetItem.BrandName;
                    _modelName = keySetItem.ModelName;
                    _commProtal = keySetItem.CommProtal;
                    _functionType = keySetItem.FunctionType;
                    _controlCode = keySetItem.ControlCode;
                    _serialPortCfg = keySetItem.SerialPortCfg;
                    _isUserDefined = keySetItem.IsUserDefined;
                    _isHEX = keySetItem.IsHEX;
                    _isUsed = keySetItem.IsUsed;
                    _UpLoadInfo = keySetItem.UpLoadInfo;
                    _UpLoadIP = keySetItem.UpLoadIP;
                    _IsShared = keySetItem.IsShared;
                    _delayTime = keySetItem.DelayTime;
                    // Any exception raised while copying is caught and discarded, so this
                    // constructor does not throw.
                    Id = keySetItem.Id;
                }
            }
            catch (Exception exception)
            {
            }
        }

        public override string ToString()
        {
            // {0} and {0:X} print Id in decimal and hex, so Id 26 shows as 26[1A] and the default
            // -1 as -1[FFFFFFFF]. For RS232, the control code is shown as its UTF-8 bytes in
            // dashed hex, so "AB" becomes 41-42; other types print it as text. Id 26, RS232, "AB",
            // delay 100 and settings "9600" give "ID:26[1A] RS232/41-42/100/9600" plus CRLF.
            return string.Format("ID:{0}[{0:X}] {1}/{2}/{3}/{4}\r\n", Id,
                                        CommProtal.ToString(),
                                        ControlType.RS232 == CommProtal ? System.BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(ControlCode)) : ControlCode,
                                        DelayTime,
                                        SerialPortCfg);


        }

        /// <summary>
        /// Plain auto-property with no name constant, so changing Id raises no notification.
        /// </summary>
        public int Id{ get; set; }

        /// <summary>
        /// This name is what change listeners receive, so it must match the property name for
        /// bindings to update.
        /// </summary>
        public const string DeviceTypePropertyName = "DeviceType";
        private string _deviceType = "";
        public string DeviceType
        {
            get
            {
                return _deviceType;
            }

            set
            {
                // String == compares contents, so assigning an equal string raises no events.
                if (_deviceType == value)
                {
                    return;
                }

                // PropertyChanging fires while the old value is still stored and PropertyChanged
                // after the new one is in place, so handlers of the first see the old value and
                // handlers of the second see the new one.
                RaisePropertyChanging(DeviceTypePropertyName);
                _deviceType = value;
                RaisePropertyChanged(DeviceTypePropertyName);
            }
        }

        public const string BrandNamePropertyName = "BrandName";
        private string _brandName = "";
        public string BrandName
        {
            get
            {
                return _brandName;
            }

            set
            {
                if (_brandName == value)
                {
                    return;
                }

                RaisePropertyChanging(BrandNamePropertyName);
                _brandName = value;
                RaisePropertyChanged(BrandNamePropertyName);
            }
        }

        public const string ModelNamePropertyName = "ModelName";
        private string _modelName = "";
        public string ModelName
        {
            get
            {
                return _modelName;
            }

            set
            {
                if (_modelName == value)
                {
                    return;
                }

                RaisePropertyChanging(ModelNamePropertyName);
                _modelName = value;
                RaisePropertyChanged(ModelNamePropertyName);
            }
        }

        public const string CommProtalPropertyName = "CommProtal";
        /// <summary>
        /// Starts as Unknown; ToString shows the control code as hex bytes only when this is RS232.
        /// </summary>
        private ControlType _commProtal = ControlType.Unknown;
        public ControlType CommProtal
        {
            get
            {
                return _commProtal;
            }

            set
            {
                // Enum values compare by value, so setting the same type again raises nothing.
                if (_commProtal == value)
                {
                    return;
                }

                RaisePropertyChanging(CommProtalPropertyName);
                _commProtal = value;
                RaisePropertyChanged(CommProtalPropertyName);
            }
        }

        public const string FunctionTypePropertyName = "FunctionType";
        private string _functionType = "";
        public string FunctionType
        {
            get
            {
                return _functionType;
            }

            set
            {
                if (_functionType == value)
                {
                    return;
                }

                RaisePropertyChanging(FunctionTypePropertyName);
                _functionType = value;
                RaisePropertyChanged(FunctionTypePropertyName);
            }
        }

        public const string ControlCodePropertyName = "ControlCode";
        private string _controlCode = "";
        public string ControlCode
        {
            get
            {
                return _controlCode;
            }

            set
            {
                if (_controlCode == value)
                {
                    return;
                }

                RaisePropertyChanging(ControlCodePropertyName);
                _controlCode = value;
                RaisePropertyChanged(ControlCodePropertyName);
            }
        }

        public const string SerialPortCfgPropertyName = "SerialPortCfg";
        private string _serialPortCfg = "";
        public string SerialPortCfg
        {
            get
            {
                return _serialPortCfg;
            }

            set
            {
                if (_serialPortCfg == value)
                {
                    return;
                }

                RaisePropertyChanging(SerialPortCfgPropertyName);
                _serialPortCfg = value;
                RaisePropertyChanged(SerialPortCfgPropertyName);
            }
        }

        public const string IsUserDefinedPropertyName = "IsUserDefined";
        /// <summary>
        /// No initializer, so it starts false unless a constructor sets it.
        /// </summary>
        private bool _isUserDefined;
        public bool IsUserDefined
        {
            get
            {
                return _isUserDefined;
            }

            set
            {
                if (_isUserDefined == value)
                {
                    return;
                }

                RaisePropertyChanging(IsUserDefinedPropertyName);
                _isUserDefined = value;
                RaisePropertyChanged(IsUserDefinedPropertyName);
            }
        }

        public const string IsHEXPropertyName = "IsHEX";
        /// <summary>
        /// Starts false; the default constructor leaves it alone, and the copy constructor copies
        /// it.
        /// </summary>
        private bool _isHEX;
        public bool IsHEX
        {
            get
            {
                return _isHEX;
            }

            set
            {
                if (_isHEX == value)
                {
                    return;
                }

                RaisePropertyChanging(IsHEXPropertyName);
                _isHEX = value;
                RaisePropertyChanged(IsHEXPropertyName);
            }
        }

        public const string IsUsedPropertyName = "IsUsed";
        private bool _isUsed;
        public bool IsUsed
        {
            get
            {
                return _isUsed;
            }

            set
            {
                if (_isUsed == value)
                {
                    return;
                }

                RaisePropertyChanging(IsUsedPropertyName);
                _isUsed = value;
                RaisePropertyChanged(IsUsedPropertyName);
            }
        }

        public const string DelayTimePropertyName = "DelayTime";
        /// <summary>
        /// Any int is accepted, including negative values; the default is 0.
        /// </summary>
        private int _delayTime;
        public int DelayTime
        {
            get
            {
                return _delayTime;
            }

            set
            {
                if (_delayTime == value)
                {
                    return;
                }

                RaisePropertyChanging(DelayTimePropertyName);
                _delayTime = value;
                RaisePropertyChanged(DelayTimePropertyName);
            }
        }
        public const string UpLoadInfoPropertyName = "UpLoadInfo";
        /// <summary>
        /// The initializer and the default constructor both give an empty string, but the setter
        /// also accepts null.
        /// </summary>
        private string _UpLoadInfo = string.Empty;
        public string UpLoadInfo
        {
            get
            {
                return _UpLoadInfo;
            }
            set
            {
                if (_UpLoadInfo == value)
                {
                    return;
                }
                RaisePropertyChanging(UpLoadInfoPropertyName);
                _UpLoadInfo = value;
                RaisePropertyChanged(UpLoadInfoPropertyName);
            }
        }
        public const string UpLoadIPPropertyName = "UpLoadIP";
        private string _UpLoadIP = string.Empty;
        public string UpLoadIP
        {
            get
            {
                return _UpLoadIP;
            }
            set
            {
                if (_UpLoadIP == value)
                {
                    return;
                }
                RaisePropertyChanging(UpLoadIPPropertyName);

                // Set between the two events, in the same order as the other properties.
                _UpLoadIP = value;
                RaisePropertyChanged(UpLoadIPPropertyName);
            }
        }
        public const string IsSharedPropertyName = "IsShared";
        private bool _IsShared;
        public bool IsShared
        {
            get
            {
                return _IsShared;
            }
            set
            {
                if (_IsShared == value)
                {
                    return;
                }
                RaisePropertyChanging(IsSharedPropertyName);

                // Like every other setter, this raises events only when the flag actually flips.
                _IsShared = value;
                RaisePropertyChanged(IsSharedPropertyName);
            }
        }
    }
}
