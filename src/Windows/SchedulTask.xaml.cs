/*
 * Editor for up to 30 scheduled tasks. The constructor builds 30 SchedulKey rows in a scrolling
 * panel and fills them in order from the shared schedule list, ignoring entries beyond the
 * thirtieth. Saving collects the selected rows that yield a usable item, replaces the shared
 * schedule list with them and writes the whole configuration to the configuration file in the
 * start-up folder.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using Torbetor.Model;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Torbetor.Common;

namespace Torbetor
{
    public partial class SchedulTask : Window
    {
        /// <summary>
        /// The row count is a literal; the loop and the 30 limit in the constructor must change
        /// together with this array size.
        /// </summary>
        private SchedulKey[] m_SchedulKey = new SchedulKey[30];
        private StackPanel m_SchedulPanel = new StackPanel();

        public SchedulTask()
        {
            InitializeComponent();
            m_SchedulPanel.Children.Clear();
            for (int i = 0; i < 30; i++ )
            {
                m_SchedulKey[i] = new SchedulKey();
                m_SchedulKey[i].Margin = new Thickness(0, 10, 0, 0);
                // Tag holds the one-based row label, e.g. " 3" for index 2.
                m_SchedulKey[i].Tag = " " + (i + 1).ToString();
                m_SchedulPanel.Children.Add(m_SchedulKey[i]);
            }
            scrollPanel.Content = m_SchedulPanel;
            int index = 0;
            foreach (SchduleItem it in ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules)
            {
                if (index < 30)
                {
                    // Rows beyond the number of stored schedules keep their default, empty state.
                    m_SchedulKey[index++].InitSchedule(it);
                }
            }
        }

        private void butSave_Click(object sender, RoutedEventArgs e)
        {

            SchduleCollection tempSchduleCollection = new SchduleCollection();
            // A row is kept only when it is selected, its item and key-set info are non-null, and
            // it is either a DC12V control or has a non-empty control code; other rows are dropped
            // without notice.
            foreach (SchedulKey it in m_SchedulKey)
            {
                if (it.IsSelected)
                {
                    SchduleItem item = it.GetValue();
                    if (null != item)
                    {
                        if (null != item.keySetInfo)
                        {
                            if (item.keySetInfo.CommProtal == ControlType.DC12V)
                            {
                                tempSchduleCollection.Schdules.Add(item);
                            }
                            else if (item.keySetInfo.ControlCode.Length > 0)
                            {
                                tempSchduleCollection.Schdules.Add(item);
                            }
                        }
                    }
                }
            }

            // The old collection is emptied and then replaced by a new instance, so anything still
            // holding the old one sees it empty.
            ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules.Clear();
            ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules = 
                new ObservableCollection<SchduleItem>(tempSchduleCollection.Schdules);

            string strFileName = System.Windows.Forms.Application.StartupPath + ConstValue.AppConfigName;
            // Persists the entire configuration, not only the schedules, before the window closes.
            BinarySerialize.Serialize(ConstValue.CurrentLocator.Main.AppConfigs, strFileName);
            this.Close();
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
