/*
 * Runs SerialProtocol.WriteToDevice on a pool thread, while a 100 ms timer copies the shared step
 * count m_iCountOfCode into the progress bar. The result is handed back to the UI thread. A result
 * of exactly 123456 closes the dialog as a success. Any other result, a thrown exception or a port
 * that is not ready shows CopyFailed and closes the dialog as a failure. Both Cancel and closing
 * the window cancel the protocol and close the serial port.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using Torbetor.Protocol;

namespace Torbetor
{
    public partial class CopyToDevice : Window
    {
        // Shows the progress of WriteToDevice (m_iCountOfCode: 8 RS-232 + 8 IR + 8 DC12V steps)
        DispatcherTimer m_Timer;

        public CopyToDevice()
        {
            InitializeComponent();

            // WriteToDevice does not reset the count, and a cancelled write can still count its DC12V keys after CloseSerialPort
            SerialProtocol.m_iCountOfCode = 0;
            // This DispatcherTimer constructor starts the timer at once; Window_Closed stops it.
            m_Timer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Normal, (s, e) => prgLoadPercent.Value = SerialProtocol.m_iCountOfCode, this.Dispatcher);

            ThreadPool.QueueUserWorkItem(WriteCallback);
        }

        private void WriteCallback(object obj)
        {
            // If the port is not ready, 0 stays here, which is reported as a failure below.
            int iErrCode = 0;
            // check the port first
            if (SerialProtocol.IsSerialPortOk)
            {
                try
                {
                    iErrCode = SerialProtocol.WriteToDevice();
                }
                catch (Exception)
                {
                    iErrCode = 0;
                }
            }
            // Invoke runs the handling on the UI thread, which owns the window and its
            // DialogResult, and the worker waits until it is done.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)delegate
            {
                // Already closed by Cancel
                if (!this.IsVisible)
                    return;

                if (123456 == iErrCode)
                {
                    this.DialogResult = true;
                }
                else
                {
                    CopyFailed copyFailed = new CopyFailed("Copy to device failed.", "Please check the connection to the keypad and try again.");
                    copyFailed.Owner = this;
                    copyFailed.ShowDialog();
                    this.DialogResult = false;
                }
            });
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, so Window_Closed runs afterwards and repeats
            // the cancel and close.
            SerialProtocol.ProtocolCancel();
            SerialProtocol.CloseSerialPort();
            this.DialogResult = false;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            m_Timer.Stop();
            SerialProtocol.ProtocolCancel();
            SerialProtocol.CloseSerialPort();
        }
    }
}
