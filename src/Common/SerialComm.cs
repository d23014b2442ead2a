/*
 * Wraps one SerialPort fixed at 115200 baud, 8 data bits, no parity and one stop bit. On
 * construction it scans the machine's port names and keeps the first port that answers a handshake
 * with a reply containing "ok". Sends go through SendData (write, then poll text replies with
 * retries and optional delays), SendBinaryData (write, then compare the reply length) or
 * SendDataValue (write only). m_LoopMode switches the send and read methods to a text echo path:
 * sends write the comment and the bytes as hex text lines, ReadStringData answers "ok", and
 * ReadData returns a fixed byte block. Errors are mostly shown in message boxes and reported as
 * false rather than thrown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
namespace Torbetor.Common
{
    public class SerialComm : IDisposable
    {
        /// <summary>
        /// The single port object, created in the constructor and reused for each port TryOpen
        /// tries, with only PortName changed between tries.
        /// </summary>
        SerialPort m_Serial;
        /// <summary>
        /// Set by the first Dispose call, so later calls do nothing.
        /// </summary>
        bool disposed;
        /// <summary>
        /// The constructor reads this while it is still false, so the first TryOpen always scans
        /// real ports rather than opening COM1.
        /// </summary>
        public  bool m_LoopMode;
        /// <summary>
        /// Discards pending buffers only when the port is open, closes it either way and then
        /// disposes it. A failure in Close is shown in a message box, and disposal still goes
        /// ahead.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (m_Serial.IsOpen)
                    {
                        m_Serial.DiscardInBuffer();
                        m_Serial.DiscardOutBuffer();
                        try
                        {
                            m_Serial.Close();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                        }
                    }
                    else
                    {
                        try
                        {
                            m_Serial.Close();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                        }
                    }
                    m_Serial.Dispose();
                }
                this.disposed = true;
            }
        }
        /// <summary>
        /// Runs the disposing path once; a repeated call does nothing.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            try
            {
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///  true = Use WriteLine and ReadData(读取字符串)
        ///  false =  Use Write and ReadLine 读取17个BYTE 
        /// </summary>
        public bool IsReadMode { get; set; }///if true return mean 需要接收

        /// <summary>
        /// SendData uses this as its attempt count and ReadStringData as its poll count. It is read
        /// at call time, so a change affects later calls.
        /// </summary>
        public int m_RetryTimes = 5;

        /// <summary>
        /// In milliseconds. SendData waits this long around attempts when bSleep is set or
        /// IsReadMode is false, and the constructor derives the port timeouts from it.
        /// </summary>
        public int m_DelayTimes = 1500;

        #region 初始化函數
        /// <summary>
        /// 初始化串口
        /// </summary>
        public SerialComm()
        {
            m_Serial = new SerialPort();
            m_Serial.BaudRate = 115200;
           
            m_Serial.Parity = Parity.None;
            m_Serial.DataBits = 8;
            m_Serial.StopBits = StopBits.One;

            // Field initializers run before the constructor body, so the default 1500 gives 500 ms
            // read and write timeouts. Changing m_DelayTimes later does not update them.
            m_Serial.ReadTimeout = m_DelayTimes -1000;// 500;
            m_Serial.WriteTimeout = m_DelayTimes - 1000;// 500;
            m_Serial.WriteBufferSize = 1024*1024;
            m_Serial.ReadBufferSize = 1024*1024;
           
            IsReadMode = true;
            // The port is opened here, so a new instance may already be bound to a port, or may
            // stay closed if no port answered. Callers check IsOpen.
            TryOpen();
        }

        #endregion

        #region 發送BYTE數組數據(二進制)
        /// <summary>
        /// 發送BYTE數組數據(二進制)
        /// </summary>
        /// <param name="data"></param>
        ///<param name="comment"></param>
        /// <returns></returns>
        public bool SendBinaryData(byte[] data, string comment)
        {
            if (m_Serial.IsOpen)
            {
                // The body runs once, so unlike SendData this method does not retry.
                for (int i = 0; i < 1; i++)
                {
                    if (m_LoopMode)
                    {
                        m_Serial.WriteLine("\n" + comment);
                        m_Serial.WriteLine(BitConverter.ToString(data).Replace("-", " "));
                        // Any reply containing "ok" counts as success; otherwise the loop ends and
                        // false is returned.
                        if (ReadStringData().Contains("ok"))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        try
                        {
                             m_Serial.Write(data, 0, data.Length);
                            #region 用ReadAll 接收
                           
                            // Gives the device time to answer before ReadData drains the input
                            // until a read times out.
                            Thread.Sleep(100); //此方法需要設備定時返回數據
                            byte[] aReceiveData = ReadData().ToArray();
                            // A reply of the same length is success, e.g. 9 bytes sent and 9
                            // received. A reply of any other length is failure, and an empty reply
                            // also falls through to false.
                            if (aReceiveData.Length == data.Length) { return true; }
                            else if (aReceiveData.Length != 0) return false;
                            
                            #endregion
                        }
                        catch (ArgumentNullException ane)
                        {
                            MessageBox.Show(ane.Message);
                        }
                        catch (InvalidOperationException ioe)
                        {
                            MessageBox.Show(ioe.Message);
                        }
                        catch (ArgumentOutOfRangeException aore)
                        {
                            MessageBox.Show(aore.Message);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return false;
        }
        #endregion

        #region 判斷是否串口是否打開
        /// <summary>
        /// 判斷是否串口是否打開
        /// </summary>
        public  bool IsOpen()
        {
            // Returns false when there is no port object, or when reading IsOpen throws, after
            // showing the error.
            if (m_Serial != null)
            {
                try
                {
                    return m_Serial.IsOpen;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
            return false;
        }
        #endregion

        #region 關閉COMPORT
        /// <summary>
        /// 關閉COMPORT
        /// </summary>
        public void Close()
        {
            // Does nothing on a closed port. Pending output and input are dropped before closing.
            if (m_Serial.IsOpen)
            {
                m_Serial.DiscardOutBuffer();
                m_Serial.DiscardInBuffer();
                m_Serial.Close();
            }
        }

        #endregion

        #region 試圖打開串口
        /// <summary>
        /// 試圖打開串口
        /// </summary>
        public bool TryOpen()
        {
            if (!m_Serial.IsOpen)
            {
                if (m_LoopMode)
                {
                    // Loop mode sets a zero read timeout and opens COM1 directly, with no port
                    // scan.
                    m_Serial.ReadTimeout = 0;
                    m_Serial.PortName = "COM1";
                    m_Serial.Open();
                    if (Connect())
                    {
                        return true;
                    }
                }
                else
                {
                    // Tries ports in the order GetPortNames returns them and stops at the first
                    // that passes the handshake. A port that fails or throws is closed before the
                    // next name is set, because PortName cannot be changed while the port is open.
                    string[] ports = SerialPort.GetPortNames();
                    foreach (string port in ports)
                    {
                        try
                        {
                            m_Serial.PortName = port;
                            m_Serial.Open();
                            if (Connect())
                            {
                                return true;
                            }
                            else
                            {
                                m_Serial.Close();
                            }
                        }
                        catch (Exception)
                        {
                            m_Serial.Close();
                        }
                    }
                }
            }
            // Also reached when the port was already open, so false here does not mean the port is
            // closed.
            return false;
        }
        #endregion

        #region 驗證是否設備
        /// <summary>
        /// 驗證是否設備
        /// </summary>
        public bool Connect()
        {
            // Sends the fixed handshake frame with reply checking, so success means a reply
            // containing "ok" arrived within SendData's retries.
            if (m_Serial.IsOpen)
            {
                //=AA 03 00 18 01 01 01 FE 1F
                byte[] bHand = { 0xAA, 0x03, 0x00, 0x18, 0x01, 0x01, 0x01, 0xFE, 0x1F };
                return SendData(bHand, "HandShark",true);
            }
            return false;
        }
        #endregion

        #region string轉換Byte數組
        /// <summary>
        /// string轉換Byte數組
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        static byte[] HexStringToByteArray(String s)
        {
            // Spaces are removed before the digits are paired, so "AA 03" becomes "AA03" and
            // yields {0xAA, 0x03}. An odd digit count makes the last Substring call throw.
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }

        #endregion

        #region 讀取二進制(全部字節)
        /// <summary>
        /// 接收二進制
        /// </summary>
        /// <returns></returns>
        public MemoryStream ReadData(int emuType = 0)
        {
            // A closed port gives null, so callers that call ToArray on the result must first
            // check that the port is open.
            if (m_Serial.IsOpen == false)
            {
                return null;
            }
            MemoryStream receiveStream;
            if (m_LoopMode)
            {
                /// if the file is or the data resource is a serial port, the data resuorce should be convert to 16 hex unit data to byte array.
                /// and all of the delimeters the data resourc should be added ' ' and the keyword "\n"
                /// like this,   "AA 03 00 18 01 01 01 FE 1F     , AA 03 00 18 01 01 01 FE 1F    
                using (MemoryStream memory = new MemoryStream(HexStringToByteArray("AA 23 03 2E 00 01 01 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 69 00 16 00 40 19 01 00 A0 8C 41 00 04 00 00 E2 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 A8 11 80 11 A8 11 80 11 D0 34 80 11 D0 34 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 A8 11 FF FF 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 20 20")))
                {
                    // Copies the parsed block into a new stream so it outlives the using block.
                    // The port is not read in this mode.
                    receiveStream = new MemoryStream(memory.ToArray());
                }

            }
            else
            {
                using (MemoryStream buffer= new MemoryStream())
                {
                    int b = 0;
                    int nCount = 0;
                    do
                    {
                        try
                        {
                            // ReadByte blocks until a byte arrives or ReadTimeout passes. The
                            // resulting TimeoutException sets b to -1, which ends the loop once
                            // the device falls silent.
                            b = m_Serial.ReadByte();
                            if (b != -1)
                            {
                                nCount++;
                                buffer.WriteByte((byte)b);
                            }
                        }
                        catch (ArgumentNullException ane)
                        {
                            MessageBox.Show(ane.Message);
                        }
                        catch (InvalidOperationException ioe)
                        {
                            MessageBox.Show(ioe.Message);
                            b = -1;
                        }
                        catch (ArgumentOutOfRangeException aore)
                        {
                            MessageBox.Show(aore.Message);
                        }
                        catch (TimeoutException)
                        {
                            b = -1;
                        }
                        catch (Exception)
                        {
                            b = -1;
                        }
                    } while (b != -1);
                    // Copies the collected bytes into a new stream at position 0, so callers read
                    // it from the start.
                    receiveStream = new MemoryStream(buffer.ToArray());
                 }
            }

           

            return receiveStream;
        }
        #endregion

        #region 讀取串口字符串
        /// <summary>
        /// 讀取串口字符串
        /// </summary>
        public String ReadStringData()
        {
            if (m_Serial.IsOpen )
            {
                if (m_LoopMode)
                {
                    // Loop mode waits 100 ms and always reports "ok", so every loop-mode send that
                    // checks for "ok" succeeds.
                    Thread.Sleep(100);
                    return "ok";
                }
                else
                {
                    string strBuffer = String.Empty;
                    // Polls up to m_RetryTimes times, 100 ms apart. With the default 5, an empty
                    // port gets about 500 ms in total.
                    for (int i = 0; i < m_RetryTimes; i++)
                    {
                        /// if the user whant to avoid Sending continuty
                        /// the serialcomm will try m_RetryTimes times to receive data from serialport .
                        try
                        {
                            // ReadExisting returns whatever text is buffered at that moment, so
                            // the first non-empty chunk is returned even if more of the reply is
                            // still arriving.
                            strBuffer = m_Serial.ReadExisting();
                        }
                        catch (ArgumentNullException ane)
                        {
                            MessageBox.Show(ane.Message);
                        }
                        catch (InvalidOperationException ioe)
                        {
                            MessageBox.Show(ioe.Message);
                        }
                        catch (ArgumentOutOfRangeException aore)
                        {
                            MessageBox.Show(aore.Message);
                        }
                        catch (TimeoutException)
                        {
                        }
                        
                        if (strBuffer.Length > 0)
                        {
                            // if get data is not empty, respons the receive result to sender model.
                            break;
                        }
                        else
                        { 
                            Thread.Sleep(100);
                        }
                    }
                    return strBuffer;
                 }
            }
            return String.Empty;

        }
        #endregion

        #region 只發送資料
        /// <summary>
        /// 只發送資料
        /// </summary>
        public bool SendDataValue(byte[] data, string comment)
        {
            // Unlike SendData, this returns true as soon as the write is handed to the port, and
            // no reply is read.
            if (m_Serial.IsOpen == false)
            {
                return false;
            }
            try
            {
                if (m_Serial.IsOpen)
                {
                    if (m_LoopMode)
                    {
                        m_Serial.WriteLine("\n" + comment);
                        m_Serial.WriteLine(BitConverter.ToString(data).Replace("-", " "));
                        return true;
                    }
                    else
                    {
                        m_Serial.Write(data, 0, data.Length);
                        return true;
                    }
                }
            }
            catch (ArgumentNullException ane)
            {
                MessageBox.Show(ane.Message);
            }
            catch (InvalidOperationException ioe)
            {
                MessageBox.Show(ioe.Message);
            }
            catch (ArgumentOutOfRangeException aore)
            {
                MessageBox.Show(aore.Message);
            }
            catch (TimeoutException)
            {
                return false;
            }
            // Reached after any of the first three caught exceptions. Exceptions of other types
            // are not caught here and reach the caller.
            return false;
 
        }
        #endregion

        #region 發送BYTE數組數據
        /// <summary>
        /// 發送BYTE數組數據，且校驗是否有返回
        /// </summary>
        /// <param name="data"></param>
        /// <param name="bCheck"></param>
        /// <param name="bSleep"></param>
        /// <returns></returns>
        public bool SendData(byte[] data, string comment, bool bCheck=true, bool bSleep=false)
        {
            if (m_Serial.IsOpen)
            {
                // Kept as a local copy because a timeout lowers it mid-loop. When every write
                // times out, i and the limit meet after 3 attempts instead of 5.
                int retryTimes = m_RetryTimes;
                for (int i = 0; i < retryTimes; i++)
                {
                    if (m_LoopMode)
                    {
                        m_Serial.WriteLine("\n" + comment);
                        m_Serial.WriteLine(BitConverter.ToString(data).Replace("-", " "));
                        if (ReadStringData().Contains("ok"))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        #region 正式數據
                        try
                        {
                           
                           m_Serial.Write(data, 0, data.Length);
                            // With bCheck false, one write counts as success and nothing is read.
                            if (!bCheck)
                                return true;
                            // Waits m_DelayTimes (1500 ms by default) before reading when bSleep
                            // is set or IsReadMode is false. With the defaults, IsReadMode true
                            // and bSleep false, the reply is polled at once.
                            if (bSleep || !IsReadMode)
                                Thread.Sleep(m_DelayTimes);
                            if (ReadStringData().Contains("ok"))
                            {
                                // The same condition adds a further 1 s pause after a confirmed
                                // reply before returning.
                                if (bSleep || !IsReadMode)
                                    Thread.Sleep(1000);
                                return true;
                            }
                        }
                        catch (TimeoutException)
                        {
                            retryTimes--;
                        }
                        catch (ArgumentNullException ane)
                        {
                            // These errors are shown, and the loop moves to the next attempt
                            // without lowering the limit.
                            MessageBox.Show(ane.Message);
                        }
                        catch (InvalidOperationException ioe)
                        {
                            MessageBox.Show(ioe.Message);
                        }
                        catch (ArgumentOutOfRangeException aore)
                        {
                            MessageBox.Show(aore.Message);
                        }
                        #endregion
                    }
                    // A failed attempt waits m_DelayTimes again under the same condition. With
                    // bSleep set and 5 failed attempts, the call takes at least 5 × (1500 + 1500)
                    // ms, which is 15 s.
                    if (bSleep || !IsReadMode)
                        Thread.Sleep(m_DelayTimes);
                }
            }

            // Also returned at once when the port is closed.
            return false;
        }
        #endregion
    }
}
