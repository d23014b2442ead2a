/*
 * Holds one editable row of a user code: a "used" check box, a function name picked from the
 * library's function list, and the code text. A Learn button is shown only for IR codes.
 * RefreshFunction points the row at a device, brand and model and fills the function list from
 * App.m_Database. SetBaudrate, SetEvCheck and SetDisplay record the serial settings and the
 * display mode, and GetValue later turns them into a KeySetItem. For RS-232 the code box shows
 * either text or hex, and m_IsHex tracks which one, so that GetValue can store the code as hex in
 * both cases.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torbetor.Common;
using Torbetor.Model;

namespace Torbetor
{
    /// <summary>
    /// One function (name and code) of a user code in AddNew.
    /// </summary>
    public partial class KeyFunction : UserControl
    {
        private KeySetItem m_CurKeySet;
        private int m_KeyName;
        private int m_Index;
        private string m_Baudrate = string.Empty;
        private string m_EvCheck = string.Empty;
        private bool m_IsHex = false;

        public KeyFunction(KeySetItem keySet, int keyName, int index)
        {
            InitializeComponent();

            this.m_CurKeySet = keySet;
            this.m_KeyName = keyName;
            this.m_Index = index;
            // The row number is shown counting from 1, while m_Index stays 0-based for MessageWnd.
            this.txtIndex.Text = (index + 1).ToString();

            if (this.m_CurKeySet.CommProtal == ControlType.IR)
            {
                this.butLearn.Visibility = Visibility.Visible;
            }
            else
            {
                this.butLearn.Visibility = Visibility.Collapsed;
            }
        }

        public void SetUsed(bool bUsed)
        {
            this.chkUsed.IsChecked = bUsed;
        }

        public bool IsUsed()
        {
            return (true == this.chkUsed.IsChecked);
        }

        /// <summary>
        /// An unused row is always ready, a used one needs a function name and a code.
        /// </summary>
        public bool IsReady()
        {
            if (!IsUsed())
            {
                return true;
            }
            string strFunction = this.comFunction.Text.Trim();
            // A function still on the "Select" entry counts as not chosen, just like an empty one.
            return (strFunction.Length > 0) && (strFunction != "Select") && (this.txtCode.Text.Trim().Length > 0);
        }

        public void SetBaudrate(string strBaudrate)
        {
            this.m_Baudrate = strBaudrate;
        }

        public void SetEvCheck(string strEvCheck)
        {
            this.m_EvCheck = strEvCheck;
        }

        /// <summary>
        /// Shows an RS-232 code as hex (true) or as text (false).
        /// </summary>
        public void SetDisplay(bool bHex)
        {
            // The code is converted only when the mode changes, so a second SetDisplay(true) does
            // not hex-encode hex text again. IR and DC12V text is left as typed, but the mode is
            // still recorded below.
            if ((this.m_CurKeySet.CommProtal == ControlType.RS232) && (bHex != this.m_IsHex))
            {
                this.txtCode.Text = bHex ? KeySelect.StrToHex(this.txtCode.Text) : KeySelect.HexToStr(this.txtCode.Text);
            }
            this.m_IsHex = bHex;
        }

        public void RefreshFunction(KeySetItem keySet)
        {
            this.m_CurKeySet = keySet;
            this.comFunction.ItemsSource = App.m_Database.GetFunctionCollection_share(keySet.DeviceType, keySet.BrandName, keySet.ModelName, keySet.CommProtal,
                                                                                      keySet.UpLoadInfo, keySet.UpLoadIP, keySet.IsShared, false);
        }

        /// <summary>
        /// The row as a new KeySetItem, the code always stored as hex.
        /// </summary>
        public KeySetItem GetValue()
        {
            KeySetItem keySet = new KeySetItem(this.m_CurKeySet);
            keySet.FunctionType = this.comFunction.Text.Trim();
            keySet.ControlCode = this.txtCode.Text;
            // Serial settings are cleared for every protocol and rebuilt only for RS-232.
            keySet.SerialPortCfg = string.Empty;
            if (keySet.CommProtal == ControlType.RS232)
            {
                if (!this.m_IsHex)
                {
                    keySet.ControlCode = KeySelect.StrToHex(this.txtCode.Text);
                }

                // parity as in ProtocolDate.GetSerialCfg: 0 none, 2 even, 3 odd
                string strCheck = "0";
                if (this.m_EvCheck == "Even")
                {
                    strCheck = "2";
                }
                else if (this.m_EvCheck == "Odd")
                {
                    strCheck = "3";
                }
                // For example, baud "9600" with parity "Even" gives "9600,2,1,8"; any other parity
                // value, including empty, gives "0".
                keySet.SerialPortCfg = this.m_Baudrate + "," + strCheck + ",1,8";
            }
            // IsHEX is set for every protocol, not only for the RS-232 text converted above.
            keySet.IsHEX = true;
            keySet.IsUsed = true;

            // an existing user code is updated, a library code gets a "_user" copy (see AddUserKeySetItem)
            KeySetItem oldKeySet = App.m_Database.IsExists(keySet);
            // A code not found in the library, or found only as a library code, stays not
            // user-defined.
            keySet.IsUserDefined = (oldKeySet != null) && oldKeySet.IsUserDefined;
            return keySet;
        }

        private void butLearn_Click(object sender, RoutedEventArgs e)
        {
            MessageWnd learnWnd = new MessageWnd(this.m_KeyName, this.m_Index);
            learnWnd.ShowDialog();
            // A null m_LearnCode leaves the current code in the box untouched.
            if (learnWnd.m_LearnCode != null)
            {
                this.txtCode.Text = learnWnd.m_LearnCode;
            }
        }
    }
}
