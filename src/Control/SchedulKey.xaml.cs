/*
 * Edits one scheduled key: a key code chosen in keySelect, an hour and minute, and a set of
 * weekdays shown as ticked entries in the comDays drop-down. InitSchedule copies a SchduleItem
 * into the controls, and GetValue builds a new SchduleItem from them. Entry i of m_Days stands for
 * bit i of iAlarmDays, so the two stay in step only while the order of m_DayNames is kept. The
 * hour and minute boxes are filled with "00".."23" and "00".."59", so a selected index equals the
 * value itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Torbetor.Model;

namespace Torbetor
{
    public partial class SchedulKey : UserControl
    {
        // bit 0 = Monday ... bit 6 = Sunday, as the device stores the alarm days
        private static readonly string[] m_DayNames = { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
        private ObservableCollection<SelectableObject> m_Days = new ObservableCollection<SelectableObject>();
        /// <summary>
        /// Comma-joined names of the ticked days, for example "Mon,Wed" when bits 0 and 2 are set;
        /// UpdateSelectString rebuilds it.
        /// </summary>
        public string m_SelectString = string.Empty;

        public SchedulKey()
        {
            InitializeComponent();

            foreach (string day in m_DayNames)
            {
                m_Days.Add(new SelectableObject(day, false, this));
            }
            comDays.ItemsSource = m_Days;
            for (int i = 0; i < 24; i++)
            {
                comHour.Items.Add(i.ToString("00"));
            }
            for (int i = 0; i < 60; i++)
            {
                comMinute.Items.Add(i.ToString("00"));
            }
            comHour.SelectedIndex = 0;
            comMinute.SelectedIndex = 0;
        }

        public bool IsSelected
        {
            get { return keySelect.IsUsed(); }
        }

        public void InitSchedule(SchduleItem item)
        {
            keySelect.InitKeyValue(item.keySetInfo);
            comHour.SelectedIndex = item.schduleTime.Hour;
            comMinute.SelectedIndex = item.schduleTime.Minute;
            for (int i = 0; i < m_Days.Count; i++)
            {
                // Each day reads only its own bit, so bits above 6 are ignored; for example,
                // iAlarmDays 17 ticks Mon (bit 0) and Fri (bit 4).
                m_Days[i].IsSelected = (item.iAlarmDays & (1 << i)) != 0;
            }
            UpdateSelectString();
        }

        public SchduleItem GetValue()
        {
            SchduleItem item = new SchduleItem();
            item.keySetInfo = keySelect.GetValue();
            // Only hour and minute carry meaning here; the date part is constant and seconds are
            // always 0.
            item.schduleTime = new DateTime(1900, 1, 1, comHour.SelectedIndex, comMinute.SelectedIndex, 0);
            for (int i = 0; i < m_Days.Count; i++)
            {
                if (m_Days[i].IsSelected)
                {
                    // Ticked days are OR-ed in, for example Mon and Fri give 1 | 16 = 17.
                    item.iAlarmDays |= 1 << i;
                }
            }
            return item;
        }

        private void UpdateSelectString()
        {
            m_SelectString = string.Join(",", m_Days.Where(v => v.IsSelected).Select(v => v.ObjectData));
            comDays.Text = m_SelectString;
        }

        /// <summary>
        /// Each day click rebuilds the text shown in the closed drop-down.
        /// </summary>
        private void Day_Click(object sender, RoutedEventArgs e)
        {
            UpdateSelectString();
        }
    }
}
