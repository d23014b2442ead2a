/*
 * Serializable configuration graph with TorbetorConfig at the root, holding schedules, key sets
 * and two backlight lists, each wrapped in its own collection class. Every class shown is marked
 * [Serializable], so the whole graph can go through BinaryFormatter in one call.
 */
namespace Torbetor.Model
{
    using System;
    using GalaSoft.MvvmLight;
    using System.Collections.ObjectModel;

    /// <summary>
    /// 程序配置信息
    /// </summary>
    [Serializable]
    public class TorbetorConfig : ObservableObject
    {
        /// <summary>
        /// Creates every child container, so a newly built config has no null section.
        /// BinaryFormatter does not run this constructor when reading a config back; those sections
        /// then come from the stream.
        /// </summary>
        public TorbetorConfig()
        { 
            Schedules =  new SchduleCollection();
            KeySets = new AllKeySet();
            AllBtn = new AllBackLight();
            LightEX = new AllBackLightEX();
        }
        /// <summary>
        /// These are plain auto-properties, so replacing a whole section raises no PropertyChanged
        /// even though the class derives from ObservableObject.
        /// </summary>
        public SchduleCollection Schedules { get; set; }
        public AllKeySet KeySets { get; set; }
        public AllBackLight AllBtn { get; set; }
        public AllBackLightEX LightEX { get; set; }
        /// <summary>
        /// Public field starting true; as a field, it is serialized with the rest of the object.
        /// </summary>
        public bool bIsMasterSaveLocal = true;
    }

    #region 背光灯配置信息存储
    [Serializable]
    public class BackLight : ObservableObject
    {
        /// <summary>
        /// 键名
        /// </summary>
        public int blKeyName { get; set; }
        /// <summary>
        /// 模式
        /// </summary>
        public int blMode { get; set; }

        public int blGroup { get; set; }

    }

    [Serializable]
    public class AllBackLight : ObservableObject
    {
        public AllBackLight()
        {
            backLights = new ObservableCollection<BackLight>();
        }
        /// <summary>
        /// Adding or removing items raises CollectionChanged from the ObservableCollection itself;
        /// assigning a new collection raises nothing.
        /// </summary>
        public ObservableCollection<BackLight> backLights { get; set; }
    }
    #endregion
    #region 背光灯配置信息存储
    [Serializable]
    public class BackLightEX : ObservableObject
    {
        /// <summary>
        /// 键名
        /// </summary>
        public int blKeyName { get; set; }

        public int nStateTime { get; set; }
    }

    [Serializable]
    public class AllBackLightEX : ObservableObject
    {
        public AllBackLightEX()
        {
            backLightEXs = new ObservableCollection<BackLightEX>();
        }
        public ObservableCollection<BackLightEX> backLightEXs { get; set; }
    }
    #endregion
}
