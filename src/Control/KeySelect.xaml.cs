/*
 * Configures one key slot through cascading combo boxes for protocol, then device type, brand,
 * model and function, each choice refilling the next list from App.m_Database. Each selection
 * handler records its choice in the shared working item m_CurKeySet, and GetValue later merges
 * that item with the database record GetKeySetItem returns for it. Picking the "Add New" entry of
 * any list opens the AddNew dialog instead of recording a value. SetKeyName supplies the parent
 * ProgramKeySet; without it, the per-protocol command limits are not checked. A right-click on a
 * combo box captures the item under the mouse for a delete menu that removes matching user
 * records.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torbetor.Common;
using Torbetor.Model;
using System.Reflection;


namespace Torbetor
{
    public partial class KeySelect : UserControl
    {
        /// <summary>
        /// Working item: starts empty, is replaced by a copy in InitKeyValue, is handed to every
        /// AddNew dialog as a copy, and is the lookup key in GetValue and
        /// comFunction_SelectionChanged.
        /// </summary>
        private KeySetItem m_CurKeySet = new KeySetItem();
        private TransmitMode m_TransmitMode { get; set; } 
        /// <summary>
        /// Key identity set by SetKeyName; its only use is as an argument to each AddNew dialog.
        /// </summary>
        private int m_KeyName { get; set; } 
        /// <summary>
        /// Parent used for protocol counts; when null, every limit check below is skipped.
        /// </summary>
        ProgramKeySet pCallBack;

        public KeySelect()
        {
            InitializeComponent();

            // The initial device list uses the overload without a protocol argument; later reloads
            // pass the current or a fixed protocol.
            comDevice.ItemsSource = App.m_Database.GetDeviceTypeCollection(true);
            comProtocol.ItemsSource = App.m_Database.GetControlTypeCollection(null);

            comDevice.SelectedIndex = 0;
            comProtocol.SelectedIndex = 0;
        }
        /// <summary>
        /// pParent defaults to null, which leaves the limit checks in comProtocol_SelectionChanged
        /// and UseCk_Click disabled.
        /// </summary>
        public void SetKeyName(int keyName,ProgramKeySet pParent=null)
        {
            m_KeyName = keyName;
            pCallBack = pParent;
        }
        /// <summary>
        /// Casts each char to a byte, which keeps only its low 8 bits, and formats the bytes with
        /// BitConverter, swapping its dashes for spaces: "AB" gives "41 42", and an empty string
        /// gives "". A null input throws inside the try, so the message box is shown and null is
        /// returned.
        /// </summary>
        public static string StrToHex(string mStr) 
        { 
             try 
             { 
                 char[] charValues = mStr.ToCharArray(); 
                 Byte[] byteValues = new Byte[charValues.Length]; 
                 for (int i = 0; i < charValues.Length; i++) 
                     byteValues[i] = (Byte)charValues[i]; 
                 return BitConverter.ToString(byteValues).Replace("-"," "); 
             } 
             catch(Exception ex)
             {
                 MessageBox.Show(ex.Message);
             }
             return mStr; 
        } 

        /// <summary>
        /// Inverse of StrToHex: spaces are stripped and each two-digit pair becomes one char, so
        /// "41 42" becomes "4142" and then "AB". A pair that does not parse as hex becomes char 0.
        /// An odd digit count makes the last Substring throw, so the catch shows the message and
        /// returns the space-stripped input.
        /// </summary>
        public static string HexToStr(string mHex) 
        { 
            try 
            {
                mHex = mHex.Replace(" ", "");
                if (mHex.Length <= 0)
                    return ""; 
                Byte[] vBytes = new Byte[mHex.Length/2]; 

                for (int i=0; i < mHex.Length; i+=2) 
                    if (!byte.TryParse(mHex.Substring(i,2), System.Globalization.NumberStyles.HexNumber, null, out vBytes[i/2])) 
                        vBytes[i/2] = 0; 

                char[] vChars =new char[vBytes.Length]; 

                for (int i = 0; i < vBytes.Length; i++) 
                    vChars[i] = (char)vBytes[i]; 

                return new String(vChars); 
            } 
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return mHex; 
        }

        /// <summary>
        /// A null argument leaves the control unchanged. Otherwise the fields are set in cascade
        /// order (protocol, device, brand, model, function), so each list is filled before the next
        /// one is set.
        /// </summary>
        public void InitKeyValue(KeySetItem keySetValue = null)
        {
           if(keySetValue != null)
           {
               m_CurKeySet = new KeySetItem(keySetValue);
               chkIndex.IsChecked = true;
               // The RS232 enum value must appear as "RS-232" to match the protocol list text
               // tested in comProtocol_SelectionChanged; other values use their enum names.
               comProtocol.Text = (ControlType.RS232 == keySetValue.CommProtal) ? "RS-232" : keySetValue.CommProtal.ToString();
               comDevice.Text = keySetValue.DeviceType;
               comBrand.Text = keySetValue.BrandName;
               // Indexes 0 and 1 are skipped, in line with the handlers' rule that only a
               // SelectedIndex above 1 counts as a real choice.
               if (comModel.Items.Count > 2)
               {
                   for (int i = 2; i < comModel.Items.Count;i++)
                   {
                       // A model with empty UploadInfo matches by name alone. There is no break,
                       // so when several entries match, the last one stays selected.
                       if ((""==((ModelSource)(comModel.Items[i])).UploadInfo) || (string.Empty == ((ModelSource)(comModel.Items[i])).UploadInfo))
                       {
                           if (keySetValue.ModelName.CompareTo(((ModelSource)(comModel.Items[i])).ModelName) == 0)
                           {
                               comModel.SelectedIndex = i;
                           }
                       }
                       else
                       {
                           // A shared entry's UploadInfo has the form "info,ip", the same one
                           // comModel_SelectionChanged splits. For example, UpLoadInfo "a" and
                           // UpLoadIP "b" give "a,b", and both the name and this string must
                           // match.
                           string vDBShareValue = keySetValue.UpLoadInfo + "," + keySetValue.UpLoadIP;
                           if ((keySetValue.ModelName.CompareTo(((ModelSource)(comModel.Items[i])).ModelName) == 0) && (vDBShareValue.CompareTo(((ModelSource)(comModel.Items[i])).UploadInfo) == 0))
                           {
                               comModel.SelectedIndex = i;
                           }
                       }      
                   }
               }
               comFunction.Text = keySetValue.FunctionType;
               txtCode.Text = keySetValue.ControlCode;

               // RS-232 codes stored as plain text are shown as hex, so a stored "AB" appears as
               // "41 42".
               if(ControlType.RS232 == keySetValue.CommProtal && (!keySetValue.IsHEX))
               {
                   txtCode.Text = StrToHex(keySetValue.ControlCode);
               }
               txtSerialCode.Text = keySetValue.SerialPortCfg;
               // DC12V has no serial settings, so any stored value is hidden.
               if (comProtocol.Text == "DC12V")
               {
                   txtSerialCode.Text = "";
               }
               // Only the low 16 bits are kept, read as signed: a stored 65535 shows as -1.
               delayTime.Value = ((short)(keySetValue.DelayTime & 0xFFFF));
           }
        }
        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate box counts as unused.
        /// </summary>
        public bool IsUsed()
        {
            return(true==chkIndex.IsChecked);
        }
        /// <summary>
        /// Copies the delay, code and used flag from the UI into the working item, then looks up
        /// the full record. The result carries the database's fields, except IsUsed and DelayTime,
        /// which come from the control. It is null when no record matches or the box is unchecked.
        /// delayTime.Value must not be null, or reading .Value throws InvalidOperationException.
        /// </summary>
        public KeySetItem GetValue()
        {
            m_CurKeySet.DelayTime = delayTime.Value.Value;
            m_CurKeySet.ControlCode = txtCode.Text;
            m_CurKeySet.IsUsed = Convert.ToBoolean(chkIndex.IsChecked);
            KeySetItem keySetValue = App.m_Database.GetKeySetItem(m_CurKeySet);
            if (keySetValue == null)
                return null;

            keySetValue.IsUsed = m_CurKeySet.IsUsed;
            keySetValue.DelayTime = m_CurKeySet.DelayTime;
            if (m_CurKeySet.IsUsed)
            {
                return keySetValue;
            }
            return null;
        }
        /// <summary>
        /// The delay can be edited only in Simultaneous mode; m_TransmitMode just keeps the mode.
        /// </summary>
        public void SetKeyTransmitMode(TransmitMode mode)
        {
            m_TransmitMode = mode;
            if (mode == TransmitMode.Simultaneous)
            {
                delayTime.IsEnabled = true;
            }
            else
            {
                delayTime.IsEnabled = false;
            }

        }

        /// <summary>
        /// Picking "Add New" opens the dialog, then reloads the device list for the current
        /// protocol and resets it to index 0, which runs this handler again.
        /// </summary>
        private void comDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(e.AddedItems.Count > 0)
            {
                if(e.AddedItems[0].ToString() == "Add New")
                {
                   AddNew add = new AddNew(new KeySetItem(m_CurKeySet), m_KeyName, "Add New");
                   if (ConstValue.g_programWnd != null)
                   {
                       add.Owner = (ConstValue.g_programWnd);
                   }
                   add.ShowDialog();
                   comDevice.ItemsSource = App.m_Database.GetDeviceTypeCollection(true, m_CurKeySet.CommProtal);
                   comDevice.SelectedIndex = 0;
                }
                else
                {
                    comBrand.IsEnabled = true;
                    comModel.IsEnabled = true;
                    m_CurKeySet.DeviceType = e.AddedItems[0].ToString();
                    // Brands are fetched only for a real device, at index above 1. Otherwise the
                    // brand list keeps its old items.
                    if (comDevice.SelectedIndex > 1)
                    {
                        comBrand.ItemsSource = App.m_Database.GetBrandNameCollection(m_CurKeySet.DeviceType, true, m_CurKeySet.CommProtal);
                    }
                    // "relay link" forces brand index 2 and fixed brand and model texts, and locks
                    // both combos.
                    if(m_CurKeySet.DeviceType == "relay link")
                    {
                        comModel.ItemsSource = null;
                        comFunction.ItemsSource = null;
                        comBrand.SelectedIndex = 2;
                        comBrand.Text = "magic";
                        comModel.Text = "IPA T RLY4";
                        comBrand.IsEnabled = false;
                        comModel.IsEnabled = false;
                    }
                    else
                    {
                        comBrand.SelectedIndex = 0;
                        comModel.ItemsSource = null;
                        comFunction.ItemsSource = null;
                    }
                }
            }
            else
            {
                comBrand.ItemsSource = null;
                comBrand.SelectedIndex = 0;
                comModel.ItemsSource = null;
                comFunction.ItemsSource = null;
            }  
        }

        /// <summary>
        /// Picking "Add New" opens the dialog and returns without changing the protocol or the
        /// lists.
        /// </summary>
        private void comProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0].ToString() == "Add New")
                {
                    AddNew add = new AddNew(new KeySetItem(m_CurKeySet), m_KeyName, "Add New");
                    if (ConstValue.g_programWnd != null)
                    {
                        add.Owner = (ConstValue.g_programWnd);
                    }
                    add.ShowDialog();
                    return;
                }
                comDevice.IsEnabled = true;
                comBrand.IsEnabled = true;
                comModel.IsEnabled = true;

                // The protocol is stored before ScanProtocalNum so the parent recounts with this
                // control's new value; DC12V is stored only in the second switch.
                switch (e.AddedItems[0].ToString())
                {
                    case "RS-232":
                        m_CurKeySet.CommProtal = ControlType.RS232;
                        break;
                    case "IR":
                        m_CurKeySet.CommProtal = ControlType.IR;
                        break;
                    case "DC12V":
                        break;
                    default:
                        m_CurKeySet.CommProtal = ControlType.Unknown;
                        break;
                }
                if(IsUsed())
                {
                    if (this.pCallBack != null)
                        pCallBack.ScanProtocalNum();
                }
                // Limit checks apply only when the key is used and a parent is set. RS-232 is
                // rejected when the count exceeds 4, IR and DC12V when it exceeds 3. Rejection
                // shows a message and moves the selection (RS-232 to index 1, the others to index
                // 0), which re-enters this handler with that protocol.
                switch (e.AddedItems[0].ToString())
                {
                    case "RS-232":
                        if (IsUsed() && (this.pCallBack != null) && (pCallBack.iCountRS > 4))
                        {
                            CopyFailed messageWindow = new CopyFailed(@"There is a limit of 3 x commands for each type of command e.g. a fully populated button would be 3 x IR, 4 x RS-232, 3 x 12v.", "");
                            messageWindow.ShowDialog();
                            comProtocol.SelectedIndex = 1;
                            return;
                        }
                        m_CurKeySet.CommProtal = ControlType.RS232;
                        break;
                    case "IR":
                        if (IsUsed() && (this.pCallBack != null) && (pCallBack.iCountIR > 3))
                        {
                            CopyFailed messageWindow = new CopyFailed(@"There is a limit of 3 x commands for each type of command e.g. a fully populated button would be 3 x IR, 4 x RS-232, 3 x 12v.", "");
                            messageWindow.ShowDialog();
                            comProtocol.SelectedIndex = 0;
                            return;
                        }
                        m_CurKeySet.CommProtal = ControlType.IR;
                        break;
                    case "DC12V":
                        if (IsUsed() && (this.pCallBack != null) && (pCallBack.iCountDC > 3))
                        {
                            CopyFailed messageWindow = new CopyFailed(@"There is a limit of 3 x commands for each type of command e.g. a fully populated button would be 3 x IR, 4 x RS-232, 3 x 12v.", "");
                            messageWindow.ShowDialog();
                            comProtocol.SelectedIndex = 0;
                            return;
                        }
                        m_CurKeySet.CommProtal = ControlType.DC12V;
                        break;
                    default:
                        m_CurKeySet.CommProtal = ControlType.Unknown;
                        // An unrecognised entry stores Unknown and returns before any list is
                        // refilled.
                        return;
                }
                // A new protocol clears the code and serial fields and locks editing until
                // comFunction_SelectionChanged finds a complete selection, then reloads the device
                // list for that protocol.
                if (m_CurKeySet.CommProtal != ControlType.Unknown)
                {
                    txtCode.Text = string.Empty;
                    txtSerialCode.Text = string.Empty;
                    txtSerialCode.IsEnabled = butEdit.IsEnabled =txtCode.IsEnabled = false;
                    comDevice.ItemsSource = App.m_Database.GetDeviceTypeCollection(true, m_CurKeySet.CommProtal);
                }
                else
                {
                    if (comFunction.SelectedIndex > 1 && comBrand.SelectedIndex > 1 && comModel.SelectedIndex > 1)
                    {
                        txtSerialCode.Text = App.m_Database.GetSerialCfg(m_CurKeySet);
                        txtSerialCode.IsEnabled = butEdit.IsEnabled =txtCode.IsEnabled = true;
                    }
                    else
                    {
                        txtSerialCode.IsEnabled = butEdit.IsEnabled =txtCode.IsEnabled = true;
                    }
                }
                // DC12V has no device, brand or model: device index 2 is selected, the texts are
                // set to "N/A", and the combos are locked.
                if (ControlType.DC12V == m_CurKeySet.CommProtal)
                {
                    comBrand.ItemsSource = null;
                    comModel.ItemsSource = null;
                    comFunction.ItemsSource = null;
                    comDevice.SelectedIndex = 2;
                    comDevice.Text = "N/A";
                    comBrand.Text = "N/A";
                    comModel.Text = "N/A";
                    comDevice.IsEnabled = false;
                    comBrand.IsEnabled = false;
                    comModel.IsEnabled = false;
                    
                    
                }
                else
                {
                    // Other protocols restart the cascade at device index 0 with the downstream
                    // lists emptied.
                    comDevice.SelectedIndex = 0;
                    comBrand.ItemsSource = null;
                    comModel.ItemsSource = null;
                    comFunction.ItemsSource = null;
                   
                }
                
                

            }
            else
            {
                comDevice.SelectedIndex = 0;
                comBrand.ItemsSource = null;
                comModel.ItemsSource = null;
                comFunction.ItemsSource = null;
            }
        }
        /// <summary>
        /// Picking "Add New" opens the dialog, resets the brand to index 0 and reloads brands only
        /// when a real device (index above 1) is chosen.
        /// </summary>
        private void comBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0].ToString() == "Add New")
                {
                    AddNew add = new AddNew(new KeySetItem(m_CurKeySet), m_KeyName, "Add New");
                    if (ConstValue.g_programWnd != null)
                    {
                        add.Owner = ConstValue.g_programWnd;
                    }
                    add.ShowDialog();
                    comBrand.SelectedIndex = 0;
                    if (comDevice.SelectedIndex > 1)
                        comBrand.ItemsSource = App.m_Database.GetBrandNameCollection(m_CurKeySet.DeviceType, true, m_CurKeySet.CommProtal);
                    return;
                }
                m_CurKeySet.BrandName = e.AddedItems[0].ToString();

                // Models are ModelSource objects: the combo shows ModelName, and SelectedValue
                // yields UploadInfo, which comModel_SelectionChanged splits.
                comModel.ItemsSource = (App.m_Database.GetModelSourceCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, true, m_CurKeySet.CommProtal));
                comModel.DisplayMemberPath = "ModelName";
                 comModel.SelectedValuePath="UploadInfo";
            }
            else
            {
                comModel.ItemsSource = null;
            }

            // Runs on every path, so each brand change restarts model selection and empties the
            // function list.
            comModel.SelectedIndex = 0;
            comFunction.ItemsSource = null;
        }

        private void comModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Reads the item through SelectedItem cast to ModelSource, not through AddedItems,
                // because the list holds ModelSource objects.
                if (((ModelSource)comModel.SelectedItem).ModelName == "Add New")
                {
                    AddNew add = new AddNew(new KeySetItem(m_CurKeySet), m_KeyName, "Add New");
                    if (ConstValue.g_programWnd != null)
                    {
                        add.Owner = ConstValue.g_programWnd;
                    }
                    add.ShowDialog();
                    comModel.SelectedIndex = 0;
                    // Models are reloaded only when both the device and the brand are real choices
                    // (index above 1).
                    if (comDevice.SelectedIndex > 1 && comBrand.SelectedIndex > 1)
                    {
                        comModel.ItemsSource = App.m_Database.GetModelSourceCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, true, m_CurKeySet.CommProtal);
                        comModel.DisplayMemberPath = "ModelName";
                        comModel.SelectedValuePath = "UploadInfo";
                    }
                    return;
                }
                m_CurKeySet.ModelName = ((ModelSource)comModel.SelectedItem).ModelName; 
                string vUploadStr = comModel.SelectedValue.ToString();
                string vUpLoadInfo = string.Empty;
                string vUpLoadIP = string.Empty;
                bool IsShared = false;                
                try
                {
                    // Empty UploadInfo means a local model, with no upload fields and not shared.
                    if (""==vUploadStr || string.Empty==vUploadStr)
                    {
                        vUpLoadInfo = string.Empty;
                        vUpLoadIP=string.Empty;
                        IsShared = false;
                    }
                    else
                    {
                        // "a,b" gives info "a", IP "b" and shared. An entry without a comma makes
                        // utArray[1] throw, and the empty catch keeps what was already set: info
                        // "a", empty IP, shared.
                        string[] utArray = vUploadStr.Split(',');

                        if (utArray[0]!=""  && utArray[0] != string.Empty)
                        {
                           vUpLoadInfo=utArray[0];
                           IsShared = true;
                        }
                        if (utArray[1]!="" && utArray[1] != string.Empty)
                        {
                            vUpLoadIP = utArray[1];
                            IsShared = true;
                        }
                    } 
                }
                catch
                {
                }
                m_CurKeySet.UpLoadInfo = vUpLoadInfo;
                m_CurKeySet.UpLoadIP = vUpLoadIP;
                m_CurKeySet.IsShared = IsShared;
                // Functions are fetched with the sharing details so shared and local models
                // resolve their own function sets.
                comFunction.ItemsSource = App.m_Database.GetFunctionCollection_share(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, m_CurKeySet.ModelName, m_CurKeySet.CommProtal, m_CurKeySet.UpLoadInfo, m_CurKeySet.UpLoadIP, IsShared, true);
             }
            else
            {
                comFunction.ItemsSource = null;
            }
            // Every model change restarts function selection at index 0.
            comFunction.SelectedIndex = 0;
        }

        private void comFunction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0].ToString() == "Add New")
                {
                    AddNew add = new AddNew(new KeySetItem(m_CurKeySet), m_KeyName, "Add New");
                    if (ConstValue.g_programWnd != null)
                    {
                        add.Owner = ConstValue.g_programWnd;
                    }
                    add.ShowDialog();
                    comFunction.SelectedIndex = 0;
                    // Functions are reloaded only when device, brand and model are all real
                    // choices.
                    if (comDevice.SelectedIndex > 1 && comBrand.SelectedIndex > 1 && comModel.SelectedIndex > 1)
                        comFunction.ItemsSource = App.m_Database.GetFunctionCollection_share(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, m_CurKeySet.ModelName, m_CurKeySet.CommProtal,m_CurKeySet.UpLoadInfo,m_CurKeySet.UpLoadIP,m_CurKeySet.IsShared, true);
                    return;
                }
                m_CurKeySet.FunctionType = e.AddedItems[0].ToString();
                // For IR and RS-232 the full record supplies the code and serial settings; a
                // missing record clears both fields.
                if (m_CurKeySet.CommProtal != ControlType.DC12V)
                {
                    KeySetItem keySetVal = App.m_Database.GetKeySetItem(m_CurKeySet);
                    if (keySetVal != null)
                    {
                        txtCode.Text = keySetVal.ControlCode;
                        // RS-232 codes stored as plain text are shown as hex, as in InitKeyValue.
                        if (ControlType.RS232 == m_CurKeySet.CommProtal)
                        {
                            if (!keySetVal.IsHEX)
                            {
                                txtCode.Text = StrToHex(txtCode.Text);
                            }
                        }
                        txtSerialCode.Text = keySetVal.SerialPortCfg;
                        m_CurKeySet.SerialPortCfg = txtSerialCode.Text;
                    }
                    else
                    {
                        txtCode.Text = string.Empty;
                        txtSerialCode.Text = string.Empty;
                        m_CurKeySet.SerialPortCfg = txtSerialCode.Text;
                    }
                }
                else
                {
                    // DC12V takes only a control code and never has serial settings.
                    txtCode.Text = App.m_Database.GetControlCode(m_CurKeySet);
                    txtSerialCode.Text = string.Empty;
                    m_CurKeySet.SerialPortCfg = txtSerialCode.Text;
                }
            }

            // Runs even when AddedItems is empty; code editing stays locked unless all four lists
            // hold a real choice (index above 1).
            if (comFunction.SelectedIndex > 1 && comBrand.SelectedIndex > 1 
                                                   && comModel.SelectedIndex > 1 && comDevice.SelectedIndex > 1)
            {
                txtSerialCode.IsEnabled = butEdit.IsEnabled = txtCode.IsEnabled = true;
            }
            else
            {
                txtSerialCode.IsEnabled = butEdit.IsEnabled = txtCode.IsEnabled = false;
            }
        }
        /// <summary>
        /// Opens AddNew in "Edit" mode on a copy of the working item. ShowDialog returns a nullable
        /// bool, so both true and null trigger the reload; only an explicit false skips it.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            AddNew edit = new AddNew(new KeySetItem(m_CurKeySet), m_KeyName, "Edit");
            if (ConstValue.g_programWnd != null)
            {
                edit.Owner = ConstValue.g_programWnd;
            }
            if (false != edit.ShowDialog())
            {
                // After an edit, the device list is reloaded for RS232 and both combos are reset
                // to index 0, restarting the cascade.
                comDevice.ItemsSource = App.m_Database.GetDeviceTypeCollection(true, ControlType.RS232);
                comProtocol.ItemsSource = App.m_Database.GetControlTypeCollection(null);

                comDevice.SelectedIndex = 0;
                comProtocol.SelectedIndex = 0;
            }

        }

        public ControlType GetCurKeyControlType()
        {
            return m_CurKeySet.CommProtal;
        }

        /// <summary>
        /// Applies the same per-protocol limits as comProtocol_SelectionChanged, and only when the
        /// box becomes checked and a parent is set. Rejection shows the message and moves the
        /// protocol selection, which re-runs comProtocol_SelectionChanged; the box itself stays
        /// checked.
        /// </summary>
        private void UseCk_Click(object sender, RoutedEventArgs e)
        {
            if (chkIndex.IsChecked == true && this.pCallBack != null)
            {
                pCallBack.ScanProtocalNum();

                switch (m_CurKeySet.CommProtal)
                {
                    case ControlType.RS232:
                        if ((this.pCallBack != null) && (pCallBack.iCountRS)>4)
                        {
                            CopyFailed messageWindow = new CopyFailed(@"There is a limit of 3 x commands for each type of command e.g. a fully populated button would be 3 x IR, 4 x RS-232, 3 x 12v.", "");
                            messageWindow.ShowDialog();
                            comProtocol.SelectedIndex = 1;
                        }
                        else
                            m_CurKeySet.CommProtal = ControlType.RS232;
                            // This break belongs to the case, not to the else, so both branches
                            // end the case.
                            break;


                    case ControlType.IR:
                        if ((this.pCallBack != null) && (pCallBack.iCountIR) > 3)
                        {
                            CopyFailed messageWindow = new CopyFailed(@"There is a limit of 3 x commands for each type of command e.g. a fully populated button would be 3 x IR, 4 x RS-232, 3 x 12v.", "");
                            messageWindow.ShowDialog();
                            comProtocol.SelectedIndex = 0;
                        }
                        else
                            m_CurKeySet.CommProtal = ControlType.IR;
                        break;
                    case ControlType.DC12V:
                        if (IsUsed() && (this.pCallBack != null) && (pCallBack.iCountDC) > 3)
                        {
                            CopyFailed messageWindow = new CopyFailed(@"There is a limit of 3 x commands for each type of command e.g. a fully populated button would be 3 x IR, 4 x RS-232, 3 x 12v.", "");
                            messageWindow.ShowDialog();
                            comProtocol.SelectedIndex = 0;
                        }
                        else
                            m_CurKeySet.CommProtal = ControlType.DC12V;
                        break;
                    default:
                        m_CurKeySet.CommProtal = ControlType.Unknown;
                        break;
                }
            }
        }

        /// <summary>
        /// Holds what the last right-click captured, the item text and the name of the combo
        /// clicked, for Delete_Click to use.
        /// </summary>
        public struct structCurDel
        {
            public string m_CurrentDelete { get; set; }
            public string m_cmbID { get; set; }
        }

        structCurDel m_structCurDel;
        private void com_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ComboBox tempCb = sender as ComboBox;
            // HighlightedItem is a non-public ComboBox property read by reflection to find the
            // dropdown item under the mouse. If the lookup returns null, m_structCurDel keeps its
            // previous values.
            PropertyInfo pHighlightedItem = tempCb.GetType().GetProperty("HighlightedItem", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static);

            try
            {
                if (pHighlightedItem != null)
                {
                    object curItemObject = pHighlightedItem.GetValue(sender, null);
                    // A ModelSource yields its ModelName, a string yields itself, and any other
                    // item falls back to the combo's text.
                    m_structCurDel.m_CurrentDelete = (curItemObject is ModelSource) ? ((ModelSource)curItemObject).ModelName : (curItemObject as string ?? tempCb.Text);
                    m_structCurDel.m_cmbID = tempCb.Name.ToString();
                }

                // A new one-item menu replaces the combo's context menu on each right-click; the
                // empty catch discards any reflection failure.
                ContextMenu cxMenu = new ContextMenu();
                MenuItem item = new MenuItem();

                item.Header = "delete";
                item.Click += new RoutedEventHandler(Delete_Click);

                cxMenu.Items.Add(item);
                tempCb.ContextMenu = cxMenu;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the five-slot condition in the order device, brand, model, protocol, function.
        /// Empty, null or "Select" values leave a slot as string.Empty.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            string[] vDeleteCondition={string.Empty,string.Empty,string.Empty,string.Empty,string.Empty};
            if(m_CurKeySet!=null)
            {
                // Any protocol other than RS232 or IR, including Unknown, is written as "DC12V".
                if(m_CurKeySet.CommProtal==ControlType.RS232)
                {
                    vDeleteCondition[3] = "RS-232";
                }
                else if(m_CurKeySet.CommProtal == ControlType.IR)
                {
                    vDeleteCondition[3] = "IR";
                }
                else
                {
                    vDeleteCondition[3] = "DC12V";
                }
                if(m_CurKeySet.DeviceType!=null && m_CurKeySet.DeviceType!="" && m_CurKeySet.DeviceType!=string.Empty && m_CurKeySet.DeviceType !="Select")
                {
                    vDeleteCondition[0] = m_CurKeySet.DeviceType;
                }
                if(m_CurKeySet.BrandName != null  && m_CurKeySet.BrandName!="" && m_CurKeySet.BrandName!=string.Empty && m_CurKeySet.BrandName != "Select")
                {
                    vDeleteCondition[1] = m_CurKeySet.BrandName;
                }
                if(m_CurKeySet.ModelName!=null && m_CurKeySet.ModelName!="" && m_CurKeySet.ModelName!=string.Empty && m_CurKeySet.ModelName!="Select")
                {
                    vDeleteCondition[2] = m_CurKeySet.ModelName;
                }
                if(m_CurKeySet.FunctionType!=null && m_CurKeySet.FunctionType!="" && m_CurKeySet.FunctionType!=string.Empty && m_CurKeySet.FunctionType!="Select")
                {
                    vDeleteCondition[4] = m_CurKeySet.FunctionType;
                }                                  
            }
            // The right-clicked combo's captured text overrides its slot. For example,
            // right-clicking brand "b" while device "d" is chosen gives device "d" and brand "b".
            // A protocol combo name matches no slot, so nothing is overridden for it.
            if(m_structCurDel.m_cmbID =="comDevice")
            {
                vDeleteCondition[0] = m_structCurDel.m_CurrentDelete;
            }
            if(m_structCurDel.m_cmbID=="comBrand")
            {
                vDeleteCondition[1] = m_structCurDel.m_CurrentDelete;
            }
            if(m_structCurDel.m_cmbID =="comModel")
            {
                vDeleteCondition[2] = m_structCurDel.m_CurrentDelete;
            }
            if(m_structCurDel.m_cmbID == "comFunction")
            {
                vDeleteCondition[4] = m_structCurDel.m_CurrentDelete;
            }
            App.m_Database.DeleteUserKeySetItem(vDeleteCondition);
            // After the delete, the cascade restarts with the RS232 device list and both combos
            // reset to index 0.
            comDevice.ItemsSource = App.m_Database.GetDeviceTypeCollection(true, ControlType.RS232);
            comProtocol.ItemsSource = App.m_Database.GetControlTypeCollection(null);
            comDevice.SelectedIndex = 0;
            comProtocol.SelectedIndex = 0;
            MessageBox.Show("Delete compeletely");
        }
    }
}
