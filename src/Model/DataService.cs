/*
 * Runtime data service that derives panel key lists from the configuration held by the main view
 * model at Common.ConstValue.CurrentLocator.Main. Each key-list method walks four key numbers in a
 * fixed order and emits one KeyItem per number, flagged true when CurKeySets holds a matching key
 * set. The two main-panel methods split keys 1 to 8 across two lists and also require a sub key
 * set in use. The two extension methods split keys 9 to 16 and accept any key set with that
 * number. Callbacks run synchronously with a null error, and the main view model, AppConfigs,
 * KeySets and CurKeySets must exist before any key-list call.
 */
namespace Torbetor.Model
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Collections.ObjectModel;

    /// <summary>
    /// 数据服务类
    /// </summary>
    public class DataService : IDataService
    {
        /// <summary>
        /// 获取测试数据
        /// </summary>
        /// <param name="callback">回掉函数</param>
        public void GetData(Action<DataItem, Exception> callback)
        {
            // Use this to connect to the actual data service

            var item = new DataItem("Welcome to MVVM Light");
            // Fixed greeting; the callback runs before GetData returns.
            callback(item, null);
        }


        public void GetShowExtPanel(Action<ExtPanelItem, Exception> callback)
        {
             // The flag is the negation of bIsMaster, so the item is true only when the main view
             // model is not the master.
             var item = new ExtPanelItem(!(Common.ConstValue.CurrentLocator.Main.bIsMaster));
             callback(item, null);
        }

        /// <summary>
        /// 设置双页面键值空间显示、背光显示切换
        /// </summary>
        /// <param name="callback">回调函数</param>
        public void GetKeyCollections(Action<ObservableCollection<KeyItem>, Exception> callback)
        {
            var collection = new ObservableCollection<KeyItem>();
            
            // i runs 1, 3, 5, 7, and the remaps below turn that into keys 1, 2, 4, 7 in that
            // order; GetKeyCollections1 covers 3, 5, 6, 8.
            for (int i = 1; i <= 7; i += 2)
            {
                int nStart = i;
                if (3 == i)
                    nStart = 2;
                if (5 == i)
                    nStart = 4;
                
                // A key counts as set only if some key set has that KeyName and at least one of
                // its SubKeySets has IsUsed true; a key set whose sub entries are all unused
                // leaves the flag false.
                if(((Common.ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Where(
                                                                                                p=>(p.KeyName == nStart) &&  (p.SubKeySets.Where(o=>o.IsUsed== true).Any()) ).Distinct()).Any()))
                {
                    var item = new KeyItem(nStart.ToString(), true);
                    collection.Add(item);
                }
                else
                {
                    var item = new KeyItem(nStart.ToString(), false);
                    collection.Add(item);
                }

            }
           // The collection always holds four items in the remapped order, whether or not any key
           // is set.
           callback(collection, null);
        }

        /// <summary>
        /// 设置双页面键值空间显示、背光显示切换
        /// </summary>
        /// <param name="callback">回调函数</param>
        public void GetKeyCollections1(Action<ObservableCollection<KeyItem>, Exception> callback)
        {
            var collection = new ObservableCollection<KeyItem>();

            // i runs 2, 4, 6, 8 and becomes keys 3, 5, 6, 8, which are the keys GetKeyCollections
            // leaves out.
            for (int i = 2; i <= 8; i += 2)
            {
                int nStart = i;
                if (2 == i)
                    nStart = 3;
                if (4 == i)
                    nStart = 5;
                if ((Common.ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Where(
                                                                                                p => (p.KeyName == nStart) && (p.SubKeySets.Where(o => o.IsUsed == true).Any())).Distinct()).Any())
                {
                    var item = new KeyItem(nStart.ToString(), true);
                    collection.Add(item);
                }
                else
                {
                    var item = new KeyItem(nStart.ToString(), false);
                    collection.Add(item);
                }

            }
            callback(collection, null);
        }
        /// <summary>
        /// 扩展键值灯背光
        /// </summary>
        /// <param name="callback"></param>
        public void GetExtKeyCollections(Action<ObservableCollection<KeyItem>, Exception> callback)
        {
            var collection = new ObservableCollection<KeyItem>();

            // i runs 9, 11, 13, 15 and becomes keys 9, 10, 12, 15; GetExtKeyCollections1 covers
            // 11, 13, 14, 16.
            for (int i = 9; i <= 15; i += 2)
            {
                int nStart = i;
                if (11 == i)
                    nStart = 10;
                if (13 == i)
                    nStart = 12;
                // Unlike the main-panel methods, any key set with a matching KeyName marks the key
                // true, whatever its sub key sets hold.
                if ((Common.ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Where(
                                                                                                p => (p.KeyName == nStart)).Distinct()).Any())
                {
                    var item = new KeyItem(nStart.ToString(), true);
                    collection.Add(item);
                }
                else
                {
                    var item = new KeyItem(nStart.ToString(), false);
                    collection.Add(item);
                }

            }
            callback(collection, null);
        }
        /// <summary>
        /// 扩展键值灯背光
        /// </summary>
        /// <param name="callback"></param>
        public void GetExtKeyCollections1(Action<ObservableCollection<KeyItem>, Exception> callback)
        {
            var collection = new ObservableCollection<KeyItem>();

            // i runs 10, 12, 14, 16 and becomes keys 11, 13, 14, 16.
            for (int i = 10; i <= 16; i += 2)
            {
                int nStart = i;
                if (10 == i)
                    nStart = 11;
                if (12 == i)
                    nStart = 13;
                if ((Common.ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Where(
                                                                                                p => (p.KeyName == nStart)).Distinct()).Any())
                {
                    var item = new KeyItem(nStart.ToString(), true);
                    collection.Add(item);
                }
                else
                {
                    var item = new KeyItem(nStart.ToString(), false);
                    collection.Add(item);
                }

            }
            callback(collection, null);
        }

        /// <summary>
        /// 获取所有键值信息列表
        /// </summary>
        /// <param name="callback">回调函数</param>
        public void GetKeySetInfo(Action<KeySetItem, Exception> callback)
        {

        }
    }
}
