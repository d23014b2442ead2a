/*
 * Sets up the main window. It registers itself globally so dialogs can use it as their owner, then
 * checks a first-start flag in an INI file: on first start it runs the automatic database update,
 * otherwise it creates the update checker. It then sets the version caption and tries an initial
 * firmware and status read from the serial device.
 */
using System;
using System.Windows;
using Torbetor.Common;
using Torbetor.Model;
using Torbetor.ViewModel;
using Torbetor.Protocol;
using Torbetor.Update;
using System.IO.Ports;
using System.Windows.Controls;

namespace Torbetor
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            try
            {
                // Dialogs elsewhere check ConstValue.g_mainWnd before using it as Owner, so it is
                // set right after InitializeComponent.
                ConstValue.g_mainWnd = this;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                MessageBox.Show("串口数量为零");
            }

            Closing += (s, e) => ViewModelLocator.Cleanup();
            OperateINI ini = new OperateINI(System.Windows.Forms.Application.StartupPath + "./dat/config.ini");
            string first = ini.IniReadValue("first", "first");
            // A missing, empty or "0" value counts as first start; writing "1" afterwards sends
            // later starts to the else branch.
            if (first == "0" || first == "" || first == null)
            {
                AutoUpdateDB autoUpdateDB = new AutoUpdateDB();
                autoUpdateDB.ShowDialog();
                ini.IniWriteValue("first", "first", "1");
            }
            else
            {
                FindNewUpdate findNewUpdate = new FindNewUpdate();
            }
            menuVersion.Header = "VLCP8B Control V250825";

            // Exceptions are swallowed, so the window still opens when the device reads fail.
            try
            {
                SerialProtocol.ReadFirmWareVer();
                SerialProtocol.ReadDeviceStatus();

            }
            catch (Exception)
            {


            }
        }

        private void menuHelp_Click(object sender, RoutedEventArgs e)
        {
        }

        private void menuDebug_Click(object sender, RoutedEventArgs e)
        {
            ConstValue.WndDebug.Show();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();//关闭主窗口的时候关闭所有窗口
        }

    }
}
