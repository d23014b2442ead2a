/*
 * A debug window that lists the machine's serial ports, sends hex text typed by the user as raw
 * bytes over the chosen port, and shows the current key sets in a grid. The port is set once to
 * 115200 baud, 8 data bits, no parity and one stop bit. Each send opens the port, writes and
 * closes it again, and closing the window only hides it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using Torbetor.Common;
using Torbetor.Model;
using Torbetor.Protocol;

namespace Torbetor
{
    public partial class DebugWindow : Window
    {
       private SerialPort m_Serial = new SerialPort();

        public DebugWindow()
        {
            InitializeComponent();

            this.cmbCom.ItemsSource = SerialPort.GetPortNames();
            this.cmbCom.SelectedIndex = 0;

            // When no port is selected, SelectedItem is null and ToString throws, so the user is
            // told to connect a converter.
            try
            {
                m_Serial.PortName = cmbCom.SelectedItem.ToString();
            }
            catch(Exception)
            {
                m_Serial.Close();
                MessageBox.Show("Currently there is no serial port can be used！Please connect usb to serial converter!");
            }

            m_Serial.BaudRate = 115200;
            m_Serial.Parity = Parity.None;
            m_Serial.DataBits = 8;
            m_Serial.StopBits = StopBits.One;

            this.dgKeySets.ItemsSource = ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets;
        }

        /// <summary>
        /// Cancelling the close keeps this instance and its port settings alive, so the window can
        /// be shown again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            e.Cancel = true;
        }

        /// <summary>
        /// Spaces are removed, then each pair of hex digits becomes one byte; for example "A0 1F"
        /// becomes "A01F" and then {0xA0, 0x1F}. An odd digit count or a non-hex character makes
        /// Substring or Convert.ToByte throw, and butSend_Click shows that as a message box.
        /// </summary>
        private static Byte[] HexStringToByteArray(String s)
        {
            s = s.Replace(" ", "");
            Byte[] buffer = new Byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }

        private void butSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_Serial.Open();
                byte[] bSend = HexStringToByteArray(txtSendMessage.Text);
                m_Serial.Write(bSend, 0, bSend.Length); 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closing in finally, even after an error, lets the next send open the port again
                // and allows PortName to be changed.
                m_Serial.Close();
            }
        }

        private void cmbCom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The next send uses the newly chosen port.
            m_Serial.PortName = cmbCom.SelectedItem.ToString();
        }
    }
}
