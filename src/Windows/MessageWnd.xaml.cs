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
            MessageWnd ver = obj as MessageWnd;

            if ( null == ver )
            {
                return;
            }

            try
            {
                ver.m_Timer.Dispose();
            }
            catch (Exception error)
            {

            }
    
            if (true == SerialProtocol.IsSerialPortOk)
            {
                //接收并判断码型是否符合标准
                string strLearnedCode = SerialProtocol.LearnIRCode();
                if ( strLearnedCode.Length >= 512 )
                {
                    ver.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        try
                        {
                            ver.m_LearnCode = strLearnedCode;
                            ver.m_Timer.Dispose();
                            ver.Close();
                        }
                        catch (Exception error)
                        {
                        }
                    }));
                }
            }

            
            ver.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
            {
                try
                {
                    if ( ver.DialogResult == false )
                    {
                        return;
                    }


                    ver.DialogResult = false;

                    ver.Close();

                    LearnFailedWnd dialog = new LearnFailedWnd();
                    dialog.ShowDialog();
                    ver.m_LearnCode = dialog.m_LearnCode;
                }
                catch ( Exception error )
                {
 
                }
            }));
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            m_Timer = new Timer(TimerCallbackFunction, this, 0, 100);
        }
    }
}
