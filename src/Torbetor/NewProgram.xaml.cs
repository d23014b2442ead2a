/*
 * Runs the window for a new keypad program. The constructor refreshes the view-model status,
 * publishes this instance in a shared static field, and on Windows 8 or later swaps in key list
 * templates built at runtime. It then shows the firmware version and keypad role. The buttons open
 * the copy-to-device and scheduling dialogs, read the keypad clock over the serial protocol, or
 * save the shared configuration to a .ksf file after removing the other keypad's eight keys. All
 * state is reached through ConstValue.CurrentLocator, so the view models must exist before this
 * window is built.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Windows.Markup;

using GalaSoft.MvvmLight.Messaging;

using Torbetor.Common;
using Torbetor.Model;
using Torbetor.ViewModel;
using Torbetor.Protocol;

namespace Torbetor
{
    public partial class NewProgram : Window
    {
        public NewProgram()
        {
            this.InitializeComponent();

            ConstValue.CurrentLocator.NewProgramWnd.RefreshStatus();
            // Each close of this window runs the locator cleanup, whichever button closed it.
            this.Closing += (s, e) => ViewModelLocator.Cleanup();

            // Other code can reach this open window through this static field.
            ConstValue.g_newProgramWnd = this;

            if ((Environment.OSVersion.Platform == PlatformID.Win32NT) && (Environment.OSVersion.Version >= new Version(6, 2)))
            {
                // Windows 8 or higher operating systems.
                DoDataBinding();
            }

            string strFWVer = string.Empty;
            // If FirmWareVerA is empty, strFWVer stays empty and the text reads just "Firmware
            // Version: ".
            if(ConstValue.CurrentLocator.Main.FirmWareVerA != string.Empty)
            {
                strFWVer = ConstValue.CurrentLocator.Main.FirmWareVerA;
            }
            txtVersion.Text = "Firmware Version: " + strFWVer;

            // When no COM connection is open, txtDevStatu keeps whatever text the XAML gave it.
            if(ConstValue.CurrentLocator.Main.bIsConnectCom)
            {
                if(ConstValue.CurrentLocator.Main.bIsMaster)
                {
                    txtDevStatu.Text = "Device Status: Master Keypad";
                }
                else
                {
                    txtDevStatu.Text = "Device Status: Extension Keypad";
                }
            }
        }

        private void butCopyToDevice_Click(object sender, RoutedEventArgs e)
        {
            CopyToDevice dlg = new CopyToDevice();
            dlg.Owner = this;
            // This window closes only when the dialog returns true; a false result leaves it open
            // for another action.
            if ((bool)dlg.ShowDialog())
            {
                this.Close();
            }
           
        }

        private void butSaveToComputer_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog())
            {
                sfd.Title = "Save to Computer";
                sfd.RestoreDirectory = true;
                sfd.Filter = @"Key Settings File (*.ksf) | *.ksf";
                sfd.ValidateNames = true;
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The earlier file is deleted because File.Copy below is called without
                    // overwrite and would throw if the target existed.
                    if (File.Exists(sfd.FileName))
                    {
                        File.Delete(sfd.FileName);
                    }
                    // Extension key
                    int nExtFirstKey = -1;
                    // The key names removed are an eight-key block: a master removes 9 to 16, and
                    // an extension keypad removes 1 to 8.
                    if (ConstValue.CurrentLocator.Main.bIsMaster)
                    {
                        nExtFirstKey = 9;
                    }
                    else
                    {
                        nExtFirstKey = 1;
                    }
                    string strConfigFile = System.Windows.Forms.Application.StartupPath + ConstValue.AppConfigName;
                    // Trim a copy: the session keeps the other keypad's key settings and backlights
                    BinarySerialize.Serialize<TorbetorConfig>(ConstValue.CurrentLocator.Main.AppConfigs, strConfigFile);
                    // The copy is made by a round trip through the scratch file: the deserialized
                    // object is separate from AppConfigs, so the removals below leave the live
                    // session untouched.
                    TorbetorConfig config = BinarySerialize.DeSerialize<TorbetorConfig>(strConfigFile);
                    // Trime key settings
                    for (int i = 0; i < config.KeySets.CurKeySets.Count; i++)
                    {
                        // The inner loop tests key names nExtFirstKey through nExtFirstKey + 7
                        // inclusive, so eight values in all.
                        for (int j = nExtFirstKey; j <= nExtFirstKey + 7; j++)
                        {
                            if (config.KeySets.CurKeySets[i].KeyName == j)
                            {
                                config.KeySets.CurKeySets.RemoveAt(i);
                                // The index steps back so that the entry shifted into slot i is
                                // tested next. For a master with KeyNames 9, 10, 3, it removes 9,
                                // then checks 10 at index 0 and removes it, and keeps 3.
                                i--;
                                // Once the entry is removed, the other key names need not be
                                // tested against it.
                                break;
                            }
                        }
                    }
                    // Trime Backlight
                    for (int i = 0; i < config.AllBtn.backLights.Count; i++)
                    {
                        // Backlight entries are trimmed by the same key-name rule, matched on
                        // blKeyName.
                        for (int j = nExtFirstKey; j <= nExtFirstKey + 7; j++)
                        {
                            if (config.AllBtn.backLights[i].blKeyName == j)
                            {
                                config.AllBtn.backLights.RemoveAt(i);
                                i--;
                                break;
                            }
                        }
                    }
                    // The extended backlight list is trimmed the same way.
                    for (int i = 0; i < config.LightEX.backLightEXs.Count; i++)
                    {
                        for (int j = nExtFirstKey; j <= nExtFirstKey + 7; j++)
                        {
                            if (config.LightEX.backLightEXs[i].blKeyName == j)
                            {
                                config.LightEX.backLightEXs.RemoveAt(i);
                                i--;
                                break;
                            }
                        }
                    }

                    // The saved file records whether it came from a master keypad.
                    config.bIsMasterSaveLocal = ConstValue.CurrentLocator.Main.bIsMaster;

                    // The trimmed copy overwrites the scratch file, and that file is then copied
                    // to the chosen path.
                    BinarySerialize.Serialize<TorbetorConfig>(config, strConfigFile);

                    File.Copy(strConfigFile, sfd.FileName);
                    
                    ConstValue.CurrentLocator.NewProgramWnd.RefreshStatus();
                }
            }
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void butScheduling_Click(object sender, RoutedEventArgs e)
        {
            // The scheduling dialog is modal, and its result is ignored.
            SchedulTask s = new SchedulTask();
            s.Owner = this;
            s.ShowDialog();
        }

        private void DoDataBinding()
        {
            // Two DataTemplates are built as XAML markup and parsed at runtime. They differ only
            // in the style key, CheckBoxStyle_Key versus CheckBoxStyle_Key1. IsChecked binds one
            // way, so a click does not write Selected back. Instead it fires CmdKeyPressed on the
            // locator's NewProgramWnd view model, with the item itself as the parameter.
            XNamespace nSpace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            XElement xEle_Item1 =
                new XElement(nSpace + "DataTemplate",
                    new XAttribute("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"),
                        new XElement(nSpace + "CheckBox",
                            new XAttribute("HorizontalAlignment", "Left"),
                            new XAttribute("IsChecked", "{Binding Selected, Mode=OneWay}"),
                            new XAttribute("Style", "{DynamicResource CheckBoxStyle_Key}"),
                            new XAttribute("Width", "50"),
                            new XAttribute("FontSize", "29.333"),
                            new XAttribute("Height", "50"),
                            new XAttribute("SnapsToDevicePixels", "true"),
                            new XAttribute("CommandParameter", "{Binding}"),
                            new XAttribute("Command", "{Binding NewProgramWnd.CmdKeyPressed, Mode=OneWay, Source={StaticResource Locator}}"),
                            new XAttribute("Margin", "-3,-2,-4,-4")));

            XElement xEle_Item2 =
                new XElement(nSpace + "DataTemplate",
                    new XAttribute("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"),
                        new XElement(nSpace + "CheckBox",
                            new XAttribute("HorizontalAlignment", "Left"),
                            new XAttribute("IsChecked", "{Binding Selected, Mode=OneWay}"),
                            new XAttribute("Style", "{DynamicResource CheckBoxStyle_Key1}"),
                            new XAttribute("Width", "50"),
                            new XAttribute("FontSize", "29.333"),
                            new XAttribute("Height", "50"),
                            new XAttribute("SnapsToDevicePixels", "true"),
                            new XAttribute("CommandParameter", "{Binding}"),
                            new XAttribute("Command", "{Binding NewProgramWnd.CmdKeyPressed, Mode=OneWay, Source={StaticResource Locator}}"),
                            new XAttribute("Margin", "-3,-2,-4,-4")));

            DataTemplate template1 = XamlReader.Load(xEle_Item1.CreateReader()) as DataTemplate;
            DataTemplate template2 = XamlReader.Load(xEle_Item2.CreateReader()) as DataTemplate;
            // lstKeyBoard and lstKeyBoard2 get the CheckBoxStyle_Key1 template, and lstKeyBoard1
            // and lstKeyBoard3 get the CheckBoxStyle_Key one.
            lstKeyBoard.ItemTemplate = template2; lstKeyBoard1.ItemTemplate = template1;
            lstKeyBoard2.ItemTemplate = template2; lstKeyBoard3.ItemTemplate = template1;

        }

        private void butReadCurTime_Click(object sender, RoutedEventArgs e)
        {
            string strCurTime = string.Empty;
            try
            {
                // Any exception from the serial read leaves strCurTime empty, so a thrown error
                // and an empty reply both count as failure.
                strCurTime = SerialProtocol.ReadCurrentTime();
            }
            catch (Exception) { }

            if (string.Empty == strCurTime)
            {
                CopyFailed copyFailed = new CopyFailed("Reading the time from the keypad failed.", "Please check the connection to the keypad and try again.");
                copyFailed.Owner = this;
                copyFailed.ShowDialog();
            }
            // The label is updated even after a failure, and then shows the prefix with no time.
            txtCurTime.Text = "CTL3 Time: " + strCurTime;
        }
    }
}
