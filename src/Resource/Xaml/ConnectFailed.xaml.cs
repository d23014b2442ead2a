/*
 * WPF window whose two button handlers both close it and do nothing else, so either button just
 * dismisses it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using System.Windows.Controls.Primitives;
using System.Windows.Resources;
namespace Torbetor
{
    public partial class ConnectFailed : Window
    {
        public ConnectFailed()
        {
            // Loads the window's compiled markup, which must happen before anything defined there
            // is used.
            InitializeComponent();
        }

        private void butFunction_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
