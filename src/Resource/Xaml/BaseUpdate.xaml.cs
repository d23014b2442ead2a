/*
 * WPF window with two button handlers that both simply close it, whichever button is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using System.Windows.Controls.Primitives;
namespace Torbetor
{
    public partial class BaseUpdate : Window
    {
        public BaseUpdate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Virtual, so a derived window can override either button's close-only behaviour with its
        /// own action.
        /// </summary>
        public virtual void butFunction_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public virtual void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
