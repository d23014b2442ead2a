/*
 * Waits for an IR code learned over the serial link. Once the window is rendered, a one-shot timer
 * runs the callback on a thread-pool thread, which asks SerialProtocol for a learned code. A
 * result of at least 512 characters is stored in m_LearnCode and the window closes on the UI
 * thread through the Dispatcher. Otherwise the window closes with DialogResult false, a
 * LearnFailedWnd is shown, and any code learned on retry is copied back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using Torbetor.Protocol;
using Torbetor.Common;
using System.Windows.Media.Animation;



namespace Torbetor
{
    public partial class MessageWnd : Window
    {
        public String m_LearnCode { set; get; }

        private Timer m_Timer { set; get; }
        private delegate void SerialError(String errCode);


        public MessageWnd(int keyName = 0,int keyIndex = 4)
        {
            InitializeComponent();

        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 定时器回调函数,扫描学习的码型信息
        /// </summary>
        /// <param name="obj"></param>
        public static void TimerCallbackFunction(object obj)
        {
            MessageWnd wnd = obj as MessageWnd;

            if ( null == wnd )
            {
                return;
            }

            try
            {
                // The timer was created with an infinite period and fires only once, so it is
                // released as soon as the callback starts.
                wnd.m_Timer.Dispose();
            }
            catch (Exception error)
            {

            }
    
            if (true == SerialProtocol.IsSerialPortOk)
            {
                //接收并判断码型是否符合标准
                string strLearnedCode = SerialProtocol.LearnIRCode();
                // Shorter results, including an empty one, are treated as a failed learn.
                if ( strLearnedCode.Length >= 512 )
                {
                    wnd.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        try
                        {
                            wnd.m_LearnCode = strLearnedCode;
                            wnd.m_Timer.Dispose();
                            wnd.Close();
                        }
                        catch (Exception error)
                        {
                        }
                    }));
                    return;
                }
            }

            
            wnd.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                try
                {
                    // A DialogResult that is already false means the window has already ended with
                    // a negative result, so no failure dialog is shown.
                    if ( wnd.DialogResult == false )
                    {
                        return;
                    }


                    wnd.DialogResult = false;

                    wnd.Close();

                    LearnFailedWnd dialog = new LearnFailedWnd();
                    dialog.ShowDialog();
                    // The retry's result is copied back, so a caller reading this window's
                    // m_LearnCode also gets a code learned through LearnFailedWnd.
                    wnd.m_LearnCode = dialog.m_LearnCode;
                }
                catch ( Exception error )
                {
                    MessageBox.Show(error.Message);
                }
            }));
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // A due time of 0 with Timeout.Infinite runs the callback once, right away, after the
            // window is visible.
            m_Timer = new Timer(TimerCallbackFunction, this, 0, Timeout.Infinite);
        }
    }
}
