/*
 * Edits the stored settings of one numbered key: up to five sub-key entries, a transmit mode, a
 * backlight mode with a group from 1 to 3, and a lock time. The constructor reads the shared
 * settings under ConstValue.CurrentLocator.Main.AppConfigs into five KeySelect child controls and
 * the window's radio buttons. Where no backlight containers exist, it creates empty ones. The
 * radio handlers keep TranMode, nBackLightMode and nGroup current, and setBtnState redraws the
 * grid of group check boxes. Saving replaces this key's entries in each list, serializes the whole
 * configuration to disk and closes. Cancelling writes nothing and only recomputes IsUpdate before
 * closing.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Torbetor.Common;
using Torbetor.Model;
using Torbetor.ViewModel;

namespace Torbetor
{
    /// <summary>
    /// Interaction logic for ProgramKeySet.xaml
    /// </summary>
    public partial class ProgramKeySet : Window
    {
         /// <summary>
         /// Holds the five child editors keySet1 to keySet5 in order, so stored sub-key entry n
         /// goes to slot n-1. The constructor fills it only after InitializeComponent, and Save and
         /// ScanProtocalNum assume every slot is set.
         /// </summary>
         private KeySelect[] m_KeySetControl = new KeySelect[5]; //按键组窗口

        /// <summary>
        /// Key number held as text. Every use converts it with Convert.ToInt32, which throws on
        /// non-numeric text and gives 0 for null.
        /// </summary>
        private string KeyName { get; set; }
        /// <summary>
        /// Transmit mode that Save writes. The constructor prefers the stored entry's mode over the
        /// argument, and the three mode handlers overwrite it.
        /// </summary>
        private TransmitMode TranMode { get; set; }

        /// <summary>
        /// Per-type counts of used sub-key editors. Only ScanProtocalNum sets them, and it resets
        /// them to zero at the start of each scan.
        /// </summary>
        public int iCountIR = 0;
        public int iCountRS = 0;
        public int iCountDC = 0;
        /// <summary>
        /// 是否被更新，判断保存按钮是否可用
        /// </summary>
        public bool IsUpdate { get; set; }

        /// <summary>
        /// keyTitle is only shown in txtKeyName, and keyName selects the stored entries. tranMode
        /// is kept only when no stored entry exists for this key.
        /// </summary>
        public ProgramKeySet(string keyTitle, string keyName, TransmitMode tranMode)
        {
           
            InitializeComponent();
            // Runs ViewModelLocator.Cleanup whenever the window closes, whether through Save,
            // Cancel or any other close.
            this.Closing += (s, e) => ViewModelLocator.Cleanup();
            // Publishes this window as the global program window, replacing any earlier reference
            // held there.
            ConstValue.g_programWnd = this;

            this.KeyName = keyName;
            this.TranMode = tranMode;
            this.IsUpdate = false;

            this.txtKeyName.Text = keyTitle;

            // Stored key entries whose number, as text, equals KeyName. The query is lazy, so it
            // is evaluated again at each Any and First below, and only the first match is ever
            // used.
            var curKey = ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Where(v => v.KeyName.ToString() == this.KeyName);
            if (curKey.Any())
            {
                this.TranMode = curKey.First().TranMode;
            }

            // Each child editor is given the key number and this window before any stored value is
            // loaded into it.
            keySet1.SetKeyName(Convert.ToInt32(this.KeyName), this);
            keySet2.SetKeyName(Convert.ToInt32(this.KeyName), this);
            keySet3.SetKeyName(Convert.ToInt32(this.KeyName), this);
            keySet4.SetKeyName(Convert.ToInt32(this.KeyName), this);
            keySet5.SetKeyName(Convert.ToInt32(this.KeyName), this);
            m_KeySetControl[0] = keySet1;
            m_KeySetControl[1] = keySet2;
            m_KeySetControl[2] = keySet3;
            m_KeySetControl[3] = keySet4;
            m_KeySetControl[4] = keySet5;
            // Copies stored sub-keys into the editors in order, dropping entries past the fifth;
            // editors with no matching entry keep their initial state. Example: a key with 3
            // stored sub-keys fills keySet1 to keySet3 and leaves keySet4 and keySet5 untouched.
            int index = 0;
            if (curKey.Any())
            {
                foreach (var subKeyValue in curKey.First().SubKeySets)
                {
                    if (index < 5)
                        m_KeySetControl[index++].InitKeyValue(subKeyValue);
                }
            }
#region 初始化背光模式
            // Any mode other than Repeat or Sequential falls into the default branch and shows
            // Simultaneous. TranMode itself changes only if a mode handler runs.
            switch (this.TranMode)
            {
                case TransmitMode.Repeat:
                    this.radRepeat.IsChecked = true;
                    break;
                case TransmitMode.Sequential:
                    this.radSequential.IsChecked = true;
                    break;
                default:
                    this.radSimultaneous.IsChecked = true;
                    break;
            }
            // OptionA is checked first as the fallback; the backlight switch further down may move
            // the check to OptionB or OptionC.
            this.OptionA.IsChecked = true;
            // Clears all eight button columns with group 0, which hides every group check box and
            // disables the Group radios. Buttons n and n+8 share a column, so this also clears the
            // columns used for 9 to 16.
            for (int i = 1; i <= 8; i++ )
            {
                setBtnState(i, 0);
            }
            // Draws every stored backlight record into the grid and picks out the record for this
            // key.
            if (ConstValue.CurrentLocator.Main.AppConfigs.AllBtn != null)
            {
                for (int i = 0; i < ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights.Count();i++ )
                {
                    int nBtnNum = ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights[i].blKeyName;
                    int nGroup = ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights[i].blGroup;
                    // A record with button number 0 is not drawn. A master device draws only
                    // buttons 1 to 8 and any other device only 9 to 16, so records from the other
                    // half are skipped.
                    if (nBtnNum != 0)
                    {
                        if (ConstValue.CurrentLocator.Main.bIsMaster)
                        {
                            if (nBtnNum <= 8)
                            {
                                setBtnState(nBtnNum, nGroup);
                            }
                        }
                        else
                        {
                            if (nBtnNum >= 9)
                            {
                                setBtnState(nBtnNum, nGroup);
                            }
                        }
                    }
                    // This key's record is loaded whichever half it belongs to. If several records
                    // share the number, the last one wins.
                    if (nBtnNum == Convert.ToInt32(this.KeyName))
                    {
                        this.nGroup = nGroup;
                        this.nBackLightMode = ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights[i].blMode;
                    }
                }
            }
            else
            {
                // Creating the empty container here is what lets butSave_Click add to
                // AllBtn.backLights without a null check.
                ConstValue.CurrentLocator.Main.AppConfigs.AllBtn = new AllBackLight();
                this.nBackLightMode = 0;
            }
            // Maps stored mode 0, 1 or 2 to OptionA, OptionB or OptionC. Any other value shows
            // OptionA, but this switch leaves nBackLightMode unchanged.
            switch (this.nBackLightMode)
            {
                case 0:
                    this.OptionA.IsChecked = true;
                    break;
                case 1:
                    this.OptionB.IsChecked = true;
                    break;
                case 2:
                    this.OptionC.IsChecked = true;
                    break;
                default:
                    this.OptionA.IsChecked = true;
                    break;
            }
            // This key's column is redrawn last because each setBtnState call also sets whether
            // the Group radios are enabled and checked. This call makes them follow this key's
            // group rather than whichever record was drawn last in the loop.
            setBtnState(Convert.ToInt32(this.KeyName), this.nGroup);
            // Only a master device may edit the lock time.
            if (!ConstValue.CurrentLocator.Main.bIsMaster)
            {
                lockTime.IsEnabled = false;
            }
            // Loads this key's lock time from the extended records, the last match winning; if
            // none matches, lockTime keeps its initial value. When no extended container exists,
            // an empty one is created because Save adds to it.
            if (ConstValue.CurrentLocator.Main.AppConfigs.LightEX != null)
            {
                for (int i = 0;i< ConstValue.CurrentLocator.Main.AppConfigs.LightEX.backLightEXs.Count();i++ )
                {
                    if (ConstValue.CurrentLocator.Main.AppConfigs.LightEX.backLightEXs[i].blKeyName == Convert.ToInt32(this.KeyName))
                    {
                        // Keeps the low 16 bits and reinterprets them as a signed short. For
                        // example, 0x12345 becomes 0x2345, which is 9029, and 0xFFFF becomes -1.
                        lockTime.Value = (short)(ConstValue.CurrentLocator.Main.AppConfigs.LightEX.backLightEXs[i].nStateTime & 0xFFFF);
                    }
                }
            }
            else
            {
                ConstValue.CurrentLocator.Main.AppConfigs.LightEX = new AllBackLightEX();
                lockTime.Value = 0;
            }
#endregion
        }

        /// <summary>
        /// 重复
        /// </summary>
        private void radRepeat_Checked(object sender, RoutedEventArgs e)
        {
            // Updates TranMode and pushes the mode to every child editor. Null slots are skipped
            // because the array is filled only after InitializeComponent, so a Checked event
            // raised while the XAML loads finds empty entries.
            foreach (KeySelect item in m_KeySetControl)
            {
                this.TranMode = TransmitMode.Repeat;
                if (item != null)
                    item.SetKeyTransmitMode(TransmitMode.Repeat);
            }
        }

        /// <summary>
        /// 顺序
        /// </summary>
        private void radSequential_Click(object sender, RoutedEventArgs e)
        {
            // Sets Sequential on this window and on every filled editor slot, in the same way as
            // the Repeat handler.
            foreach (KeySelect item in m_KeySetControl)
            {
                this.TranMode = TransmitMode.Sequential;
                if (item != null)
                    item.SetKeyTransmitMode(TransmitMode.Sequential);
            }
        }

        /// <summary>
        /// 同时
        /// </summary>
        private void radSimultaneous_Checked(object sender, RoutedEventArgs e)
        {
            // Sets Simultaneous the same way; this is also the mode shown on open for any stored
            // mode other than Repeat or Sequential.
            foreach (KeySelect item in m_KeySetControl)
            {
                this.TranMode = TransmitMode.Simultaneous;
                if (item != null)
                    item.SetKeyTransmitMode(TransmitMode.Simultaneous);
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        private void butSave_Click(object sender, RoutedEventArgs e)
        {
            // Builds a fresh entry for this key from the current editors. The old stored entry is
            // not edited in place but removed and replaced below.
            var curKeySets = new AllKeyDetails() { KeyName = Convert.ToInt32(this.KeyName), TranMode = this.TranMode };


            // The backlight and lock-time records come from the current fields, and a null
            // lockTime value is saved as 0.
            var bkLight = new BackLight() { blKeyName = Convert.ToInt32(KeyName), blGroup = nGroup, blMode = nBackLightMode };
            var lightEX = new BackLightEX() { blKeyName = Convert.ToInt32(KeyName), nStateTime = lockTime.Value.GetValueOrDefault() };
            // Keeps only editors in use whose value has a nonzero Id and a non-empty ControlCode,
            // preserving editor order with gaps closed. Example: if only keySet1 and keySet3
            // qualify, they are stored as entries 0 and 1 and reopen in keySet1 and keySet2.
            foreach (var item in m_KeySetControl)
            {
                if (item.IsUsed())
                {
                    var current = new KeySetItem(item.GetValue());
                    if (current != null && current.Id != 0 && current.ControlCode != null && current.ControlCode.Length > 0)
                        curKeySets.SubKeySets.Add(current);
                }
            }

            // Removes the stored entry for this key before the new one is added, so the list
            // carries this key's settings from this save.
            for (int i = 0; i < ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Count(); i++)
            {
                if (ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].KeyName == Convert.ToInt32(this.KeyName))
                    ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.RemoveAt(i);
            }

            // An entry with no sub-keys is not added. Saving with every editor empty therefore
            // deletes this key's entry, and with it the stored transmit mode.
            if (curKeySets.SubKeySets.Count > 0)
                ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Add(curKeySets);

            // IsUpdate becomes true when the stored entry has any sub-key flagged IsUsed. If no
            // entry for this key is found, it keeps its previous value.
            for (int i = 0; i < ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Count(); i++)
            {
                if (ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].KeyName ==
                    Convert.ToInt32(this.KeyName))
                {
                    IsUpdate = ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].SubKeySets.Where(v => v.IsUsed).Any();
                }
            }

            // Removes this key's old backlight record. This relies on the constructor having
            // created AllBtn when it was null.
            for (int i = 0; i < ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights.Count(); i++)
            {
                if (ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights[i].blKeyName == Convert.ToInt32(this.KeyName))
                    ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights.RemoveAt(i);
            }
 
            // The new record is appended at the end, so this key's position in the list can change
            // with each save.
            ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights.Add(bkLight);


            // Replaces this key's lock-time record the same way, relying on the LightEX container
            // made by the constructor.
            for (int i = 0; i < ConstValue.CurrentLocator.Main.AppConfigs.LightEX.backLightEXs.Count(); i++)
            {
                if (ConstValue.CurrentLocator.Main.AppConfigs.LightEX.backLightEXs[i].blKeyName == Convert.ToInt32(this.KeyName))
                    ConstValue.CurrentLocator.Main.AppConfigs.LightEX.backLightEXs.RemoveAt(i);
            }
            ConstValue.CurrentLocator.Main.AppConfigs.LightEX.backLightEXs.Add(lightEX);
         
            // Writes the whole shared configuration, not only this key, to the startup directory
            // path with ConstValue.AppConfigName appended. The in-memory lists are already changed
            // before this write, and if Serialize throws, the window stays open.
            var configPath = System.Windows.Forms.Application.StartupPath + ConstValue.AppConfigName;
            BinarySerialize.Serialize<TorbetorConfig>(ConstValue.CurrentLocator.Main.AppConfigs, configPath);

            // Closing the window runs the Cleanup handler attached in the constructor.
            this.Close();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel writes nothing to disk and makes no change to the stored lists itself. It
            // recomputes IsUpdate from the stored entry by the same rule as Save, then closes.
            for (int i = 0; i < ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Count(); i++)
            {
                if (ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].KeyName ==
                    Convert.ToInt32(this.KeyName))
                {
                    IsUpdate = ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].SubKeySets.Where(v => v.IsUsed).Any();
                }
            }

            this.Close();
           
        }

        /// <summary>
        /// 退出
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Applies the same IsUpdate rule as Save: true when this key's stored entry has a used
            // sub-key, and unchanged when there is no entry.
            for (int i = 0; i < ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Count(); i++)
            {
                if (ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].KeyName ==
                    Convert.ToInt32(this.KeyName))
                {
                    IsUpdate = ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].SubKeySets.Where(v => v.IsUsed).Any();
                }
            }
        }

        /// <summary>
        /// 获取协议类领数量
        /// </summary>
        public void ScanProtocalNum()
        {
            // The counters are zeroed first, so each call reflects only the current editors.
            // Example: editors set to IR, IR and RS232, with two unused, give iCountIR 2, iCountRS
            // 1 and iCountDC 0.
            this.iCountIR = 0;
            this.iCountRS = 0;
            this.iCountDC = 0;
            foreach (KeySelect item in m_KeySetControl)
            {
                if (item.IsUsed())
                {
                    // Control types other than the three listed here are not counted.
                    switch (item.GetCurKeyControlType())
                    {
                        case ControlType.IR:
                            this.iCountIR += 1;
                            break;
                        case ControlType.RS232:
                            this.iCountRS += 1;
                            break;
                        case ControlType.DC12V:
                            this.iCountDC += 1;
                            break;
                    }

                }

            }

        }
        /// <summary>
        /// Backlight mode of this key, where 0, 1 and 2 match OptionA, OptionB and OptionC.
        /// </summary>
        private int nBackLightMode = 0;
        /// <summary>
        /// Group of this key, where 0 means none and 1 to 3 match the Group radios. setBtnState has
        /// a parameter of the same name, which hides this field inside that method.
        /// </summary>
        private int nGroup = 0;
        /// <summary>
        /// Each group handler stores its group in the field and redraws only this key's column.
        /// </summary>
        private void radGroup1(object sender, RoutedEventArgs e)
        {
            nGroup = 1;
            setBtnState(Convert.ToInt32(this.KeyName), this.nGroup);
        }
        private void radGroup2(object sender, RoutedEventArgs e)
        {
            nGroup = 2;
            setBtnState(Convert.ToInt32(this.KeyName), this.nGroup);
        }
        private void radGroup3(object sender, RoutedEventArgs e)
        {
            nGroup = 3;
            setBtnState(Convert.ToInt32(this.KeyName), this.nGroup);
        }
        /// <summary>
        /// OptionA and OptionB clear the group to 0, which unchecks and disables the Group radios.
        /// </summary>
        private void radOptionA(object sender, RoutedEventArgs e)
        {
            nBackLightMode = 0;
            nGroup = 0;
            setBtnState(Convert.ToInt32(this.KeyName), 0);
        }
        private void radOptionB(object sender, RoutedEventArgs e)
        {
            nBackLightMode = 1;
            nGroup = 0;
            setBtnState(Convert.ToInt32(this.KeyName), 0);
        }
        /// <summary>
        /// OptionC alone uses groups. Choosing it starts at group 1, which enables the Group
        /// radios, and Group2 or Group3 can then change it.
        /// </summary>
        private void radOptionC(object sender, RoutedEventArgs e)
        {
            nBackLightMode = 2;
            nGroup = 1;
            setBtnState(Convert.ToInt32(this.KeyName), 1);
        }
        
        /// <summary>
        /// Redraws the column for button nBtn, checking and showing the check box in row nGroup and
        /// hiding the other two. nGroup 0 also unchecks and disables the three Group radios, and
        /// any other value enables them.
        /// </summary>
        public void setBtnState(int nBtn, int nGroup)
        {
            if (nGroup == 0)
            {
                this.Group1.IsChecked = false;
                this.Group2.IsChecked = false;
                this.Group3.IsChecked = false;
                this.Group1.IsEnabled = false;
                this.Group2.IsEnabled = false;
                this.Group3.IsEnabled = false;
            }
            else
            {
                this.Group1.IsEnabled = true;
                this.Group2.IsEnabled = true;
                this.Group3.IsEnabled = true;
            }
            // On a non-master device the eight columns are relabelled 9 to 16, matching the
            // buttons drawn for that device; this is redone on every call.
            if (!ConstValue.CurrentLocator.Main.bIsMaster)
            {
                this.CheckBox11.Content = "9";
                this.CheckBox21.Content = "9";
                this.CheckBox31.Content = "9";
                this.CheckBox12.Content = "10";
                this.CheckBox22.Content = "10";
                this.CheckBox32.Content = "10";
                this.CheckBox13.Content = "11";
                this.CheckBox23.Content = "11";
                this.CheckBox33.Content = "11";
                this.CheckBox14.Content = "12";
                this.CheckBox24.Content = "12";
                this.CheckBox34.Content = "12";
                this.CheckBox15.Content = "13";
                this.CheckBox25.Content = "13";
                this.CheckBox35.Content = "13";
                this.CheckBox16.Content = "14";
                this.CheckBox26.Content = "14";
                this.CheckBox36.Content = "14";
                this.CheckBox17.Content = "15";
                this.CheckBox27.Content = "15";
                this.CheckBox37.Content = "15";
                this.CheckBox18.Content = "16";
                this.CheckBox28.Content = "16";
                this.CheckBox38.Content = "16";

            }
            // Swaps 2 with 3, 4 with 5, 10 with 11 and 12 with 13 before choosing a column, and
            // passes other numbers through. Example: setBtnState(10, 2) becomes 11, which is the
            // CheckBox13 column, so CheckBox23 is checked and visible and Group2 is checked.
            switch (nBtn)
            {
                case 3:
                    nBtn = 2;
                    break;
                case 2:
                    nBtn = 3;
                    break;
                case 5:
                    nBtn = 4;
                    break;
                case 4:
                    nBtn = 5;
                    break;
                case 11:
                    nBtn = 10;
                    break;
                case 10:
                    nBtn = 11;
                    break;
                case 13:
                    nBtn = 12;
                    break;
                case 12:
                    nBtn = 13;
                    break;
            }
            // Buttons n and n+8 share one column, whose rows CheckBox1n, CheckBox2n and CheckBox3n
            // stand for groups 1 to 3. Numbers outside 1 to 16 change no check box.
            switch (nBtn)
            {
                case 1:
                case 9:
                    if (nGroup == 1)
                    {
                        this.CheckBox11.IsChecked = true;
                        this.CheckBox21.IsChecked = false;
                        this.CheckBox31.IsChecked = false;
                        this.CheckBox11.Visibility = Visibility.Visible;
                        this.CheckBox21.Visibility = Visibility.Hidden;
                        this.CheckBox31.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = true;
                    }
                    else if (nGroup == 2)
                    {
                        this.CheckBox11.IsChecked = false;
                        this.CheckBox21.IsChecked = true;
                        this.CheckBox31.IsChecked = false;
                        this.CheckBox11.Visibility = Visibility.Hidden;
                        this.CheckBox21.Visibility = Visibility.Visible;
                        this.CheckBox31.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = true;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 3)
                    {
                        this.CheckBox11.IsChecked = false;
                        this.CheckBox21.IsChecked = false;
                        this.CheckBox31.IsChecked = true;
                        this.CheckBox11.Visibility = Visibility.Hidden;
                        this.CheckBox21.Visibility = Visibility.Hidden;
                        this.CheckBox31.Visibility = Visibility.Visible;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = true;
                    }
                    else
                    {
                        // Group 0, or any value outside 1 to 3, hides the whole column. The Group
                        // radios' checked state is then left as the block at the top of the method
                        // set it.
                        this.CheckBox11.IsChecked = false;
                        this.CheckBox21.IsChecked = false;
                        this.CheckBox31.IsChecked = false;
                        this.CheckBox11.Visibility = Visibility.Hidden;
                        this.CheckBox21.Visibility = Visibility.Hidden;
                        this.CheckBox31.Visibility = Visibility.Hidden;
                    }
                    break;
                case 2:
                case 10:
                    if (nGroup == 1)
                    {
                        this.CheckBox12.IsChecked = true;
                        this.CheckBox22.IsChecked = false;
                        this.CheckBox32.IsChecked = false;
                        this.CheckBox12.Visibility = Visibility.Visible;
                        this.CheckBox22.Visibility = Visibility.Hidden;
                        this.CheckBox32.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = true;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 2)
                    {
                        this.CheckBox12.IsChecked = false;
                        this.CheckBox22.IsChecked = true;
                        this.CheckBox32.IsChecked = false;
                        this.CheckBox12.Visibility = Visibility.Hidden;
                        this.CheckBox22.Visibility = Visibility.Visible;
                        this.CheckBox32.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = true;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 3)
                    {
                        this.CheckBox12.IsChecked = false;
                        this.CheckBox22.IsChecked = false;
                        this.CheckBox32.IsChecked = true;
                        this.CheckBox12.Visibility = Visibility.Hidden;
                        this.CheckBox22.Visibility = Visibility.Hidden;
                        this.CheckBox32.Visibility = Visibility.Visible;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = true;
                    }
                    else
                    {
                        this.CheckBox12.IsChecked = false;
                        this.CheckBox22.IsChecked = false;
                        this.CheckBox32.IsChecked = false;
                        this.CheckBox12.Visibility = Visibility.Hidden;
                        this.CheckBox22.Visibility = Visibility.Hidden;
                        this.CheckBox32.Visibility = Visibility.Hidden;
                    }
                    break;
                case 3:
                case 11:
                    if (nGroup == 1)
                    {
                        this.CheckBox13.IsChecked = true;
                        this.CheckBox23.IsChecked = false;
                        this.CheckBox33.IsChecked = false;
                        this.CheckBox13.Visibility = Visibility.Visible;
                        this.CheckBox23.Visibility = Visibility.Hidden;
                        this.CheckBox33.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = true;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 2)
                    {
                        this.CheckBox13.IsChecked = false;
                        this.CheckBox23.IsChecked = true;
                        this.CheckBox33.IsChecked = false;
                        this.CheckBox13.Visibility = Visibility.Hidden;
                        this.CheckBox23.Visibility = Visibility.Visible;
                        this.CheckBox33.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = true;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 3)
                    {
                        this.CheckBox13.IsChecked = false;
                        this.CheckBox23.IsChecked = false;
                        this.CheckBox33.IsChecked = true;
                        this.CheckBox13.Visibility = Visibility.Hidden;
                        this.CheckBox23.Visibility = Visibility.Hidden;
                        this.CheckBox33.Visibility = Visibility.Visible;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = true;
                    }
                    else
                    {
                        this.CheckBox13.IsChecked = false;
                        this.CheckBox23.IsChecked = false;
                        this.CheckBox33.IsChecked = false;
                        this.CheckBox13.Visibility = Visibility.Hidden;
                        this.CheckBox23.Visibility = Visibility.Hidden;
                        this.CheckBox33.Visibility = Visibility.Hidden;
                    }
                    break;
                case 4:
                case 12:
                    if (nGroup == 1)
                    {
                        this.CheckBox14.IsChecked = true;
                        this.CheckBox24.IsChecked = false;
                        this.CheckBox34.IsChecked = false;
                        this.CheckBox14.Visibility = Visibility.Visible;
                        this.CheckBox24.Visibility = Visibility.Hidden;
                        this.CheckBox34.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = true;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 2)
                    {
                        this.CheckBox14.IsChecked = false;
                        this.CheckBox24.IsChecked = true;
                        this.CheckBox34.IsChecked = false;
                        this.CheckBox14.Visibility = Visibility.Hidden;
                        this.CheckBox24.Visibility = Visibility.Visible;
                        this.CheckBox34.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = true;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 3)
                    {
                        this.CheckBox14.IsChecked = false;
                        this.CheckBox24.IsChecked = false;
                        this.CheckBox34.IsChecked = true;
                        this.CheckBox14.Visibility = Visibility.Hidden;
                        this.CheckBox24.Visibility = Visibility.Hidden;
                        this.CheckBox34.Visibility = Visibility.Visible;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = true;
                    }
                    else
                    {
                        this.CheckBox14.IsChecked = false;
                        this.CheckBox24.IsChecked = false;
                        this.CheckBox34.IsChecked = false;
                        this.CheckBox14.Visibility = Visibility.Hidden;
                        this.CheckBox24.Visibility = Visibility.Hidden;
                        this.CheckBox34.Visibility = Visibility.Hidden;
                    }
                    break;
                case 5:
                case 13:
                    if (nGroup == 1)
                    {
                        this.CheckBox15.IsChecked = true;
                        this.CheckBox25.IsChecked = false;
                        this.CheckBox35.IsChecked = false;
                        this.CheckBox15.Visibility = Visibility.Visible;
                        this.CheckBox25.Visibility = Visibility.Hidden;
                        this.CheckBox35.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = true;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 2)
                    {
                        this.CheckBox15.IsChecked = false;
                        this.CheckBox25.IsChecked = true;
                        this.CheckBox35.IsChecked = false;
                        this.CheckBox15.Visibility = Visibility.Hidden;
                        this.CheckBox25.Visibility = Visibility.Visible;
                        this.CheckBox35.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = true;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 3)
                    {
                        this.CheckBox15.IsChecked = false;
                        this.CheckBox25.IsChecked = false;
                        this.CheckBox35.IsChecked = true;
                        this.CheckBox15.Visibility = Visibility.Hidden;
                        this.CheckBox25.Visibility = Visibility.Hidden;
                        this.CheckBox35.Visibility = Visibility.Visible;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = true;
                    }
                    else
                    {
                        this.CheckBox15.IsChecked = false;
                        this.CheckBox25.IsChecked = false;
                        this.CheckBox35.IsChecked = false;
                        this.CheckBox15.Visibility = Visibility.Hidden;
                        this.CheckBox25.Visibility = Visibility.Hidden;
                        this.CheckBox35.Visibility = Visibility.Hidden;
                    }
                    break;
                case 6:
                case 14:
                    if (nGroup == 1)
                    {
                        this.CheckBox16.IsChecked = true;
                        this.CheckBox26.IsChecked = false;
                        this.CheckBox36.IsChecked = false;
                        this.CheckBox16.Visibility = Visibility.Visible;
                        this.CheckBox26.Visibility = Visibility.Hidden;
                        this.CheckBox36.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = true;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 2)
                    {
                        this.CheckBox16.IsChecked = false;
                        this.CheckBox26.IsChecked = true;
                        this.CheckBox36.IsChecked = false;
                        this.CheckBox16.Visibility = Visibility.Hidden;
                        this.CheckBox26.Visibility = Visibility.Visible;
                        this.CheckBox36.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = true;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 3)
                    {
                        this.CheckBox16.IsChecked = false;
                        this.CheckBox26.IsChecked = false;
                        this.CheckBox36.IsChecked = true;
                        this.CheckBox16.Visibility = Visibility.Hidden;
                        this.CheckBox26.Visibility = Visibility.Hidden;
                        this.CheckBox36.Visibility = Visibility.Visible;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = true;
                    }
                    else
                    {
                        this.CheckBox16.IsChecked = false;
                        this.CheckBox26.IsChecked = false;
                        this.CheckBox36.IsChecked = false;
                        this.CheckBox16.Visibility = Visibility.Hidden;
                        this.CheckBox26.Visibility = Visibility.Hidden;
                        this.CheckBox36.Visibility = Visibility.Hidden;
                    }
                    break;
                case 7:
                case 15:
                    if (nGroup == 1)
                    {
                        this.CheckBox17.IsChecked = true;
                        this.CheckBox27.IsChecked = false;
                        this.CheckBox37.IsChecked = false;
                        this.CheckBox17.Visibility = Visibility.Visible;
                        this.CheckBox27.Visibility = Visibility.Hidden;
                        this.CheckBox37.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = true;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 2)
                    {
                        this.CheckBox17.IsChecked = false;
                        this.CheckBox27.IsChecked = true;
                        this.CheckBox37.IsChecked = false;
                        this.CheckBox17.Visibility = Visibility.Hidden;
                        this.CheckBox27.Visibility = Visibility.Visible;
                        this.CheckBox37.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = true;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 3)
                    {
                        this.CheckBox17.IsChecked = false;
                        this.CheckBox27.IsChecked = false;
                        this.CheckBox37.IsChecked = true;
                        this.CheckBox17.Visibility = Visibility.Hidden;
                        this.CheckBox27.Visibility = Visibility.Hidden;
                        this.CheckBox37.Visibility = Visibility.Visible;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = true;
                    }
                    else
                    {
                        this.CheckBox17.IsChecked = false;
                        this.CheckBox27.IsChecked = false;
                        this.CheckBox37.IsChecked = false;
                        this.CheckBox17.Visibility = Visibility.Hidden;
                        this.CheckBox27.Visibility = Visibility.Hidden;
                        this.CheckBox37.Visibility = Visibility.Hidden;
                    }
                    break;
                case 8:
                case 16:
                    if (nGroup == 1)
                    {
                        this.CheckBox18.IsChecked = true;
                        this.CheckBox28.IsChecked = false;
                        this.CheckBox38.IsChecked = false;
                        this.CheckBox18.Visibility = Visibility.Visible;
                        this.CheckBox28.Visibility = Visibility.Hidden;
                        this.CheckBox38.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = true;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 2)
                    {
                        this.CheckBox18.IsChecked = false;
                        this.CheckBox28.IsChecked = true;
                        this.CheckBox38.IsChecked = false;
                        this.CheckBox18.Visibility = Visibility.Hidden;
                        this.CheckBox28.Visibility = Visibility.Visible;
                        this.CheckBox38.Visibility = Visibility.Hidden;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = true;
                        this.Group3.IsChecked = false;
                    }
                    else if (nGroup == 3)
                    {
                        this.CheckBox18.IsChecked = false;
                        this.CheckBox28.IsChecked = false;
                        this.CheckBox38.IsChecked = true;
                        this.CheckBox18.Visibility = Visibility.Hidden;
                        this.CheckBox28.Visibility = Visibility.Hidden;
                        this.CheckBox38.Visibility = Visibility.Visible;
                        this.Group1.IsChecked = false;
                        this.Group2.IsChecked = false;
                        this.Group3.IsChecked = true;
                    }
                    else
                    {
                        this.CheckBox18.IsChecked = false;
                        this.CheckBox28.IsChecked = false;
                        this.CheckBox38.IsChecked = false;
                        this.CheckBox18.Visibility = Visibility.Hidden;
                        this.CheckBox28.Visibility = Visibility.Hidden;
                        this.CheckBox38.Visibility = Visibility.Hidden;
                    }
                    break;
            }
        }

        /// <summary>
        /// Both properties start as Visibility.Visible, the enum's default value. setBtnState uses
        /// the enum members directly rather than these properties.
        /// </summary>
        public Visibility Hidden { get; set; }

        public Visibility Visible { get; set; }
    }
}
