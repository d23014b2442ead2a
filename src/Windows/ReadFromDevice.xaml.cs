/*
 * Modal progress window that reads the configuration from the device over the serial protocol. The
 * constructor clears the shared key sets, schedules and backlight lists, then starts a thread-pool
 * timer whose first tick, 100 ms later, performs the read off the UI thread. A result code of 1
 * closes this window and opens the program editor on the filled data. Any other result closes it
 * and empties the lists again, and an unusable serial port shows the copy-failed dialog instead.
 * Cancelling or closing cancels the protocol and closes the port.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torbetor.Common;
using Torbetor.Model;
using Torbetor.ViewModel;
using Torbetor.Protocol;
using System.Threading;
using System.Windows.Threading;

namespace Torbetor
{
    public partial class ReadFromDevice : Window
    {
        System.Threading.Timer m_Timer
        {
            get;
            set;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so all window access goes through Dispatcher.Invoke; obj
        /// is the window passed as the timer state.
        /// </summary>
        public static void TimerCallbackFunction(object obj)
        {
            ReadFromDevice wnd = obj as ReadFromDevice;
            if (null == wnd)
                return;

            try
            {
                // Disposing at the start turns the 100 ms periodic timer into a one-shot read;
                // errors from disposing are ignored.
                wnd.m_Timer.Dispose();
            }
            catch (Exception)
            {

            }
            if (SerialProtocol.IsSerialPortOk)
            {
                int iErrCode = 0;
                try
                {
                    iErrCode = SerialProtocol.ReadFromDevice();
                }
                catch (Exception ex)
                {
                    // An exception counts as a failed read, so the else branch below clears the
                    // lists.
                    iErrCode = 0;
                    MessageBox.Show(ex.Message);
                }
                // Invoke blocks this worker until the UI work is done, including the modal editor,
                // so the thread stays occupied while the editor is open.
                wnd.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)delegate
                {
                    wnd.Close();
                    if (1 == iErrCode)
                    {
                        NewProgram newProgram = new NewProgram();
                        if (null != ConstValue.g_mainWnd)
                        {
                            newProgram.Owner = ConstValue.g_mainWnd;
                        }
                        newProgram.ShowDialog();
                    }
                    else
                    {
                         ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Clear();
                         ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules.Clear();
                         ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights.Clear();
                         ConstValue.CurrentLocator.Main.AppConfigs.LightEX.backLightEXs.Clear();
                    }
                });
            }
            else
            {
                wnd.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)delegate
                {
                    try
                    {
                        // Setting DialogResult ends the caller's ShowDialog with false. If
                        // anything here throws, the catch still shows the failure dialog, and
                        // finally closes the window either way.
                        wnd.DialogResult = false;
                        wnd.Hide();
                        CopyFailed copyFailed = new CopyFailed();
                        copyFailed.ShowDialog();
                    }
                    catch (Exception)
                    {
                        CopyFailed copyFailed = new CopyFailed();
                        copyFailed.ShowDialog();
                    }
                    finally
                    {
                        wnd.Close();
                    }
                });
            }
        }

        /// <summary>
        /// Same read and outcome handling as the timer callback, but run directly on the calling
        /// thread with no dispatcher step.
        /// </summary>
        public void ReadCallBackSingleThread()
        {
            if (SerialProtocol.IsSerialPortOk)
            {
                int iErrCode = 0;
                try
                {
                    iErrCode = SerialProtocol.ReadFromDevice();
                }
                catch(Exception ex)
                {
                    iErrCode = 0;
                    MessageBox.Show(ex.Message);
                }
                if (1 == iErrCode)
                {
                    NewProgram newProgram = new NewProgram();
                    if (null != ConstValue.g_mainWnd)
                    {
                        newProgram.Owner = ConstValue.g_mainWnd;
                    }
                    newProgram.ShowDialog();
                }
                else
                {
                    ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Clear();
                    ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules.Clear();
                    ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights.Clear();
                    ConstValue.CurrentLocator.Main.AppConfigs.LightEX.backLightEXs.Clear();
                }
                Close();
            }
            else
            {
                try
                {
                    DialogResult = false;
                    Hide();
                    CopyFailed copyFailed = new CopyFailed();
                    copyFailed.ShowDialog();
                }
                catch(Exception)
                {
                    CopyFailed copyFailed = new CopyFailed();
                    copyFailed.ShowDialog();
                }
                finally
                {
                    Close();
                }
            }
        }

        public ReadFromDevice()
        {
            InitializeComponent();
            // Cleared before the read so that results from an earlier session cannot mix with the
            // device data.
            ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Clear();
            ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules.Clear();
            ConstValue.CurrentLocator.Main.AppConfigs.AllBtn.backLights.Clear();
            ConstValue.CurrentLocator.Main.AppConfigs.LightEX.backLightEXs.Clear();

            // Passing this as the state lets the static callback find the window; due time and
            // period are both 100 ms.
            m_Timer = new System.Threading.Timer(new System.Threading.TimerCallback(TimerCallbackFunction), this, 100, 100);
        }

        delegate void SerialError(string errCode);
        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            SerialProtocol.ProtocolCancel();
            SerialProtocol.CloseSerialPort();
            DialogResult = false;
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            SerialProtocol.ProtocolCancel();
            SerialProtocol.CloseSerialPort();
            this.Close();
        }
    }
}
