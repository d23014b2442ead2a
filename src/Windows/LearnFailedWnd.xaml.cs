/*
 * Shown after a failed IR code learn. Its function button closes it and opens a new MessageWnd to
 * retry, then copies any learned code into m_LearnCode for the caller to read after ShowDialog
 * returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Torbetor
{
    public partial class LearnFailedWnd : Window
    {
        public String m_LearnCode { set; get; }

        public LearnFailedWnd()
        {
            InitializeComponent();
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void butFunction_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            MessageWnd messageWnd = new MessageWnd(0, 4);
            try
            {
                messageWnd.Owner = this;
            }
            catch (Exception error)
            {
            }
            messageWnd.ShowDialog();
            m_LearnCode = messageWnd.m_LearnCode;
        }
    }
}
