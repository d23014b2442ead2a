/*
 * Dialog that edits up to 15 key functions for one device model and saves them to the local
 * database, then may upload them. The model is reached through RS-232, IR or another control type.
 * The constructor builds a new key set from the one passed in, creates the 15 KeyFunction rows and
 * fills the cascading device, brand and model combo boxes. Each selection handler writes its
 * choice back into that key set and refreshes every row from it. On save, each used row is stored
 * through App.m_Database, and its function and code are posted to a URL read from config.ini. A
 * dispatcher timer started after rendering keeps Save disabled until the selections and every row
 * are ready.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Net;

namespace Torbetor
{
    /// <summary>
    /// Interaction logic for AddNew.xaml.
    /// </summary>
    public partial class AddNew : Window
    {
        /// <summary>
        /// Key set built from the constructor argument; the combo handlers change this object and
        /// every KeyFunction row is refreshed from it, not from the caller's object.
        /// </summary>
        private Torbetor.Model.KeySetItem m_CurKeySet
        {
            get;
            set;
        }

        /// <summary>
        /// Passed unchanged to each KeyFunction row when it is created.
        /// </summary>
        private int m_KeyName
        {
            get;
            set;
        }

        /// <summary>
        /// Always holds 15 rows after construction; the loops elsewhere still skip null entries.
        /// </summary>
        private KeyFunction[] m_KeyFunction = new KeyFunction[15];
        public AddNew(Torbetor.Model.KeySetItem keySet, int KeyName, string sTitle = "Add New")
        {
            InitializeComponent();

            this.Title = sTitle;
            this.m_KeyName = KeyName;
   
            // Built before anything reads CommProtal, because the panel, the combo sources and the
            // serial settings below all branch on this object.
            m_CurKeySet = new Torbetor.Model.KeySetItem(keySet);

            if (m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232)
            {
                this.panelRS232.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.panelRS232.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Each row gets its index i and a 12-pixel top margin, and is appended to
            // panelEditItems in index order.
            for (int i = 0; i < 15; ++i)
            {
                this.m_KeyFunction[i] = new KeyFunction(this.m_CurKeySet, this.m_KeyName, i);
                this.m_KeyFunction[i].Margin = new Thickness(0, 12, 0, 0);
                this.panelEditItems.Children.Add(this.m_KeyFunction[i]);
            }
            // Only row 0 starts as used, and butSave_Click saves only rows that report IsUsed.
            this.m_KeyFunction[0].SetUsed(true);

            // The lists load in cascade: each level loads only when the level above has a
            // non-empty stored value. For example, a key set with DeviceType and BrandName but an
            // empty ModelName gets device and brand preselected, the model list loaded and no
            // model chosen. Models bind with ModelName as display text and UploadInfo as
            // SelectedValue, which the model handlers later split.
            if (m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232)
            {
                this.comDevice.ItemsSource = App.m_Database.GetDeviceTypeCollection(false, Torbetor.Common.ControlType.RS232);
                if (m_CurKeySet.DeviceType.Length > 0)
                {
                    this.comDevice.Text = keySet.DeviceType;
                    this.comBrand.ItemsSource = App.m_Database.GetBrandNameCollection(this.m_CurKeySet.DeviceType, false, Torbetor.Common.ControlType.RS232);
                    if (m_CurKeySet.BrandName.Length > 0)
                    {
                        this.comBrand.Text = keySet.BrandName;
                        comModel.ItemsSource = App.m_Database.GetModelSourceCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, false,Torbetor.Common.ControlType.RS232);
                        this.comModel.DisplayMemberPath = "ModelName";
                        this.comModel.SelectedValuePath = "UploadInfo"; 
                        if (m_CurKeySet.ModelName.Length > 0)
                        {
                            this.comModel.Text = keySet.ModelName;
                        }
                    }
                }
            }
            else if(m_CurKeySet.CommProtal == Torbetor.Common.ControlType.IR)
            {
                this.comDeviceIR.ItemsSource = App.m_Database.GetDeviceTypeCollection(false, Torbetor.Common.ControlType.IR);
                if (m_CurKeySet.DeviceType.Length > 0)
                {
                    this.comDeviceIR.Text = keySet.DeviceType;
                    this.comBrandIR.ItemsSource = App.m_Database.GetBrandNameCollection(this.m_CurKeySet.DeviceType, false, Torbetor.Common.ControlType.IR);
                    if (m_CurKeySet.BrandName.Length > 0)
                    {
                        this.comBrandIR.Text = keySet.BrandName;
                        comModelIR.ItemsSource = App.m_Database.GetModelSourceCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, false, Torbetor.Common.ControlType.IR);
                        this.comModelIR.DisplayMemberPath = "ModelName";
                        this.comModelIR.SelectedValuePath = "UploadInfo"; 
                        if (m_CurKeySet.ModelName.Length > 0)
                        {
                            this.comModelIR.Text = keySet.ModelName;
                        }
                    }
                }
            }else
            {
                // Any control type other than RS232 and IR, such as DC12V, reuses the IR combo
                // boxes but queries the DC12V collections.
                this.comDeviceIR.ItemsSource = App.m_Database.GetDeviceTypeCollection(false, Torbetor.Common.ControlType.DC12V);
                if (m_CurKeySet.DeviceType.Length > 0)
                {
                    this.comDeviceIR.Text = keySet.DeviceType;
                    this.comBrandIR.ItemsSource = App.m_Database.GetBrandNameCollection(this.m_CurKeySet.DeviceType, false, Torbetor.Common.ControlType.DC12V);
                    if (m_CurKeySet.BrandName.Length > 0)
                    {
                        this.comBrandIR.Text = keySet.BrandName;
                        comModelIR.ItemsSource = App.m_Database.GetModelSourceCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, false, Torbetor.Common.ControlType.DC12V);
                        this.comModelIR.DisplayMemberPath = "ModelName";
                        this.comModelIR.SelectedValuePath = "UploadInfo";
                        if (m_CurKeySet.ModelName.Length > 0)
                        {
                            this.comModelIR.Text = keySet.ModelName;
                        }
                    }
                }
            }


            // SerialPortCfg is comma-separated with the baud rate first and a check code second.
            // "9600,2,1,8" gives baud 9600 and check index 1, while a check code of 0 or 1 gives
            // index 0. Fewer than two parts, or a non-numeric second part, throws out of the
            // constructor.
            if ((m_CurKeySet.SerialPortCfg.Trim() != "")&&( m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232))
            {
                string[] strConfig = m_CurKeySet.SerialPortCfg.Split(',');
                comBaudrate.Text = strConfig[0];
                string strEvCheck = strConfig[1];
                if (Convert.ToInt32(strEvCheck) > 0)
                {
                    comCheck.SelectedIndex = Convert.ToInt32(strEvCheck) - 1;
                }
                else
                {
                    comCheck.SelectedIndex = 0;
                }
            }


            // Baud rate, check text and the hex flag are pushed into each row before
            // RefreshFunction, so each row starts with the dialog's current serial and display
            // settings.
            foreach (var item in m_KeyFunction)
            {
                if (item != null)
                {
                    item.SetBaudrate(comBaudrate.Text);
                    item.SetEvCheck(comCheck.Text);
                    item.SetDisplay(radHexShow.IsChecked == true);
                    item.RefreshFunction(this.m_CurKeySet);
                }
            }

            // Edit mode depends on the exact title "Edit" and on every identifying field being
            // set; only row 0 is prefilled with the stored function and code.
            if (this.Title == "Edit" &&this.m_CurKeySet.ModelName.Length > 0 && this.m_CurKeySet.DeviceType.Length > 0 && this.m_CurKeySet.BrandName.Length > 0 && this.m_CurKeySet.FunctionType.Length > 0 && this.m_KeyFunction[0] != null)
            {
                this.m_KeyFunction[0].comFunction.Text = this.m_CurKeySet.FunctionType;
                
                // When the database has no matching item, row 0 is left with an empty code.
                Torbetor.Model.KeySetItem dbKeySetItem = App.m_Database.GetKeySetItem(m_CurKeySet);
                
                    if (dbKeySetItem != null)
                    {
                        this.m_KeyFunction[0].txtCode.Text = dbKeySetItem.ControlCode;

                        // With hex display on for RS232, a code stored as plain text is shown
                        // converted, so "AB" appears as "41 42".
                        if ((radHexShow.IsChecked == true) && (m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232) && !dbKeySetItem.IsHEX)
                        {
                            this.m_KeyFunction[0].txtCode.Text = StrToHex(this.m_KeyFunction[0].txtCode.Text);

                        }
                    }
                    else
                    {
                        this.m_KeyFunction[0].txtCode.Text = "";
                    }
                
            }
        }

        /// <summary>
        /// Handles the RS232 device list. It records the device, reloads or resets the brand list,
        /// clears the model list and then refreshes all rows.
        /// </summary>
        private void comDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    this.m_CurKeySet.DeviceType = e.AddedItems[0].ToString();
                    // Index 0 is the placeholder entry. Choosing it still records its text as
                    // DeviceType but keeps the previous brand list.
                    if (this.comDevice.SelectedIndex >= 1)
                    {
                        this.comBrand.ItemsSource = App.m_Database.GetBrandNameCollection(this.m_CurKeySet.DeviceType, false, Torbetor.Common.ControlType.RS232);
                    }
                }
                else
                {
                    // An empty AddedItems means the selection was cleared, so the brand list falls
                    // back to a single "Select" entry.
                    this.comBrand.ItemsSource = new string[] { "Select" };
                }
                // Resetting the brand selection and clearing the models means any device change
                // invalidates the lower levels, so brand and model must be chosen again.
                this.comBrand.SelectedIndex = 0;

                this.comModel.ItemsSource = null;

                foreach (var item in this.m_KeyFunction)
                {
                    if (item != null)
                    {
                        item.RefreshFunction(this.m_CurKeySet);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only shown to the user and are not rethrown, so the dialog stays
                // open.
                MessageBox.Show(ex.Message);
            }
        }

        private void comBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    this.m_CurKeySet.BrandName = e.AddedItems[0].ToString();
                    // Here the model list is queried with ControlType.No_Use as its control type.
                    this.comModel.ItemsSource = App.m_Database.GetModelSourceCollection(this.m_CurKeySet.DeviceType, this.m_CurKeySet.BrandName, false, Torbetor.Common.ControlType.No_Use);
                    this.comModel.DisplayMemberPath = "ModelName";
                    this.comModel.SelectedValuePath = "UploadInfo";
                }
                else
                {
                    this.comModel.ItemsSource = null;
                }
                // Selecting the first model may raise comModel_SelectionChanged, which records the
                // model and refreshes the rows.
                this.comModel.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void comModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    // SelectedItem must be a ModelSource, or the cast throws and the outer catch
                    // shows the message.
                    this.m_CurKeySet.ModelName = ((Torbetor.Model.ModelSource)this.comModel.SelectedItem).ModelName;

                    // SelectedValue is the model's UploadInfo. A value "a,b" sets UpLoadInfo "a",
                    // UpLoadIP "b" and IsShared true, and either part being non-empty sets
                    // IsShared. A value with no comma throws at strUploadParts[1] inside the inner
                    // try. For "abc" that leaves UpLoadInfo "abc", an empty IP and IsShared true.
                    string modelinfo = this.comModel.SelectedValue.ToString();
                    string strUploadInfo = string.Empty;
                    string strUploadIP = string.Empty;
                    bool bIsShared = false;
                    try
                    {
                        if (("" != modelinfo) || (string.Empty != modelinfo))
                        {
                            string[] strUploadParts = modelinfo.Split(',');
                            if (strUploadParts[0] != "" && strUploadParts[0] != string.Empty)
                            {
                                strUploadInfo = strUploadParts[0];
                                bIsShared = true;
                                
                            }
                            if (strUploadParts[1] != "" && strUploadParts[1] != string.Empty)
                            {
                                strUploadIP = strUploadParts[1];
                                bIsShared = true;

                            }
                        }
                    }
                    catch (Exception)
                    { }

                    this.m_CurKeySet.UpLoadInfo = strUploadInfo;
                    this.m_CurKeySet.UpLoadIP = strUploadIP;
                    this.m_CurKeySet.IsShared = bIsShared;


                }
                
                // Rows are refreshed even when AddedItems is empty and the key set was left
                // unchanged.
                foreach (var item in this.m_KeyFunction)
                {
                    if (item != null)
                    {
                        item.RefreshFunction(this.m_CurKeySet);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// IR and DC12V counterpart of comModel_SelectionChanged, reading comModelIR with the same
        /// UploadInfo splitting rules.
        /// </summary>
        private void comModelIR_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    this.m_CurKeySet.ModelName = ((Torbetor.Model.ModelSource)this.comModelIR.SelectedItem).ModelName;

                    string modelinfo = this.comModelIR.SelectedValue.ToString();
                    string strUploadInfo = string.Empty;
                    string strUploadIP = string.Empty;
                    bool bIsShared = false;
                    try
                    {
                        if (("" != modelinfo) || (string.Empty != modelinfo))
                        {
                            string[] strUploadParts = modelinfo.Split(',');
                            if (strUploadParts[0] != "" && strUploadParts[0] != string.Empty)
                            {
                                strUploadInfo = strUploadParts[0];
                                bIsShared = true;

                            }
                            if (strUploadParts[1] != "" && strUploadParts[1] != string.Empty)
                            {
                                strUploadIP = strUploadParts[1];
                                bIsShared = true;

                            }
                        }
                    }
                    catch (Exception)
                    { }

                    this.m_CurKeySet.UpLoadInfo = strUploadInfo;
                    this.m_CurKeySet.UpLoadIP = strUploadIP;
                    this.m_CurKeySet.IsShared = bIsShared;
                }
                
                foreach (var item in this.m_KeyFunction)
                {
                    if (item != null)
                    {
                        item.RefreshFunction(this.m_CurKeySet);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void comBrandIR_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    this.m_CurKeySet.BrandName = e.AddedItems[0].ToString();
                    // The placeholder at index 0 skips reloading, and the current CommProtal
                    // decides whether DC12V or IR models are queried.
                    if (this.comBrandIR.SelectedIndex>=1)
                    {
                        if (this.m_CurKeySet.CommProtal == Torbetor.Common.ControlType.DC12V)
                        {
                            this.comModelIR.ItemsSource = App.m_Database.GetModelSourceCollection(this.m_CurKeySet.DeviceType, this.m_CurKeySet.BrandName,false, Torbetor.Common.ControlType.DC12V);

                        }
                        else
                        {
                            this.comModelIR.ItemsSource = App.m_Database.GetModelSourceCollection(this.m_CurKeySet.DeviceType, this.m_CurKeySet.BrandName, false,Torbetor.Common.ControlType.IR);
                        }
                        this.comModelIR.DisplayMemberPath = "ModelName";
                        this.comModelIR.SelectedValuePath = "UploadInfo";
                    }
                }
                else
                {
                    this.comModelIR.ItemsSource = null;
                }
                // Selecting the first model may raise comModelIR_SelectionChanged, which records
                // the model and refreshes the rows.
                this.comModelIR.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// IR and DC12V counterpart of comDevice_SelectionChanged; it picks the brand collection by
        /// CommProtal and resets the brand and model levels below.
        /// </summary>
        private void comDeviceIR_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    this.m_CurKeySet.DeviceType = e.AddedItems[0].ToString();
                    if (this.comDeviceIR.SelectedIndex >= 1)
                    {
                        if (this.m_CurKeySet.CommProtal == Torbetor.Common.ControlType.DC12V)
                        {
                            this.comBrandIR.ItemsSource = App.m_Database.GetBrandNameCollection(this.m_CurKeySet.DeviceType, false, Torbetor.Common.ControlType.DC12V);

                        }
                        else
                        {
                            this.comBrandIR.ItemsSource = App.m_Database.GetBrandNameCollection(this.m_CurKeySet.DeviceType,false, Torbetor.Common.ControlType.IR);
                        }
                    }
                    
                }
                else
                {
                    this.comBrandIR.ItemsSource = new string[] { "Select" };
                }
                this.comBrandIR.SelectedIndex = 0;

                this.comModelIR.ItemsSource = null;

                foreach (var item in this.m_KeyFunction)
                {
                    if (item != null)
                    {
                        item.RefreshFunction(this.m_CurKeySet);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            // A false DialogResult tells the caller that nothing was saved.
            this.DialogResult = false;
            this.Close();
        }

        private void butSave_Click(object sender, RoutedEventArgs e)
        {
            string strUploadHead = string.Empty;
            string strUploadBody = string.Empty;
            // The local IPv4 address is read once and appended to the query string as UploadInfo.
            string strUploadIP = GetAddressLocalIP();
            if (m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232)
            {
                // Device, brand and model come from the combo text and are escaped with
                // Uri.EscapeDataString before being put into the query string.
                strUploadHead = "Device=" + Uri.EscapeDataString(comDevice.Text) + "&Brand=" + Uri.EscapeDataString(comBrand.Text) + "&Model=" + Uri.EscapeDataString(comModel.Text) + "&ControlType=RS-232&SerialConf=";

                // Check index maps to a stored code as index 0 to 0, 1 to 2 and 2 to 3, so code 1
                // is never written. The constructor maps a code back with value minus one, and
                // baud 9600 at index 1 gives "9600,2,1,8".
                int iCheck = comCheck.SelectedIndex;
                if (iCheck > 0)
                {
                    iCheck++;
                }
                strUploadHead += comBaudrate.Text +"," + iCheck.ToString() + "," + "1,8";

                strUploadHead = strUploadHead + "&UploadInfo=" + strUploadIP;

            }
            else if (m_CurKeySet.CommProtal == Torbetor.Common.ControlType.IR)
            {
                // IR always sends a fixed serial configuration of 19200,0,1,8.
                strUploadHead = "Device=" + Uri.EscapeDataString(comDeviceIR.Text) + "&Brand=" + Uri.EscapeDataString(comBrandIR.Text) + "&Model=" + Uri.EscapeDataString(comModelIR.Text) + "&ControlType=IR&SerialConf=19200,0,1,8" + "&UploadInfo=";
                strUploadHead = strUploadHead + strUploadIP;
            }

            // For control types other than RS232 and IR the head stays empty. Rows are still saved
            // to the database, but nothing is uploaded.
            foreach (KeyFunction item in this.m_KeyFunction)
            {
                if ((item != null)&& (item.IsUsed()))
                {
                    // Identity fields are overwritten from the combo boxes, so every saved row
                    // shares the dialog's device, brand and model. For other control types the
                    // values from GetValue are kept.
                    Torbetor.Model.KeySetItem keyset = item.GetValue();
                    if (m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232)
                    {
                        keyset.DeviceType = comDevice.Text;
                        keyset.BrandName = comBrand.Text;
                        keyset.ModelName = comModel.Text;
                        int iCheck = comCheck.SelectedIndex;
                        if (iCheck > 0)
                        {
                            iCheck++;
                        }
                        keyset.SerialPortCfg = comBaudrate.Text + ","  + iCheck.ToString() + ","+"1,8";
                    }
                    else if (m_CurKeySet.CommProtal == Torbetor.Common.ControlType.IR)
                    {
                        keyset.DeviceType = comDeviceIR.Text;
                        keyset.BrandName = comBrandIR.Text;
                        keyset.ModelName = comModelIR.Text;

                    }
                    // Each used row adds one line to the upload body, so function Power with code
                    // "01 02" adds "Power=01 02" followed by CRLF.
                    strUploadBody = strUploadBody + keyset.FunctionType + "=" + keyset.ControlCode + "\r\n";
                    try
                    {
                        App.m_Database.AddUserKeySetItem(keyset);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        // A database failure stops the loop and leaves the dialog open. Rows
                        // stored earlier in the loop stay stored.
                        return;
                    }
                }
            }

            if (strUploadBody != null && string.Empty != strUploadBody && strUploadHead != null && string.Empty != strUploadHead)
            {
                try
                {
                    // The upload URL comes from the uploadurl key in the upload section of
                    // dat/config.ini under the application start-up path.
                    Torbetor.Update.OperateINI Ini = new Torbetor.Update.OperateINI(System.Windows.Forms.Application.StartupPath + "./dat/config.ini");
                    string strUrl = Ini.IniReadValue("upload", "uploadurl");


                    string strResult;
                    using (WebClient Upload = new WebClient())
                    {
                        // UploadString posts the body to the URL and returns the server's reply as
                        // text.
                        strResult = Upload.UploadString(new Uri(strUrl + "?" + strUploadHead), strUploadBody);
                    }

                    try
                    {                        
                        // The reply is parsed as an integer and the result is discarded; parse
                        // failures and any other upload error are swallowed.
                        Convert.ToInt32(strResult);

                    }
                    catch (Exception)
                    {

                    }

                }
                catch (Exception)
                {

                }
            }
                // The dialog closes with a true result whether or not the upload succeeded.
                this.DialogResult = true;
                this.Close();
        }

        /// <summary>
        /// Returns the last IPv4 address in the host's DNS entry, or an empty string when the host
        /// has no IPv4 address.
        /// </summary>
        private string GetAddressLocalIP()
        {
            string AddresLocalIP = string.Empty;
            IPAddress[] arListAddress;

            arListAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            foreach (IPAddress IpAddress in arListAddress)
            {
                if (IpAddress.AddressFamily.ToString() == "InterNetwork")
                {
                    AddresLocalIP = IpAddress.ToString();
                }
            }
           return AddresLocalIP;
        }

        /// <summary>
        /// Pushes the current baud rate only to rows marked used; other rows keep the value they
        /// were given earlier.
        /// </summary>
        private void comDevice1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            foreach (var item in this.m_KeyFunction)
            {
                if ((item != null) && (item.IsUsed()))
                {
                    item.SetBaudrate(comBaudrate.Text);

                }
            }
        }

        /// <summary>
        /// Pushes the current check text only to rows marked used.
        /// </summary>
        private void comModel1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            foreach (var item in this.m_KeyFunction)
            {
                if ((item != null) && (item.IsUsed()))
                {
                    item.SetEvCheck(comCheck.Text);

                }
            }
        }

        /// <summary>
        /// Switches every row to hex display, used or not.
        /// </summary>
        private void radHexShow_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (var item in this.m_KeyFunction)
            {
                if (item != null)
                {
                    item.SetDisplay(true);
                }
            }
        }

        private void radHexShow_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (var item in this.m_KeyFunction)
            {
                if (item != null)
                {
                    item.SetDisplay(false);
                }
            }
        }

        /// <summary>
        /// Casts each character to a byte, keeping only its low 8 bits, then formats the bytes as
        /// space-separated hex, so "AB" becomes "41 42" and an empty string stays empty.
        /// </summary>
        private string StrToHex(string mStr)
        {
            try
            {
                char[] chars = mStr.ToCharArray();
                byte[] bytes = new byte[chars.Length];
                for (int i = 0; i < chars.Length; i++)
                {
                    bytes[i] = (byte)chars[i];
                }
                return System.BitConverter.ToString(bytes).Replace("-", " ");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);                
            }
            return mStr;
        }

        /// <summary>
        /// Reverses StrToHex, turning "41 42" into "AB"; a pair that is not valid hex becomes
        /// character 0. Odd-length input throws at the last Substring, which shows the message and
        /// returns the input with spaces removed.
        /// </summary>
        private string HexToStr(string mHex)
        {
            try
            {

                mHex = mHex.Replace(" ", "");
                if (mHex.Length <= 0) return "";
                byte[] bytes = new byte[mHex.Length / 2];
                for (int i = 0; i < mHex.Length; i += 2)
                {
                    if (!byte.TryParse(mHex.Substring(i, 2), System.Globalization.NumberStyles.HexNumber, null, out bytes[i / 2]))
                        bytes[i / 2] = 0; 
                }
                char[] chars = new char[bytes.Length];
                for (int i = 0; i < bytes.Length; i++)
                {
                    chars[i] = (char)bytes[i];
                }
                return new string(chars);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return mHex;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            // On each tick Save is first disabled, then enabled only when none of the three active
            // combo boxes shows "Select", then disabled again if any row is not ready.
            timer.Tick += (o, evt) =>
            {
                this.butSave.IsEnabled = false;
                if (m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232)
                {
                    if (this.comDevice.Text != "Select" && this.comBrand.Text != "Select" && this.comModel.Text != "Select")
                    {
                        this.butSave.IsEnabled = true;
                    }
                }
                else
                {
                    if (this.comDeviceIR.Text != "Select" && this.comBrandIR.Text != "Select" && this.comModelIR.Text != "Select")
                    {
                        this.butSave.IsEnabled = true;
                    }
                }
                foreach (var item in this.m_KeyFunction)
                {
                    if ((item != null) && !item.IsReady())
                    {
                        this.butSave.IsEnabled = false;
                        return;
                    }
                }
            };
            // An interval of 2 ticks is 200 nanoseconds, so the check runs as often as the
            // dispatcher allows.
            timer.Interval = new TimeSpan(2);
            timer.Start();
            // Stopping the timer on Closed ends the polling once the window is gone.
            this.Closed += (o, evt) => timer.Stop();
        }
    }
}
