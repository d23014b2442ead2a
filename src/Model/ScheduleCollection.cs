/*
 * Serializable schedule model: a collection of schedule items, each pairing a command key set with
 * a scheduled time and an integer day-repeat value.
 */
namespace Torbetor.Model
{
    using GalaSoft.MvvmLight;
    using System;
    using Torbetor.Common;
    using System.Collections.ObjectModel;

    [Serializable]
    public class SchduleCollection : ObservableObject
    {
        public SchduleCollection()
        {
            // Creating the list here means a new collection never returns null for Schdules,
            // though the public setter can still replace or null it.
            Schdules = new ObservableCollection<SchduleItem>();
        }
        public ObservableCollection<SchduleItem> Schdules { get; set; }
    }

    /// <summary>
    /// 日程表基本单元
    /// </summary>
    [Serializable]
    public class SchduleItem : ObservableObject
    {
        /// <summary>
        /// 指令ID信息
        /// </summary>
        public KeySetItem keySetInfo{get;set;}

        /// <summary>        
        /// 日程表控制时间        
        /// </summary>       
        public DateTime schduleTime { get; set; }

        /// <summary>
        /// 控制日循环规则
        /// </summary>
        public int iAlarmDays { get; set; }
    }
}
